/*
 * Plain data record for one error entry; its At time is nullable, so an entry may carry no
 * timestamp.
 */
using System;

namespace ConciergeDatabase.v2.Events
{
    public class ErrorLog
    {
        public int ErrorId
        {
            set;
            get;
        }
        public string Process
        {
            set;
            get;
        }
        public string Description
        {
            set;
            get;
        }
        public DateTime? At
        {
            set;
            get;
        }
    }
}

/*
 * Plain data record for one alarm entry: settable properties with no logic. A null AcknowledgeOn
 * leaves the acknowledgement time unset, and nothing ties it to the IsAcknowledged flag.
 */
using System;

namespace ConciergeDatabase.v2.Events
{
    public class AlarmLog
    {
        public int AlarmID
        {
            set;
            get;
        }
        public DateTime DateOccured
        {
            set;
            get;
        }
        public int AlarmType
        {
            set;
            get;
        }
        public bool IsAcknowledged
        {
            set;
            get;
        }
        public DateTime? AcknowledgeOn
        {
            set;
            get;
        }
        public string Comment
        {
            set;
            get;
        }
        public string Room
        {
            set;
            get;
        }
        public int Tracker
        {
            set;
            get;
        }
    }
}

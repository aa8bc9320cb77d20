/*
 * Plain data record for one logged event. Every property except EventID is nullable or a string,
 * so a record may leave any of them unset. EventType, TransmissionDirection and Severity are held
 * as raw integers.
 */
using System;

namespace ConciergeDatabase.v2.Events
{
    public class EventLog
    {
        public int EventID
        {
            set;
            get;
        }
        public int? EventType
        {
            set;
            get;
        }
        public int? TransmissionDirection
        {
            set;
            get;
        }
        public string LogSimple
        {
            set;
            get;
        }
        public string LogDetailed
        {
            set;
            get;
        }
        public DateTime? DateOccurred
        {
            set;
            get;
        }
        public int? Severity
        {
            set;
            get;
        }
        public string From
        {
            set;
            get;
        }
        public string To
        {
            set;
            get;
        }
    }
}

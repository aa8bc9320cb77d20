using System;

namespace ConciergeDatabase.v2.Events
{
    public class CallLog
    {
        public int CallID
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
        /// <summary>
        /// The call's CallType, stored as its integer value.
        /// </summary>
        public int CallInfo
        {
            set;
            get;
        }
        /// <summary>
        /// Length of the call in seconds; -1 while the call has not ended.
        /// </summary>
        public int TimeOnCall
        {
            set;
            get;
        }
        public DateTime CalledOn
        {
            set;
            get;
        }
    }
}

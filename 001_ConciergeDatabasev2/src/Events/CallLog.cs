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
        /// Stored as a plain integer; the code shown gives no meaning for the values.
        /// </summary>
        public int CallInfo
        {
            set;
            get;
        }
        /// <summary>
        /// Whole numbers only; the unit is not set by the code shown.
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

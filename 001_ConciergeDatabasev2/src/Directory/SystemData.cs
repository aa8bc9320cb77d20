namespace ConciergeDatabase.v2.Directory {
    using System;

    /// <summary>
    /// MonitorLastSeen stays null until the monitor first replies.
    /// </summary>
    public class SystemData {
        public Nullable<DateTime> MonitorLastSeen { get; set; }
    }
}

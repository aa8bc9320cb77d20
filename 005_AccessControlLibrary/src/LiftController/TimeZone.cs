/*
 * Plain data row for one controller schedule, holding a start and end time, selected days, a
 * verification mode and a validity date. AddTimeZone creates sixteen of these per controller,
 * indexed from 1.
 */
using System;

namespace AccessControlLibrary.LiftController
{
    public class TimeZone
    {
        public int TimeZoneID { get; set; }

        public string Description { get; set; }

        public int LiftControllerID { get; set; }

        public int TimeZoneIndex { get; set; }

        public bool Enabled { get; set; }

        public TimeSpan StartTime { get; set; }

        public TimeSpan EndTime { get; set; }

        public int SelectedDays { get; set; }

        public int VerificationMode { get; set; }

        public DateTime ValidDate { get; set; }

        public int Group { get; set; }
    }
}

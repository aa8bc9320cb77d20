/*
 * Lists the alarm categories, each with its display text held in a Description attribute.
 */
using System.ComponentModel;

namespace ConciergeApplication.Alarm
{
    public enum AlarmTypeEnum
    {
        /// <summary>
        /// The four negative values come before the types numbered 0 to 12; -1, which is All, is
        /// the type the shorter AddAlarm overloads pass.
        /// </summary>
        [Description("Unknown")]
        Unknown = -4,
        [Description("Other")]
        Other = -3,
        [Description("Door Bell")]
        DoorBell = -2,
        [Description("All")]
        All = -1,
        [Description("Bed Mat")]
        BedMat = 0,
        [Description("CO2")]
        CO2 = 1,
        [Description("Door Contact")]
        DoorContact = 2,
        [Description("FCU")]
        FCU = 3,
        [Description("Fire Alarm")]
        FireAlarm = 4,
        [Description("Gas")]
        Gas = 5,
        [Description("Water Leak")]
        WaterLeak = 6,
        [Description("Panic")]
        Panic = 7,
        [Description("Motion")]
        Motion = 8,
        [Description("Pull Cord")]
        PullCord = 9,
        [Description("Smoke")]
        Smoke = 10,
        [Description("UFH")]
        UFH = 11,
        [Description("Window Contact")]
        WindowContact = 12,
    }
}

using ConciergeDatabase.v2.Directory;
using System.Threading.Tasks;
using VelraVia;

namespace ConciergeApplication.Main
{
    /// <summary>
    /// Shows the intercom's alarms on the main window's alarm drop-down.
    /// </summary>
    public static class AlarmDialogHandler
    {
        /// <summary>
        /// Adds the alarm to the drop-down, which drops down for a raised alarm of a sensor it
        /// watches. The room is the resident's plot number, or "Unknown" when the panel matched
        /// no resident.
        /// </summary>
        public static Task RaiseAlarmDialog(DirectoryResidentView resident, int zone, int sensor, int state, string message)
        {
            string room = resident == null ? "Unknown" : (resident.storedData as ResidentData)._room.PlotNumber.ToString();
            return ConciergeUI.Current.alarmEventDropDown.AddAlarm(zone, room, sensor, message, state);
        }
    }
}

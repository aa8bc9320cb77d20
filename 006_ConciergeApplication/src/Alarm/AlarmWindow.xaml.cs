/*
 * Hosts the alarm panel in a window whose close requests are always cancelled here. Instead, the
 * window minimizes and drops out of the taskbar, but only when no notifications are pending.
 */
using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows;

namespace ConciergeApplication.Alarm
{
    /// <summary>
    /// Interaction logic for AlarmWindow.xaml
    /// </summary>
    public partial class AlarmWindow : Window
    {
        public AlarmWindow()
        {
            InitializeComponent();

            StateChanged += AlarmWindow_StateChanged;
            Closing += AlarmWindow_Closing;
        }

        private void AlarmWindow_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling first keeps the window open on both paths; with notifications pending it
            // also stays unminimized.
            e.Cancel = true;
            if (alarmPanel.TotalNotificationCount > 0)
                return;
            WindowState = WindowState.Minimized;
        }

        private void AlarmWindow_StateChanged(object sender, EventArgs e)
        {
            // Restoring the window brings its taskbar entry back.
            if (WindowState == WindowState.Minimized)
                ShowInTaskbar = false;
            else
                ShowInTaskbar = true;
        }
        public async Task AddAlarm(int zone, string room)
        {
            // Uses the same fixed type, description and state as the short AddAlarm overload on
            // the drop-down control; the result is ignored.
            await alarmPanel.AddAlarm(zone, room, -1, null, 1);
        }
    }
}

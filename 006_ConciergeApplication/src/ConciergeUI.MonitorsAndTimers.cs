using ConciergeDatabase.v2.Directory;
using VelraVia;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Animation;

namespace ConciergeApplication
{
    /// <summary>
    /// Monitor status and directory search, the heartbeat and call timers, intercom packets, the
    /// restart after an address change and the black-out behind the alarm panel.
    /// </summary>
    public partial class ConciergeUI : Window
    {
        Logger logger = new Logger();

        /// <summary>
        /// Shows the state on every view of the room: directory, room control and messaging.
        /// </summary>
        public void SetMonitorStatus(int roomId, DirectoryResidentView.MonitorStatusType status)
        {
            // Intercom packets and timers arrive off the UI thread, and the views are WPF controls.
            this.Dispatcher.Invoke(() =>
            {
                foreach (var view in ConciergeStateManager.DirectoryViewList.Concat(ConciergeStateManager.RoomControlViewList).Concat(ConciergeStateManager.MessageViewList))
                {
                    if ((view.storedData as ResidentData)._room.RoomID == roomId)
                        view.MonitorStatus = status;
                }
            });
        }

        /// <summary>
        /// Filters a directory list like SearchCallLogs: the words of the search box are compared
        /// in lower case, and a row stays when any word is in its plot number, first name or
        /// surname. An empty box shows every row.
        /// </summary>
        private void SearchDirectory(TextBox textBox, ListBox listBox)
        {
            try
            {
                var view = CollectionViewSource.GetDefaultView(listBox.Items);
                if (view != null)
                {
                    view.Filter = e =>
                    {
                        var match = textBox.Text.ToLower().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
                        if (match.Length == 0) return true;

                        var data = (e as DirectoryResidentView).storedData as ResidentData;
                        var fields = new[] { data._room.PlotNumber.ToString(), data._resident.Firstname, data._resident.Surname };
                        return match.Any(m => fields.Any(f => f != null && f.ToLower().Contains(m)));
                    };
                }
            }
            catch (Exception e)
            {
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), e);
            }
        }

        /// <summary>
        /// Every 10 s: a monitor shown offline whose heartbeat is on record is shown online again.
        /// A room command takes the monitor's heartbeat off the record, so it stays offline until
        /// the monitor sends the next one. The states calls and replies set are left as they are.
        /// </summary>
        private void MonitorStatusTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                for (int i = 0; i < ConciergeStateManager.DirectoryViewList.Count; i++)
                {
                    var view = ConciergeStateManager.DirectoryViewList[i];
                    var room = (view.storedData as ResidentData)._room;
                    // The heartbeat's Address is the monitor's plot number.
                    if (view.MonitorStatus == DirectoryResidentView.MonitorStatusType.Offline &&
                        monitorHeartbeat.Any(x => long.TryParse(x["Address"], out long address) && address == room.PlotNumber))
                    {
                        SetMonitorStatus(room.RoomID, DirectoryResidentView.MonitorStatusType.Idle);
                    }
                }
            });
        }

        /// <summary>
        /// Every second while calls are tracked: each answered call gains a second, the time that
        /// is stored for it when it ends.
        /// </summary>
        private void TimeOnCall_Elapsed(object sender, ElapsedEventArgs e)
        {
            this.Dispatcher.Invoke(() =>
            {
                for (int i = 0; i < isOnCall.Count; i++)
                {
                    if (isOnCall[i])
                        trackedCallLogs[i].TimeOnCall++;
                }
            });
        }

        /// <summary>
        /// The listener raises its packets on a worker thread. Each is handled on the UI thread,
        /// where the call and heartbeat lists and the timers that read them live; a packet that
        /// cannot be handled goes to the error log.
        /// </summary>
        private void DnakeProtocol_DnakePacket_Received(object sender, Dictionary<string, string> e)
        {
            this.Dispatcher.Invoke(async () =>
            {
                try
                {
                    await ProcessMessagesAsync(e);
                }
                catch (Exception ex)
                {
                    Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
                }
            });
        }

        /// <summary>
        /// Restarts the services bound to the network address once it is back after a change: SIP,
        /// the intercom listener and the desk phone, on the UI thread they were made on.
        /// </summary>
        private async Task Init_SoltedexRunApps()
        {
            await this.Dispatcher.Invoke(async () =>
            {
                this.StartSIP();
                // The listener is null when Init could not create it.
                if (dnakeProtocol != null)
                    await dnakeProtocol.StartListener();
                this.StartConciergeDeskPhone();
            });
        }

        /// <summary>
        /// Fades the black-out panel behind the alarm panel to the opacity (1 dims the window, 0
        /// clears it) over the panel's 750 ms slide. It takes the clicks only while it dims.
        /// </summary>
        public void DimBlackOutPanel(double opacity)
        {
            blackOutPanel.IsHitTestVisible = opacity > 0;
            blackOutPanel.BeginAnimation(OpacityProperty, new DoubleAnimation(opacity, TimeSpan.FromMilliseconds(750)));
        }
    }
}

/*
 * Runs the room-control and messaging tabs of the concierge window. The room-control toggles pick
 * one command type, and RoomControl_RoomResponse reports and logs the device's reply. Filter combo
 * boxes mark resident views as selected, by all or by building. For messaging,
 * LoadDirectoryForMessaging builds checkbox views from ConciergeStateManager.ResidentData.
 * SendMessage logs and sends a SIP message to each selected resident and queues it in
 * queuedMessages; response handlers then update its sent, received and read status, and a one-shot
 * timer's tick summarises the batch and clears the queue. savedMessageContent carries an unsent
 * draft back into the compose window.
 */
using ConciergeDatabase.v2.Directory;
using ConciergeDatabase.v2.Events;
using ConciergeApplication.Settings;
using ConciergeApplication.Windows;
using ObviFen;
using NorviVia;
using VelraVia;
using VelraVia.MessageBox;
using Ozeki.VoIP;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using MessageBox = VelraVia.MessageBox.SoltedexMessageBoxV2;

namespace ConciergeApplication
{
    /// <summary>
    /// Interaction logic for ConciergeUI.xaml
    /// </summary>
    public partial class ConciergeUI : Window
    {
        private void RoomControl_Function_Click(object sender, RoutedEventArgs e)
        {
            // The new state is read before the reset below, because clearing all four toggles
            // would otherwise overwrite it. This makes the toggles behave like a radio group that
            // can also be left empty.
            var value = (bool)(sender as ToggleButton).IsChecked;

            // Clears every command toggle, including the sender, so that only the sender's
            // restored state survives the next line.
            btnRebootMonitor.IsChecked = btnResetMonitor.IsChecked = btnAdjTemp.IsChecked = btnSendGreeting.IsChecked = false;

            (sender as ToggleButton).IsChecked = value;

            // Unchecking a toggle leaves roomControlType at its previous value; only a checked
            // toggle changes it.
            if ((bool)(sender as ToggleButton).IsChecked)
            {
                // The toggle's Tag text must be exactly a ControlType member name, or Enum.Parse
                // throws ArgumentException.
                roomControlType = (ObviFen.RoomControl.ControlType)Enum.Parse(typeof(ObviFen.RoomControl.ControlType), (sender as ToggleButton).Tag.ToString());
            }
        }

        /// <summary>
        /// Handles a room device's reply to a command. The reply dictionary must carry IpAddress
        /// and RESPONSE, and also LogId for an OK reply.
        /// </summary>
        private async void RoomControl_RoomResponse(object sender, GEventArgs<Dictionary<string, string>> e)
        {
            // The reply's IpAddress is expected to match the network address of a resident in the
            // directory list; the resident's room and plot are then taken from that view.
            var selected = ConciergeStateManager.DirectoryViewList.FirstOrDefault(x => (x.storedData as ResidentData)._network.IpAddress == e.Item["IpAddress"]);

            var data = selected.storedData as ResidentData;

            // Any RESPONSE other than these three shows nothing and logs nothing, but still resets
            // the toggles below.
            switch (e.Item["RESPONSE"])
            {
                case "OK":
                    // An accepted command marks the monitor Pending rather than Active;
                    // MonitorResponse_OnMonitorResponse later moves it to Active when the monitor
                    // replies.
                    SetMonitorStatus(
                        (selected.storedData as ResidentData)._room.RoomID,
                        DirectoryResidentView.MonitorStatusType.Pending
                    );

                    new MessageBox(
                        "Room Command Successful",
                        "Command has been received and the target device is processing your request.",
                        MessageBoxOption.Ok,
                        0.8
                    ).ShowDialog();

                    // Only the OK log passes the reply's LogId on to the log entry; the error and
                    // timeout logs pass an empty id.
                    await EventLogManager.InsertEventLog(
                        EventType.RoomControl,
                        TransmissionDirection.Outgoing,
                        SeverityLevel.Notice,
                        "Concierge",
                        data._room.PlotNumber.ToString(),
                        "Command has been received",
                        e.Item["LogId"]
                    );
                    break;

                case "ERROR":
                    new MessageBox(
                        "Room Command Error",
                        "Your command could not be processed by the target device.",
                        MessageBoxOption.Ok,
                        0.8
                    ).ShowDialog();

                    await EventLogManager.InsertEventLog(
                        EventType.RoomControl,
                        TransmissionDirection.Outgoing,
                        SeverityLevel.Error,
                        "Concierge",
                        data._room.PlotNumber.ToString(),
                        "Error sending command",
                        ""
                    );
                    break;

                case "NO RESPONSE":
                    new MessageBox(
                        "Room Command Timeout",
                        "Command has not reached the target device.",
                        MessageBoxOption.Ok,
                        0.8
                    ).ShowDialog();

                    await EventLogManager.InsertEventLog(
                        EventType.RoomControl,
                        TransmissionDirection.Outgoing,
                        SeverityLevel.Warning,
                        "Concierge",
                        data._room.PlotNumber.ToString(),
                        "Timed out trying to send command",
                        ""
                    );
                    break;
            }

            // Whatever the reply, all command toggles are unchecked and enabled again, so a new
            // command can be chosen.
            btnRebootMonitor.IsChecked = btnResetMonitor.IsChecked = btnAdjTemp.IsChecked = btnSendGreeting.IsChecked = false;
            btnRebootMonitor.IsEnabled = btnResetMonitor.IsEnabled = btnAdjTemp.IsEnabled = btnSendGreeting.IsEnabled = true;
        }

        private void tbSearchRoomControlDirectory_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Applies the typed search to the room-control list box.
            SearchDirectory(sender as TextBox, lbRoomControl);
        }

        private void cbSortRoomControlFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // SelectionChanged is a bubbling routed event, so the name check limits this to the
            // filter box itself. The null check skips the event raised when SelectedIndex is reset
            // to -1.
            if (sender is ComboBox && (sender as ComboBox).SelectedValue != null && (sender as ComboBox).Name == "cbSortRoomControlFilter")
            {
                e.Handled = true;

                cbSortRoomControlFilterBuilding.Visibility = Visibility.Collapsed;

                // The selected value's text must be exactly a FilterMethod name.
                var selectedOption = (FilterMethod)Enum.Parse(typeof(FilterMethod), (sender as ComboBox).SelectedValue.ToString());

                switch (selectedOption)
                {
                    // None and Building both show checkboxes and clear every selection; Individual
                    // switches to single selection; All checks every view, including any not shown
                    // in the list box.
                    case FilterMethod.None:
                        for (var i = 0; i < ConciergeStateManager.RoomControlViewList.Count; i++)
                        {
                            ConciergeStateManager.RoomControlViewList[i].HideSingleSelection();
                            ConciergeStateManager.RoomControlViewList[i].ShowCheckbox();
                            ConciergeStateManager.RoomControlViewList[i].isSelected = false;
                        }
                        break;

                    case FilterMethod.Individual:
                        for (var i = 0; i < ConciergeStateManager.RoomControlViewList.Count; i++)
                        {
                            ConciergeStateManager.RoomControlViewList[i].HideCheckbox();
                            ConciergeStateManager.RoomControlViewList[i].ShowSingleSelection();
                            ConciergeStateManager.RoomControlViewList[i].isSelected = false;
                        }
                        break;

                    case FilterMethod.All:
                        for (var i = 0; i < ConciergeStateManager.RoomControlViewList.Count; i++)
                        {
                            ConciergeStateManager.RoomControlViewList[i].HideSingleSelection();
                            ConciergeStateManager.RoomControlViewList[i].ShowCheckbox();
                            ConciergeStateManager.RoomControlViewList[i].isSelected = true;
                        }
                        break;

                    case FilterMethod.Building:
                        for (var i = 0; i < ConciergeStateManager.RoomControlViewList.Count; i++)
                        {
                            ConciergeStateManager.RoomControlViewList[i].HideSingleSelection();
                            ConciergeStateManager.RoomControlViewList[i].ShowCheckbox();
                            ConciergeStateManager.RoomControlViewList[i].isSelected = false;
                        }

                        // The building box is shown only for the Building option. Its selection is
                        // reset so that the user must pick a building before any view is selected.
                        cbSortRoomControlFilterBuilding.Visibility = Visibility.Visible;
                        cbSortRoomControlFilterBuilding.SelectedIndex = -1;
                        break;
                }
            }
        }

        /// <summary>
        /// Selects every room-control view whose resident's building matches the chosen address.
        /// </summary>
        private async void cbSortRoomControlFilterBuilding_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox && (sender as ComboBox).SelectedValue != null && (sender as ComboBox).Name == "cbSortRoomControlFilterBuilding")
            {
                e.Handled = true;

                // Items are built with ",\n" separators for the drop-down. Newlines are turned
                // into spaces so the closed box shows one line; the items are rebuilt each time
                // the box opens, so the change does not persist.
                var label = ((sender as ComboBox).SelectedItem as Label).Content.ToString();
                ((sender as ComboBox).SelectedItem as Label).Content = label.Replace('\n', ' ');

                // All views are cleared first, so only the chosen building's residents end up
                // selected.
                for (var i = 0; i < ConciergeStateManager.RoomControlViewList.Count; i++)
                {
                    ConciergeStateManager.RoomControlViewList[i].isSelected = false;
                }

                // Buildings are fetched again and indexed by SelectedIndex, so ListBuildings must
                // return them in the same order as when the drop-down was filled. For example, the
                // third address item selects buildings[2].BuildingID.
                var buildings = await DirectoryManager.ListBuildings();
                for (var i = 0; i < ConciergeStateManager.RoomControlViewList.Count; i++)
                {
                    if ((ConciergeStateManager.RoomControlViewList[i].storedData as ResidentData)._room.BuildingID == buildings[(sender as ComboBox).SelectedIndex].BuildingID)
                    {
                        ConciergeStateManager.RoomControlViewList[i].isSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the building list each time it opens, so buildings added meanwhile appear. Item
        /// i corresponds to buildings[i].
        /// </summary>
        private async void cbSortRoomControlFilterBuilding_DropDownOpened(object sender, EventArgs e)
        {
            cbSortRoomControlFilterBuilding.Items.Clear();

            var buildings = await DirectoryManager.ListBuildings();

            var buildingAddresses = new List<List<string>>();
            for (var i = 0; i < buildings.Count; i++)
            {
                // Six address fields are joined with ",\n". string.Join treats a null field as an
                // empty string, so a missing line still leaves its separator.
                var addressLines = new List<string>()
                {
                    buildings[i].AddressLine1,
                    buildings[i].AddressLine2,
                    buildings[i].AddressLine3,
                    buildings[i].AddressLine4,
                    buildings[i].County,
                    buildings[i].PostCode,
                };

                buildingAddresses.Add(addressLines);

                cbSortRoomControlFilterBuilding.Items.Add(new Label()
                {
                    Content = string.Join(",\n", buildingAddresses[i]),
                    FontSize = 16,
                });
            }
        }

        /// <summary>
        /// Enables the per-resident button sets only while a command toggle is checked.
        /// </summary>
        private void RoomControl_Function_CheckedState(object sender, RoutedEventArgs e)
        {
            // The chained == compares left to right on nullable bools. Tracing it: with none
            // checked, (false==false)=true, true==false=false, false==false=true, so the buttons
            // are disabled. With one checked, for example btnAdjTemp, (false==false)=true,
            // true==true=true, true==false=false, so they are enabled. The Click handler keeps at
            // most one checked.
            if (btnRebootMonitor.IsChecked == btnResetMonitor.IsChecked == btnAdjTemp.IsChecked == btnSendGreeting.IsChecked)
            {
                for (var i = 0; i < ConciergeStateManager.RoomControlViewList.Count; i++)
                {
                    ConciergeStateManager.RoomControlViewList[i].ButtonSet.IsEnabled = false;
                }
            }
            else
            {
                for (var i = 0; i < ConciergeStateManager.RoomControlViewList.Count; i++)
                {
                    ConciergeStateManager.RoomControlViewList[i].ButtonSet.IsEnabled = true;
                }
            }
        }

        private void MonitorResponse_OnMonitorResponse(object sender, Dictionary<string, string> e)
        {
            // Replies can come in off the UI thread, so the work is marshalled to it. With an
            // async lambda, Invoke returns at the first await, and the rest continues on the UI
            // thread.
            Dispatcher.Invoke(async () =>
            {
                // A message reply marks its log received, and also read when its state is "read";
                // each update raises OnMessageEventLog, which reloads the message history.
                if (e["Type"] == "message" && int.TryParse(e["LogId"], out int logId))
                {
                    await EventLogManager.UpdateReceivedMessageStatus(logId);
                    if (e["State"] == "read")
                        await EventLogManager.UpdateReadMessageStatus(logId);
                }
                // A dnd reply shows its monitor's do-not-disturb state ("1" is on) on its directory views.
                else if (e["Type"] == "dnd")
                {
                    foreach (var view in ConciergeStateManager.DirectoryViewList.Where(x => (x.storedData as ResidentData)?._network.IpAddress == e["IpAddress"]))
                        view.DoNotDisturb = e["State"] == "1";
                }

                // The monitor is identified by the reply's IpAddress against each resident's
                // network IpAddress; a reply from no resident's monitor changes no status.
                var selected = ConciergeStateManager.DirectoryViewList.FirstOrDefault(x => (x.storedData as ResidentData)?._network.IpAddress == e["IpAddress"]);
                if (selected == null)
                {
                    return;
                }
                (selected.storedData as ResidentData)._system.MonitorLastSeen = DateTime.Now;
                // MonitorLastSeen was set to now on the line above, so the elapsed time is near
                // zero and Active is chosen. The 12-hour test yields Inactive only for a timestamp
                // older than 12 hours.
                SetMonitorStatus(
                    (selected.storedData as ResidentData)._room.RoomID,
                    (DateTime.Now - (selected.storedData as ResidentData)._system.MonitorLastSeen).Value.TotalHours < 12 ?
                        DirectoryResidentView.MonitorStatusType.Active : DirectoryResidentView.MonitorStatusType.Inactive
                );
            });
        }

        /// <summary>
        /// Rebuilds the messaging recipient list. Residents are reloaded from the database only
        /// when none are cached or forceUpdate is true. Every call replaces MessageViewList, so
        /// earlier selections are lost.
        /// </summary>
        public async Task LoadDirectoryForMessaging(bool forceUpdate)
        {
            if (ConciergeStateManager.ResidentData == null || ConciergeStateManager.ResidentData.Count == 0 || forceUpdate)
            {
                ConciergeStateManager.ResidentData = await DirectoryManager.ListResidentData();
            }

            ConciergeStateManager.MessageViewList = new List<DirectoryResidentView>();

            if (ConciergeStateManager.ResidentData != null)
            {
                lbMessageDirectory.Items.Clear();
                ConciergeStateManager.MessageViewList.Clear();

                // DirectoryDisplay is a bit mask choosing which room parts make up the displayed
                // plot number.
                var layout = (int)AppSettings.Config.Layout.DirectoryDisplay;

                // On a little-endian machine, bit index 0 is the value's lowest bit. Bit 3 adds
                // the site, bit 2 the building, bit 1 the floor and bit 0 the room.
                var bits = new BitArray(BitConverter.GetBytes((short)layout).ToArray());

                for (var i = 0; i < ConciergeStateManager.ResidentData.Count; i++)
                {
                    var forSort = new StringBuilder();

                    // Parts are appended in site, building, floor, room order. The site is
                    // unpadded and the others use two digits. For example, with mask 11 (binary
                    // 1011), site 1, floor 3 and room 7 give "10307". With mask 6, building 2 and
                    // floor 5 give "0205".
                    if (bits.Get(3))
                    {
                        forSort.Append(ConciergeStateManager.ResidentData[i]._room.SiteNumber.ToString("0"));
                    }
                    if (bits.Get(2))
                    {
                        forSort.Append(ConciergeStateManager.ResidentData[i]._room.BuildingNumber.ToString("00"));
                    }
                    if (bits.Get(1))
                    {
                        forSort.Append(ConciergeStateManager.ResidentData[i]._room.FloorNumber.ToString("00"));
                    }
                    if (bits.Get(0))
                    {
                        forSort.Append(ConciergeStateManager.ResidentData[i]._room.RoomNumber.ToString("00"));
                    }

                    var plot = "";
                    if (ConciergeStateManager.ResidentData[i]._group.Groups == "Residents")
                    {
                        // Parsing as Int64 drops leading zeros, so "0205" shows as 205. At least
                        // one of the four bits must be set, since an empty string is not a number
                        // Convert.ToInt64 can parse.
                        plot = Convert.ToInt64(forSort.ToString()).ToString();
                    }

                    string[] data = { plot, ConciergeStateManager.ResidentData[i]._resident.Firstname, ConciergeStateManager.ResidentData[i]._resident.Surname };

                    // Only the Residents group gets a view. Members of other groups never become
                    // message recipients.
                    if (ConciergeStateManager.ResidentData[i]._group.Groups == "Residents")
                    {
                        var newDisplay = new DirectoryResidentView(data[0], data[1], data[2], ConciergeStateManager.ResidentData[i])
                        {
                            storedData = ConciergeStateManager.ResidentData[i],
                        };

                        ConciergeStateManager.MessageViewList.Add(newDisplay);

                        var index = ConciergeStateManager.MessageViewList.Count - 1;

                        // Call, door, lift and message buttons are hidden and a checkbox is shown,
                        // so the view serves only to pick recipients.
                        ConciergeStateManager.MessageViewList[index].HideOpenDoorButton();
                        ConciergeStateManager.MessageViewList[index].HideElevatorButton();
                        ConciergeStateManager.MessageViewList[index].HideCallButton();
                        ConciergeStateManager.MessageViewList[index].HideMessageButton();
                        ConciergeStateManager.MessageViewList[index].HideSingleSelection();
                        ConciergeStateManager.MessageViewList[index].ShowCheckbox();

                        // Every resident view goes into MessageViewList, but only master rooms are
                        // shown. Filters such as All still select the views that are not shown,
                        // and SendMessage sends to them.
                        if (ConciergeStateManager.ResidentData[i]._room.IsMaster)
                        {
                            lbMessageDirectory.Items.Add(ConciergeStateManager.MessageViewList[index]);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Sends the composed text to every selected resident. The steps are: confirm the
        /// recipients, batch-log, store one message log per recipient, send via SIP, queue for
        /// status tracking, then start a timer that summarises the results.
        /// </summary>
        private async void SendMessage(string message)
        {
            try
            {
                var toSend = ConciergeStateManager.MessageViewList.FindAll(x => x.isSelected);

                if (toSend.Count == 0)
                {
                    // The draft is kept whenever nothing is sent, so reopening the compose window
                    // restores it.
                    savedMessageContent = message;

                    new MessageBox(
                        "Send Message",
                        "No recipient(s) have been selected, please check that you've selected at least one recipient.",
                        MessageBoxOption.Ok,
                        0.8
                    ).ShowDialog();

                    return;
                }

                var confirmTitle = string.Empty;
                var confirmMessage = string.Empty;

                // The wording is pluralised by count, for example "1 Recipient Selected" against
                // "3 Recipients Selected".
                if (toSend.Count > 1)
                {
                    confirmTitle = $@"{toSend.Count} Recipients Selected";
                    confirmMessage = $@"This message will be sent to {toSend.Count} recipients. Are you sure this is correct?";
                }
                else
                {
                    confirmTitle = $@"{toSend.Count} Recipient Selected";
                    confirmMessage = $@"This message will be sent to {toSend.Count} recipient. Are you sure this is correct?";
                }

                var confirmBox = new MessageBox(
                        "Send Message",
                        confirmTitle,
                        confirmMessage,
                        MessageBoxOption.OkCancel,
                        0.8);

                confirmBox.ShowDialog();

                // Cancel or closing the box counts as not confirmed, and the draft is kept.
                if (confirmBox.DialogResult != true)
                {
                    savedMessageContent = message;

                    return;
                }

                // Switches to the history tab. SingleOrDefault throws if two tabs share this
                // header.
                tcMessages.SelectedItem = tcMessages.Items.OfType<TabItem>().SingleOrDefault(x => x.Header.ToString() == "Message History");

                // The draft is dropped once sending is confirmed, before any message goes out.
                savedMessageContent = string.Empty;

                var logs = new List<EventLog>();

                for (var i = 0; i < toSend.Count; i++)
                {
                    var sip = (toSend[i].storedData as ResidentData)._network;
                    var plot = (toSend[i].storedData as ResidentData)._room.PlotNumber.ToString();

                    logs.Add(new EventLog()
                    {
                        DateOccurred = DateTime.Now,
                        EventType = (int)EventType.Info,
                        TransmissionDirection = (int)TransmissionDirection.Outgoing,
                        Severity = (int)SeverityLevel.Notice,
                        From = "Concierge",
                        To = plot,
                        LogSimple = "Preparing to send message to room " + plot + ".",
                        LogDetailed = "Preparing to send message to room " + plot + ".",
                    });
                }

                // One batch insert logs a "preparing" entry for each recipient, run off the UI
                // thread.
                await Task.Run(async () =>
                {
                    await EventLogManager.InsertBatchEventLog(logs);
                });

                for (var i = 0; i < toSend.Count; i++)
                {
                    var sip = (toSend[i].storedData as ResidentData)._network;
                    var plot = (toSend[i].storedData as ResidentData)._room.PlotNumber.ToString();

                    MessageLog messageLog = null;

                    await Task.Run(async () =>
                    {
                        // The message log is stored first, because its MessageID ties the queue
                        // entry to the database row and its MessageContent is the text actually
                        // sent.
                        messageLog = await EventLogManager.InsertMessageLog(sip.NetworkID, message);
                    });

                    // The recipient's address element is prefixed before the protocol wrapping.
                    // Carriage returns and line feeds become the XML character references &#xD;
                    // and &#xA;, so line breaks survive inside the payload.
                    var content = DnakeCommands.DnakeMessageProtocol($@"<ipAddress>{sip.IpAddress}</ipAddress>" + messageLog.MessageContent);
                    content = content.Replace("\r", "&#xD;");
                    content = content.Replace("\n", "&#xA;");

                    InstantMessage sentMessage = null;
                    sentMessage = softPhone.SendDirectMessage(
                        content,
                        sip.IpAddress,
                        sip.SipExtention.ToString()
                    );

                    // The SIP message ID is stored as UniqueID, so that delivery responses can be
                    // matched back to this entry and its LogID.
                    queuedMessages.Add(new QueuedInstantMessage()
                    {
                        LogID = messageLog.MessageID,
                        UniqueID = sentMessage.ID,
                        MessageContent = sentMessage.Content,
                        Read = false,
                        Received = false,
                        Sent = false,
                        Recipient = sentMessage.Recipient,
                        Sender = sentMessage.Sender
                    });
                }

                // Every full 20 recipients beyond the first 20 add 5 seconds to the wait. For
                // example, 20 recipients give 5 s, 39 give 10 s (39/20=1), and 45 give 15 s
                // (45/20=2).
                var extraTimeout = 0;
                if (toSend.Count > 20)
                {
                    extraTimeout = toSend.Count / 20;
                }

                // Composing stays disabled until the timer's tick summarises the batch and enables
                // it again.
                btnComposeMessage.IsEnabled = false;

                // Allow longer to collect delivery status for larger batches
                var messageTimeout = new DispatcherTimer { Interval = new TimeSpan(0, 0, 5 + 5 * extraTimeout) };

                messageTimeout.Tick += TimeOutMessageStatus_Tick;
                // Each send starts its own timer, and the tick stops it after one firing.
                messageTimeout.Start();
            }
            catch (Exception ex)
            {
                // The draft is kept for the compose window and the user is told.
                savedMessageContent = message;
                // No timer is started here. Entries queued before the failure stay in
                // queuedMessages until a later batch's summary clears them.
                VelraVia.Helpers.DebugErrorsToLogFile(System.Reflection.Assembly.GetExecutingAssembly(), ex);
                new MessageBox(
                    "Send Message",
                    "Message Not Sent",
                    "The message could not be sent to every recipient, please check event log for more details.",
                    MessageBoxOption.Ok,
                    0.8).ShowDialog();
            }
        }

        /// <summary>
        /// Records SIP delivery for a queued message. Only the first entry with a matching ID is
        /// updated.
        /// </summary>
        private async void SoftPhone_InstantMessageResponseReceived(object sender, SIPInstantMessageResult e)
        {
            if (e.SentMessage != null)
            {
                for (var i = 0; i < queuedMessages.Count; i++)
                {
                    if (queuedMessages[i].UniqueID == e.SentMessage.ID)
                    {
                        // Sent follows e.Delivered. An undelivered message stays unsent in the
                        // database, and the loop stops there.
                        queuedMessages[i].Sent = e.Delivered;
                        queuedMessages[i].Sender = e.SentMessage.Sender;

                        if (!queuedMessages[i].Sent)
                        {
                            break;
                        }

                        // The await completes before the break, so the captured i still refers to
                        // this entry.
                        await Task.Run(async () =>
                        {
                            await EventLogManager.UpdateSentMessageStatus(queuedMessages[i].LogID);
                        });

                        break;
                    }
                }
            }
        }

        /// <summary>
        /// Fires once after the wait set in SendMessage. It tallies each queued message's database
        /// sent status, logs failures and shows a summary.
        /// </summary>
        private async void TimeOutMessageStatus_Tick(object sender, EventArgs e)
        {
            try
            {
                // Refresh the messages tab to get more up to date message statuses
                LoadWeekMessageLogs();

                (sender as DispatcherTimer).Stop();

                // The statuses are read from the stored message logs rather than from the queue,
                // so the database sent flag set on delivery decides the outcome.
                var logs = new List<MessageLog>();

                await Task.Run(async () =>
                {
                    logs = await EventLogManager.RetrieveMessageLogs();
                });

                int goodSend = 0;
                int badSend = 0;

                for (int i = 0; i < queuedMessages.Count; i++)
                {
                    var message = logs.FirstOrDefault(x => x.MessageID == queuedMessages[i].LogID);

                    // A queue entry with no matching log is counted neither as sent nor as failed.
                    if (message != null)
                    {
                        // The resident is found by matching the log's network against the
                        // resident's network.
                        var resident = ConciergeStateManager.ResidentData.FirstOrDefault(x => x._network.NetworkID == message.NetworkID);
                        // An unknown resident gives a name of a single space and a null plot in
                        // the warning log.
                        var name = $"{resident?._resident.Firstname} {resident?._resident.Surname}";
                        var plot = resident?._room.PlotNumber.ToString();

                        await Task.Run(async () =>
                        {
                            // Only a SentStatus of exactly true counts as sent; false and null
                            // both count as failures. The increments are awaited one at a time, so
                            // they never run concurrently.
                            if (message.SentStatus == true)
                            {
                                goodSend++;
                            }
                            else
                            {
                                badSend++;

                                await EventLogManager.InsertEventLog(
                                    EventType.Warning,
                                    TransmissionDirection.Outgoing,
                                    SeverityLevel.Error,
                                    name,
                                    plot,
                                    $@"Could not send message! Is recipient online?",
                                    ""
                                    );
                            }
                        });
                    }
                }

                // For example, goodSend 3 and badSend 1 give "3 messages has been sent
                // successfully." followed by a carriage return and "1 message could not be
                // delivered…". When both counts are 0, the body is empty.
                string goodMessages = (goodSend > 0 ? goodSend.ToString() + (goodSend > 1 ? " messages" : " message") + " has been sent successfully." : string.Empty);
                string badMessages = (badSend > 0 ? "\r" + badSend.ToString() + (badSend > 1 ? " messages" : " message") + " could not be delivered, please check event log for more details." : string.Empty);

                Dispatcher.Invoke(() =>
                {
                    new MessageBox(
                        "Send Message",
                        "Messages Sent",
                        goodMessages + badMessages,
                        MessageBoxOption.Ok,
                        0.8).ShowDialog();
                });

                // The queue is cleared so the next batch's summary does not count these messages
                // again.
                queuedMessages.Clear();
                btnComposeMessage.IsEnabled = true;
            }
            catch (Exception ex)
            {
                // The queue is cleared and composing enabled again even when the summary fails.
                VelraVia.Helpers.DebugErrorsToLogFile(System.Reflection.Assembly.GetExecutingAssembly(), ex);
                queuedMessages.Clear();
                btnComposeMessage.IsEnabled = true;
            }
        }

        /// <summary>
        /// Closes a notification box when it loses focus. Any exception raised while closing is
        /// ignored.
        /// </summary>
        private void MsgSentNotif_Deactivated(object sender, EventArgs e)
        {
            try
            {
                if (sender != null && sender is SoltedexMessageBoxV2)
                {
                    (sender as SoltedexMessageBoxV2).Close();
                }
            }
            catch (Exception)
            {
            }
        }

        private void SoftPhone_InstantMessageReceived(object sender, PhoneLineInstantMessageArgs e)
        {

        }

        private void tbSearchMessageDirectory_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Applies the typed search to the messaging list box.
            SearchDirectory(sender as TextBox, lbMessageDirectory);
        }

        private void cbSortMessageFilter_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // As with the room-control filter, the name and null checks limit this handler to the
            // filter box's own selection changes.
            if (sender is ComboBox && (sender as ComboBox).SelectedValue != null && (sender as ComboBox).Name == "cbSortMessageFilter")
            {
                e.Handled = true;

                // The building box is disabled and cleared for every option, and is enabled again
                // only under Building.
                cbSortMessageFilterBuilding.IsEnabled = false;
                cbSortMessageFilterBuilding.SelectedIndex = -1;

                var values = (sender as ComboBox).SelectedValue;
                // Here the selected value is a Label, and its Content must be exactly a
                // FilterMethod name. Options without a case below, such as Individual, change no
                // selection.
                var selectedOption = (FilterMethod)Enum.Parse(typeof(FilterMethod), (values as Label).Content.ToString());

                switch (selectedOption)
                {
                    case FilterMethod.None:
                        for (var i = 0; i < ConciergeStateManager.MessageViewList.Count; i++)
                        {
                            ConciergeStateManager.MessageViewList[i].isSelected = false;
                        }
                        break;

                    case FilterMethod.All:
                        for (var i = 0; i < ConciergeStateManager.MessageViewList.Count; i++)
                        {
                            ConciergeStateManager.MessageViewList[i].isSelected = true;
                        }
                        break;

                    case FilterMethod.Building:
                        for (var i = 0; i < ConciergeStateManager.MessageViewList.Count; i++)
                        {
                            ConciergeStateManager.MessageViewList[i].isSelected = false;
                        }

                        cbSortMessageFilterBuilding.IsEnabled = true;
                        cbSortMessageFilterBuilding.SelectedIndex = -1;
                        
                        break;
                }
            }
        }

        /// <summary>
        /// Selects every messaging view in the chosen building. It relies on ListBuildings
        /// returning the same order used to fill the drop-down, because the item index is used as
        /// the building index.
        /// </summary>
        private async void cbSortMessageFilterBuilding_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (sender is ComboBox && (sender as ComboBox).SelectedValue != null && (sender as ComboBox).Name == "cbSortMessageFilterBuilding")
            {
                e.Handled = true;

                var label = ((sender as ComboBox).SelectedItem as Label).Content.ToString();
                ((sender as ComboBox).SelectedItem as Label).Content = label.Replace('\n', ' ');

                for (var i = 0; i < ConciergeStateManager.MessageViewList.Count; i++)
                {
                    ConciergeStateManager.MessageViewList[i].isSelected = false;
                }

                // For example, choosing the first address item selects residents whose BuildingID
                // equals buildings[0].BuildingID.
                var buildings = await DirectoryManager.ListBuildings();
                for (var i = 0; i < ConciergeStateManager.MessageViewList.Count; i++)
                {
                    if ((ConciergeStateManager.MessageViewList[i].storedData as ResidentData)._room.BuildingID == buildings[(sender as ComboBox).SelectedIndex].BuildingID)
                    {
                        ConciergeStateManager.MessageViewList[i].isSelected = true;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the messaging building list on each opening, one Label per building in
        /// ListBuildings order.
        /// </summary>
        private async void cbSortMessageFilterBuilding_DropDownOpened(object sender, EventArgs e)
        {
            cbSortMessageFilterBuilding.Items.Clear();

            var buildings = await DirectoryManager.ListBuildings();

            var buildingAddresses = new List<List<string>>();
            for (var i = 0; i < buildings.Count; i++)
            {
                var addressLines = new List<string>()
                {
                    buildings[i].AddressLine1,
                    buildings[i].AddressLine2,
                    buildings[i].AddressLine3,
                    buildings[i].AddressLine4,
                    buildings[i].County,
                    buildings[i].PostCode,
                };

                buildingAddresses.Add(addressLines);

                cbSortMessageFilterBuilding.Items.Add(new Label()
                {
                    Content = string.Join(",\n", buildingAddresses[i]),
                    FontSize = 16,
                });
            }
        }

        private void btnComposeMessage_Click(object sender, RoutedEventArgs e)
        {
            // Open Compose Message window

            var composeMessage = new ComposeMessageWindow()
            {
                RecoverMessage = savedMessageContent,
            };

            var dialogResult = composeMessage.ShowDialog();
            // Only a true dialog result sends. SendMessage is async void, so this handler returns
            // at its first await.
            if (dialogResult == true)
            {
                SendMessage(composeMessage.MessageContent);
            }
        }
    }
}

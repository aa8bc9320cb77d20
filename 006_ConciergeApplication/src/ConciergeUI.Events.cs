/*
 * Handles the concierge window's call and room-control buttons: placing, transferring, holding,
 * muting and ending softphone calls, dialling through a configured desk phone, and sending
 * commands to in-room monitors. A shared callFunction mode is set by the transfer and forward
 * toggles and decides what the next directory call button press does; the call and transfer paths
 * set it back to Call. Residents are found in the ConciergeStateManager lists, which are indexed
 * in step with each other. Every monitor command is first logged through EventLogManager so that
 * its EventID can go out as LogId, then sent through RoomControl to the room's dotted IPv4 address
 * parsed into bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Ozeki.Media;
using Ozeki.VoIP;
using System.Windows.Controls.Primitives;
using System.Reflection;
using ConciergeDatabase.v2.Events;
using ConciergeDatabase.v2.Directory;
using ObviFen;
using VelraVia;
using VelraVia.MessageBox;
using ConciergeApplication.Settings;
using System.Threading.Tasks;
using System.Collections;
using System.Text;
using System.Net.NetworkInformation;
using System.Data;
using ConciergeDeskPhone;
using LiveCharts;
using System.Windows.Threading;
using System.Reflection.Emit;
using static VelraVia.DirectoryResidentView;
using System.Windows.Media.TextFormatting;
using System.Collections.Concurrent;
using Ozeki.Network;
using CallType = Ozeki.VoIP.CallType;

namespace ConciergeApplication
{
    public partial class ConciergeUI : Window
    {
        /// <summary>
        /// Modes for the directory call button; callFunction holds the current one, and
        /// DirectoryButtonCall_Click has cases only for Call and TransferCall.
        /// </summary>
        private enum CallFunction { Call, TransferCall, Forward, DoNotDistrub }

        #region SoftPhone Events

        /// <summary>
        /// Place a call to a resident
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private async void DirectoryButtonCall_Click(object sender, RoutedEventArgs e)
        {
            // Cleared whenever a directory call is placed; btnEndCall_Click sets it back to true
            // just before ending a call.
            _userTriggeredCallEnd = false;
            // The resident is found by matching the IP address of the ResidentData held in the
            // button's Tag. The same index is then used in ResidentData, so DirectoryViewList and
            // ResidentData must list residents in the same order. If nothing matches, FindIndex
            // gives -1 and the indexers below throw ArgumentOutOfRangeException.
            var index = ConciergeStateManager.DirectoryViewList.FindIndex(x => (x.storedData as ResidentData)!._network.IpAddress == (((Button)sender).Tag as ResidentData)!._network.IpAddress);
            var doNotDisturb = ConciergeStateManager.DirectoryViewList[index].DoNotDisturb;
            var name = $"{ConciergeStateManager.ResidentData[index]._resident.Firstname} {ConciergeStateManager.ResidentData[index]._resident.Surname}";

            // A configured and enabled desk phone takes the call instead of the softphone; when
            // DeskPhoneSettings is null the softphone branch runs.
            if (AppSettings.Config.DeskPhoneSettings != null && AppSettings.Config.DeskPhoneSettings.IsEnabled)
            {
                if (doNotDisturb)
                {
                    // Only an explicit No (false) stops here; a null dialog result carries on to
                    // the override request.
                    bool? dialog = new SoltedexMessageBoxV2("Do Not Disturb", "The other party has placed their unit in 'Do Not Disturb' mode, are you sure that you want to place this call?", MessageBoxOption.YesNo, 0.8).ShowDialog();
                    if (dialog == false)
                        return;

                    // The monitor must accept the override. The call goes ahead only if a reply
                    // exists, its RESPONSE is OK and it carries a State key; any other reply ends
                    // the click with no message.
                    var response = await ConfirmDnd(index);
                    if (response == null) { return; }
                    if (!response.ContainsKey("RESPONSE")) { return; }
                    if (response["RESPONSE"] != "OK") { return; }
                    if (!response.ContainsKey("State")) { return; }
                }

                // The log entry is written before dialling, so it is recorded even if the handset
                // does not connect.
                await EventLogManager.InsertEventLog(EventType.System, TransmissionDirection.Outbound,
                     SeverityLevel.Information, "Concierge", ConciergeStateManager.ResidentData[index]._room.PlotNumber.ToString(),
                     $"Placing call to room {ConciergeStateManager.ResidentData[index]._room.PlotNumber.ToString()}",
                     $"Placing call to {name} in room {ConciergeStateManager.ResidentData[index]._room.PlotNumber.ToString()}");

                // VOIP and Video are other names of the Yealink audio and video handsets, so the
                // handset the desk phone helper was made for is dialled.
                if (yealink != null && (AppSettings.Config.DeskPhoneSettings.HandsetType == DeskPhoneType.VOIP || AppSettings.Config.DeskPhoneSettings.HandsetType == DeskPhoneType.Video))
                {
                    // The VOIP handset dials the room as extension@room IP and presents itself as
                    // 1000@ its own IP, with the configured credentials; the video handset is
                    // given only the room IP.
                    if (AppSettings.Config.DeskPhoneSettings.HandsetType == DeskPhoneType.VOIP)
                        yealink.CallViaPhone(AppSettings.Config.DeskPhoneSettings.IpAddress, $"{ConciergeStateManager.ResidentData[index]._network.SipExtention}@{ConciergeStateManager.ResidentData[index]._network.IpAddress}",
                                                                                            $"1000@{AppSettings.Config.DeskPhoneSettings.IpAddress}", new NetworkCredential(AppSettings.Config.DeskPhoneSettings.Username,
                                                                                            AppSettings.Config.DeskPhoneSettings.Password));
                    else if (AppSettings.Config.DeskPhoneSettings.HandsetType == DeskPhoneType.Video)
                        yealink.CallViaVideoPhone(AppSettings.Config.DeskPhoneSettings.IpAddress, ConciergeStateManager.ResidentData[index]._network.IpAddress, new NetworkCredential(AppSettings.Config.DeskPhoneSettings.Username, AppSettings.Config.DeskPhoneSettings.Password));
                }
            }
            else
            {
                // This warning only informs: the call still goes ahead without a microphone. With
                // no softPhone the check is skipped.
                if (softPhone != null && softPhone.Media.Microphone == null)//microphone not found
                    new SoltedexMessageBoxV2("Microphone Not Detected", "There is currently no microphone attached to this computer, the other party will not be able to hear you. Please check and ensure your microphone is connected.", MessageBoxOption.Ok, 0.8).ShowDialog();

                // With a mode other than Call or TransferCall the switch matches nothing, so the
                // click ends after the microphone check.
                switch (callFunction)
                {
                    case CallFunction.Call:
                        // Quick buttons are disabled on every directory entry while the call is
                        // set up, so no second call can be started. Each early return below
                        // enables them again before leaving.
                        for (var i = 0; i < ConciergeStateManager.DirectoryViewList.Count; i++)
                            ConciergeStateManager.DirectoryViewList[i].DisableQuickButtons();

                        if (doNotDisturb)
                        {
                            bool? dialog = new SoltedexMessageBoxV2("Do Not Disturb", "The other party has placed their unit in 'Do Not Disturb' mode, are you sure that you want to place this call?", MessageBoxOption.YesNo, 0.8).ShowDialog();
                            if (dialog == false)
                            {
                                for (var i = 0; i < ConciergeStateManager.DirectoryViewList.Count; i++)
                                    ConciergeStateManager.DirectoryViewList[i].EnableQuickButtons();
                                return;
                            }

                            // Same acceptance rule as the desk phone branch: a null reply, no
                            // RESPONSE key, a RESPONSE other than OK, or an OK without State each
                            // re-enable the quick buttons and return.
                            var response = await ConfirmDnd(index);
                            if (response != null)
                            {
                                if (response.ContainsKey("RESPONSE"))
                                {
                                    if (response["RESPONSE"] == "OK")
                                    {
                                        if (response.ContainsKey("State") == false)
                                        {
                                            for (var i = 0; i < ConciergeStateManager.DirectoryViewList.Count; i++)
                                                ConciergeStateManager.DirectoryViewList[i].EnableQuickButtons();
                                            return;
                                        }
                                    }
                                    else
                                    {
                                        for (var i = 0; i < ConciergeStateManager.DirectoryViewList.Count; i++)
                                            ConciergeStateManager.DirectoryViewList[i].EnableQuickButtons();
                                        return;
                                    }
                                }
                                else
                                {
                                    for (var i = 0; i < ConciergeStateManager.DirectoryViewList.Count; i++)
                                        ConciergeStateManager.DirectoryViewList[i].EnableQuickButtons();
                                    return;
                                }
                            }
                            else
                            {
                                for (var i = 0; i < ConciergeStateManager.DirectoryViewList.Count; i++)
                                    ConciergeStateManager.DirectoryViewList[i].EnableQuickButtons();
                                return;
                            }
                        }

                        await EventLogManager.InsertEventLog(EventType.System, TransmissionDirection.Outbound,
                            SeverityLevel.Information, "Concierge", ConciergeStateManager.ResidentData[index]._room.PlotNumber.ToString(),
                            $"Placing call to room {ConciergeStateManager.ResidentData[index]._room.PlotNumber.ToString()}",
                            $"Placing call to {name} in room {ConciergeStateManager.ResidentData[index]._room.PlotNumber.ToString()}");

                        // The resident's full name is shown in the call display;
                        // TimerCallPlaced_Tick clears it if the call is not set up in time.
                        lblCallDisplay.Content = name;
                        // Direct calling dials the room by IP address; otherwise the SIP extension
                        // is dialled. Both ask for a video call.
                        if (AppSettings.Config.SipPhoneSettings.IsDirectCalling)
                            softPhone?.PlaceDirectCall(ConciergeStateManager.ResidentData[index]._network.IpAddress, CallType.Video);
                        else
                            softPhone?.PlaceCall(ConciergeStateManager.ResidentData[index]._network.SipExtention.ToString(), CallType.Video);

                        // Tag holds a tick count that starts at 0 and is read and increased by
                        // TimerCallPlaced_Tick, which gives up on the third one-second tick.
                        timerCallPlaced = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(1000), IsEnabled = true, Tag = 0 };
                        timerCallPlaced.Tick += TimerCallPlaced_Tick;
                        timerCallPlaced.Start();
                        callFunction = CallFunction.Call;
                        break;
                    // In transfer mode the click moves the current call to the chosen room instead
                    // of dialling a new one.
                    case CallFunction.TransferCall:
                        await EventLogManager.InsertEventLog(EventType.System, TransmissionDirection.Outbound,
                            SeverityLevel.Information, "Concierge", ConciergeStateManager.ResidentData[index]._room.PlotNumber.ToString(),
                            $"Transferring call to {ConciergeStateManager.ResidentData[index]._room.PlotNumber.ToString()}",
                            $"Transferring call to {name} in room {ConciergeStateManager.ResidentData[index]._network.SipExtention.ToString()}");

                        // Blind transfer: the call is handed straight to extension@room IP.
                        softPhone?.BlindTransfer($"{ConciergeStateManager.ResidentData[index]._network.SipExtention.ToString()}@{ConciergeStateManager.ResidentData[index]._network.IpAddress}");
                        for (var i = 0; i < ConciergeStateManager.DirectoryViewList.Count; i++)
                            ConciergeStateManager.DirectoryViewList[i].DisableQuickButtons();
                        // Setting IsChecked in code does not raise the toggle's Click, so the
                        // quick buttons are disabled and the mode reset here directly instead of
                        // through btnTransferCall_Click.
                        btnTransferCall.IsChecked = false;
                        callFunction = CallFunction.Call;
                        break;
                }
            }
        }

        /// <summary>
        /// Tick event that checks the timer for when the call had been placed
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void TimerCallPlaced_Tick(object sender, EventArgs e)
        {
            // A null sender is ignored; any other sender is expected to be the DispatcherTimer
            // whose Tag holds an int.
            if (sender == null)
            {
                return;
            }

            var timer = (DispatcherTimer)sender;
            var seconds = (int)timer.Tag;

            // Tick 1 reads 0 and tick 2 reads 1, so neither acts; tick 3 reads 2 and takes this
            // branch, about three seconds after the call was placed. The quick buttons come back,
            // the display is cleared and the timer stops before the error box is shown.
            if (seconds > 1) //if timer is still running on the third tick reset back to standard controls and display message
            {
                for (var i = 0; i < ConciergeStateManager.DirectoryViewList.Count; i++)
                    ConciergeStateManager.DirectoryViewList[i].EnableQuickButtons();

                lblCallDisplay.Content = string.Empty;

                timer.Stop();
                new SoltedexMessageBoxV2("Dial Error", "An error occurred when trying to place call.", MessageBoxOption.Ok, 0.8).ShowDialog();
            }

            // The unboxed count is a local copy, so it has to be written back into Tag to carry
            // over to the next tick.
            seconds++;
            timer.Tag = seconds;
        }

        /// <summary>
        /// Confirm DND event. User requested to call the resident whilst in DND, in order to send the DND override the monitor has to
        /// confirm that it is ok to override DND.
        /// </summary>
        /// <param name="index"></param>
        /// <returns>Dictionary<string, string> which contains the response from the monitor</returns>
        private async Task<Dictionary<string, string>> ConfirmDnd(int index)
        {
            // The request carries this machine's local IP address and, once logged, the ID of the
            // event log entry.
            Dictionary<string, string> values = new()
            {
                { "LocalIpAddress", Helpers.GetLocalIPAddress().ToString() }
            };

            // Logged before sending, so its EventID can be passed to the monitor as LogId.
            var log = await EventLogManager.InsertEventLog(EventType.System, TransmissionDirection.Outbound, SeverityLevel.Information, "Concierge", ConciergeStateManager.ResidentData[index]._room.PlotNumber.ToString(), "Concierge has requested to override DND to call resident whilst in DND", "Concierge has requested and confirmed to override DND to place a call to the resident whilst in DND");
            values.Add("LogId", log.EventID.ToString());

            RoomControl rc = new RoomControl();
            string[] ipA = ConciergeStateManager.ResidentData[index]._network.IpAddress.Split(new char[] { '.' });
            List<byte> ipB = new();

            for (int i = 0; i < ipA.Length; i++)
                ipB.Add(Convert.ToByte(ipA[i]));

            // Awaited here, so DirectoryButtonCall_Click gets the monitor's reply dictionary to
            // check.
            return await rc.SendRoomCommand(new IPEndPoint(new IPAddress(ipB.ToArray()), RoomControl.MonitorPort), RoomControl.ControlType.DndOverride, values);
        }

        private void btnEndCall_Click(object sender, RoutedEventArgs e)
        {
            // Set before the call is ended; DirectoryButtonCall_Click clears it again when the
            // next call is placed.
            _userTriggeredCallEnd = true;
            softPhone.EndCall();
        }

        private void btnAnswerCall_Click(object sender, RoutedEventArgs e)
        {
            softPhone.AnswerCall(CallType.Video);
        }

        private void btnHoldCall_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable: only true puts the call on hold, and both false and null
            // retrieve it.
            if (btnHoldCall.IsChecked == true)
                softPhone.HoldCall();
            else
                softPhone.RetrieveCall();
        }

        private void btnTransferCall_Click(object sender, RoutedEventArgs e)
        {
            // Checking the toggle makes the directory call buttons pick a transfer target on their
            // next press; unchecking disables them and returns to normal calling.
            if (btnTransferCall.IsChecked == true)
            {
                for (var i = 0; i < ConciergeStateManager.DirectoryViewList.Count; i++)
                    ConciergeStateManager.DirectoryViewList[i].EnableCallQuickButtons();

                callFunction = CallFunction.TransferCall;
            }
            else
            {
                for (var i = 0; i < ConciergeStateManager.DirectoryViewList.Count; i++)
                    ConciergeStateManager.DirectoryViewList[i].DisableQuickButtons();

                callFunction = CallFunction.Call;
            }
        }

        /// <summary>
        /// Becomes true only after a forward target has been entered and confirmed; every cancel or
        /// untoggle path sets it back to false.
        /// </summary>
        public bool ForwardCall { get; set; }

        /// <summary>
        /// Holds the extension or extension@IP typed in the forward dialog; it keeps its last value
        /// when forwarding is switched off, so ForwardCall is what marks forwarding on or off.
        /// </summary>
        public string ForwardTo { get; set; }

        private void btnForwardCall_Click(object sender, RoutedEventArgs e)
        {
            //We have toggled the forward button
            if (btnForwardCall.IsChecked!.Value)
            {
                // The text box returns entries keyed by the field names given here, so Extension
                // is the key read back below.
                SoltedexTextEntryBoxV2 forwardTargetBox = new("SIP Call Forwarding", "Please type the extension or IP address where you would like the call to be forwarded.\r\nExample: 1234 or 1234@192.168.0.100", true, new string[] { "Extension" });
                forwardTargetBox.ShowDialog();

                // DialogResult is null when the box was closed without a choice; both that and
                // false undo the toggle.
                if (forwardTargetBox.DialogResult.HasValue)
                {
                    if (forwardTargetBox.DialogResult.Value)
                    {
                        // Forward mode leaves only the message quick buttons usable on each
                        // directory entry.
                        ForwardCall = true;
                        ForwardTo = forwardTargetBox.ReturnedTextEntryValues["Extension"];

                        if (ForwardCall)
                        {
                            callFunction = CallFunction.Forward;
                            for (var i = 0; i < ConciergeStateManager.DirectoryViewList.Count; i++)
                            {
                                ConciergeStateManager.DirectoryViewList[i].DisableQuickButtons();
                                ConciergeStateManager.DirectoryViewList[i].EnableMessageQuickButtons();
                            }
                        }
                        else
                        {
                            callFunction = CallFunction.Call;
                            for (var i = 0; i < ConciergeStateManager.DirectoryViewList.Count; i++)
                                ConciergeStateManager.DirectoryViewList[i].EnableQuickButtons();
                        }
                    }
                    else
                    {
                        callFunction = CallFunction.Call;
                        ForwardCall = false;
                        btnForwardCall.IsChecked = false;
                    } 
                }
                else
                {
                    callFunction = CallFunction.Call;
                    ForwardCall = false;
                    btnForwardCall.IsChecked = false;
                }
            }
            else
            {
                // Unchecking the toggle ends forward mode and sets the toggle back to unchecked.
                callFunction = CallFunction.Call;
                ForwardCall = false;
                btnForwardCall.IsChecked = false;
            }
        }



        private void btnMuteMic_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Mute is applied only to an initialized microphone; with none attached the click
                // changes nothing. A null IsChecked makes Value throw, which the catch below logs.
                if (softPhone.Media.Microphone != null)
                    if (softPhone.Media.Microphone.Initialized)
                        softPhone.Media.Microphone.Muted = btnMuteMic.IsChecked.Value;
            }
            catch (Exception ex)
            {
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
            }
        }

        private void btnOpenDtmfDoor_PreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // The hash-mark DTMF tone sounds for as long as the button is held: it starts on mouse
            // down and stops on mouse up. Preview events are used because a WPF Button handles the
            // plain mouse events itself.
            softPhone.StartDtmfSignal(Ozeki.VoIP.DtmfNamedEvents.DtmfHashMark);
        }

        private void btnOpenDtmfDoor_PreviewMouseUp(object sender, MouseButtonEventArgs e)
        {
            softPhone.StopDtmfSignal(Ozeki.VoIP.DtmfNamedEvents.DtmfHashMark);
        }

        private async void btnOpenDtmfDoor_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Click comes after the tone has been sent, so this handler only records the door
                // opening. The room field is the other party's user name from the ICall in the
                // Tag, or 0 when the Tag is not an ICall. Any exception from the casts or the
                // logging is swallowed, so a failed log does not affect the door press.
                await EventLogManager.InsertEventLog(EventType.Door, TransmissionDirection.Outbound, SeverityLevel.Information,
                    "Concierge", ((Button)sender).Tag as ICall == null ? "0" : ((ICall)((Button)sender).Tag).OtherParty.UserName,
                    $"Door Panel {((ICall)((Button)sender).Tag).OtherParty.UserName} has been opened.",
                    $"Door Panel {((ICall)((Button)sender).Tag).OtherParty.UserName} has been opened.");
            }
            catch (Exception) { }
        }

        #endregion

        #region Room Control

        /// <summary>
        /// Builds the room control list from ResidentData, fetching it from DirectoryManager only
        /// when none is loaded or forceUpdate is true.
        /// </summary>
        public async Task LoadDirectoryForRoomControl(bool forceUpdate)
        {
            if (ConciergeStateManager.ResidentData == null || ConciergeStateManager.ResidentData.Count == 0 || forceUpdate)
                ConciergeStateManager.ResidentData = await DirectoryManager.ListResidentData();

            ConciergeStateManager.RoomControlViewList = new();
            if (ConciergeStateManager.ResidentData != null)
            {
                //Remove all exisiting view
                lbRoomControl.Items.Clear();
                ConciergeStateManager.RoomControlViewList.Clear();

                // DirectoryDisplay is taken as a 16-bit value and read bit by bit: bit 3 adds the
                // site, bit 2 the building, bit 1 the floor and bit 0 the room to the apartment
                // number, in that order.
                var dispSettings = new BitArray(BitConverter.GetBytes((short)AppSettings.Config.Layout.DirectoryDisplay).ToArray());

                for (var i = 0; i < ConciergeStateManager.ResidentData.Count; i++)
                {
                    var roomDigits = new StringBuilder();
                    // For example DirectoryDisplay 11 (binary 1011) with site 1, floor 2 and room
                    // 5 gives "1" + "02" + "05" = "10205"; the building is left out because bit 2
                    // is clear.
                    if (dispSettings.Get(3))
                        roomDigits.Append(ConciergeStateManager.ResidentData[i]._room.SiteNumber.ToString("0"));
                    if (dispSettings.Get(2))
                        roomDigits.Append(ConciergeStateManager.ResidentData[i]._room.BuildingNumber.ToString("00"));
                    if (dispSettings.Get(1))
                        roomDigits.Append(ConciergeStateManager.ResidentData[i]._room.FloorNumber.ToString("00"));
                    if (dispSettings.Get(0))
                        roomDigits.Append(ConciergeStateManager.ResidentData[i]._room.RoomNumber.ToString("00"));

                    var apartmentNumber = "";
                    // Only entries in the Residents group get a room control view; other groups
                    // are skipped.
                    if (ConciergeStateManager.ResidentData[i]._group.Groups == "Residents")
                    {
                        // Converting through Int64 drops leading zeros, so "00205" shows as 205.
                        // If no display bit is set the string is empty and Convert.ToInt64 throws
                        // FormatException, so at least one of the four bits must be set.
                        apartmentNumber = Convert.ToInt64(roomDigits.ToString()).ToString();
                        string[] param = { apartmentNumber, ConciergeStateManager.ResidentData[i]._resident.Firstname, ConciergeStateManager.ResidentData[i]._resident.Surname };
                        // storedData keeps the ResidentData on the view, and
                        // RoomControl_ButtonSet_Click matches DirectoryViewList entries by the
                        // RoomID in their storedData.
                        DirectoryResidentView dView = new(param[0], param[1], param[2], ConciergeStateManager.ResidentData[i])
                        {
                            storedData = ConciergeStateManager.ResidentData[i]
                        };
                        // Each view's Set button sends the currently chosen room control command
                        // to that resident's monitor.
                        dView.ButtonSet.Click += RoomControl_ButtonSet_Click;
                        ConciergeStateManager.RoomControlViewList.Add(dView);
                        var index = ConciergeStateManager.RoomControlViewList.Count - 1;

                        //Hide every button other than the 'Set' button
                        ConciergeStateManager.RoomControlViewList[index].HideElevatorButton();
                        ConciergeStateManager.RoomControlViewList[index].HideOpenDoorButton();
                        ConciergeStateManager.RoomControlViewList[index].HideCallButton();
                        ConciergeStateManager.RoomControlViewList[index].HideMessageButton();
                        ConciergeStateManager.RoomControlViewList[index].HideCheckbox();
                        ConciergeStateManager.RoomControlViewList[index].ShowSingleSelection();
                        // The Set button starts disabled.
                        ConciergeStateManager.RoomControlViewList[index].ButtonSet.IsEnabled = false;

                        // Every resident view is kept in RoomControlViewList, but only master
                        // rooms are added to the list box.
                        if (ConciergeStateManager.ResidentData[i]._room.IsMaster)
                        {
                            //Add to UI
                            lbRoomControl.Items.Add(ConciergeStateManager.RoomControlViewList[index]);
                        }
                    }
                }
            }
        }

        private async void RoomControl_ButtonSet_Click(object sender, RoutedEventArgs e)
        {
            // Nothing is sent unless the user confirms with Yes.
            bool? dialog = new SoltedexMessageBoxV2("Room Control", "Are you sure you want to send this command?", MessageBoxOption.YesNo, 0.8).ShowDialog();

            if (dialog == true)
            {
                RoomControl rc = new RoomControl();
                // The monitor's reply comes back through RoomResponse, since the sends below are
                // not awaited.
                rc.RoomResponse += RoomControl_RoomResponse;
                // The Set button's Tag carries the ResidentData of its room.
                ResidentData resident = ((Button)sender).Tag as ResidentData;

                string[] ipA = resident._network.IpAddress.Split(new char[] { '.' });
                List<byte> ipB = new();

                // The directory view with the same RoomID supplies the PlotNumber used as the room
                // ID in the logs and in the heartbeat list.
                DirectoryResidentView residentView = ConciergeStateManager.DirectoryViewList.FirstOrDefault(x => (x.storedData as ResidentData)!._room.RoomID == resident._room.RoomID)!;

                var id = (residentView.storedData as ResidentData)!._room.PlotNumber;
                // The heartbeat entry whose Address equals the plot number is taken out while the
                // command runs; for example plot 10205 removes the entry with Address "10205". It
                // is put back in the temperature cancel path.
                Dictionary<string, string>? remove = monitorHeartbeat.FirstOrDefault(x => Convert.ToInt64(x["Address"]) == id);
                monitorHeartbeat.Remove(remove);

                for (int i = 0; i < ipA.Length; i++)
                    ipB.Add(Convert.ToByte(ipA[i]));

                //Values send to monitor
                Dictionary<string, string> values = new()
                {
                    { "Name", resident._resident.Firstname + " " + resident._resident.Surname },//get name of resident
                    { "TemperatureValue", "20" }//temperature set to 20 
                };

                // All four command toggles are cleared and disabled while the command is sent; in
                // this method they are enabled again only on the TempAdjust error and cancel
                // paths.
                btnRebootMonitor.IsChecked = btnResetMonitor.IsChecked = btnAdjTemp.IsChecked = btnSendGreeting.IsChecked = false;
                btnRebootMonitor.IsEnabled = btnResetMonitor.IsEnabled = btnAdjTemp.IsEnabled = btnSendGreeting.IsEnabled = false;

                // Each case first logs a Control event naming the plot and IP address, then sends
                // its EventID to the monitor as LogId.
                switch (roomControlType)
                {
                    case RoomControl.ControlType.SendMonitorGreeting:
                        {
                            var log = await EventLogManager.InsertEventLog(EventType.Control, TransmissionDirection.Outbound, SeverityLevel.Information, "Concierge", id.ToString(), $"Monitor Greeting command sent to room {id}", $"{resident._network.IpAddress}");
                            values.Add("LogId", log.EventID.ToString());
                            // SendRoomCommand is not awaited, so execution moves on to marking the
                            // room Offline without waiting for the monitor's reply.
                            rc.SendRoomCommand(new IPEndPoint(new IPAddress(ipB.ToArray()), RoomControl.MonitorPort), roomControlType, values);
                            break;
                        }
                    case RoomControl.ControlType.MonitorRestart:
                        {
                            var log = await EventLogManager.InsertEventLog(EventType.Control, TransmissionDirection.Outbound, SeverityLevel.Information, "Concierge", id.ToString(), $"Monitor Reboot command sent to room {id}", $"{resident._network.IpAddress}");
                            values.Add("LogId", log.EventID.ToString());
                            rc.SendRoomCommand(new IPEndPoint(new IPAddress(ipB.ToArray()), RoomControl.MonitorPort), roomControlType, values);
                            break;
                        }
                    case RoomControl.ControlType.MonitorReset:
                        {
                            var log = await EventLogManager.InsertEventLog(EventType.Control, TransmissionDirection.Outbound, SeverityLevel.Information, "Concierge", id.ToString(), $"Monitor Reset command sent to room {id}", $"{resident._network.IpAddress}");
                            values.Add("LogId", log.EventID.ToString());
                            rc.SendRoomCommand(new IPEndPoint(new IPAddress(ipB.ToArray()), RoomControl.MonitorPort), roomControlType, values);
                            break;
                        }
                    case RoomControl.ControlType.TempReset:
                        {
                            var log = await EventLogManager.InsertEventLog(EventType.Control, TransmissionDirection.Outbound, SeverityLevel.Information, "Concierge", id.ToString(), $"Temperature Reset command sent to room {id}", $"{resident._network.IpAddress}");
                            values.Add("LogId", log.EventID.ToString());
                            rc.SendRoomCommand(new IPEndPoint(new IPAddress(ipB.ToArray()), RoomControl.MonitorPort), roomControlType, values);
                            break;
                        }
                    case RoomControl.ControlType.TempAdjust:
                        {
                            // The entry must parse as a whole number from 10 to 35 inclusive; for
                            // example 22 is sent as TemperatureValue 22, while 36 or 21.5 brings
                            // up the error box.
                            var temperatureEntry = new SoltedexTextEntryBoxV2("Change Room Temperature", "Choose a temperature value between 10°C / 35°C", true, new string[] { "Temperature" });
                            temperatureEntry.ShowDialog();

                            if (temperatureEntry.DialogResult.HasValue)
                            {
                                if (temperatureEntry.DialogResult.Value)
                                {
                                    if (int.TryParse(temperatureEntry.ReturnedTextEntryValues["Temperature"], out var temp) && temp >= 10 && temp <= 35)
                                    {
                                        values["TemperatureValue"] = temp.ToString();
                                    }
                                    else
                                    {
                                        new SoltedexMessageBoxV2("Temperature Value Error", "The value entered does not conform to a numeric value or is outside to set parameters.", MessageBoxOption.Ok, 0.8).ShowDialog();

                                        // The command toggles come back for another try, and no
                                        // command is sent.
                                        btnRebootMonitor.IsEnabled = btnResetMonitor.IsEnabled = btnAdjTemp.IsEnabled = btnSendGreeting.IsEnabled = true;
                                        return;
                                    }

                                    var log = await EventLogManager.InsertEventLog(EventType.Control, TransmissionDirection.Outbound, SeverityLevel.Information, "Concierge", id.ToString(), $"Temperature Change command sent to room {id}", $"{resident._network.IpAddress}");
                                    values.Add("LogId", log.EventID.ToString());
                                    rc.SendRoomCommand(new IPEndPoint(new IPAddress(ipB.ToArray()), RoomControl.MonitorPort), roomControlType, values);
                                    break;
                                }
                            }

                            // This point is reached when the temperature dialog is cancelled or
                            // closed. No command was sent: the buttons are enabled again, the
                            // heartbeat entry is put back and the monitor keeps its status.
                            btnRebootMonitor.IsEnabled = btnResetMonitor.IsEnabled = btnAdjTemp.IsEnabled = btnSendGreeting.IsEnabled = true;
                            if (remove != null)
                            {
                                monitorHeartbeat.Add(remove);
                            }
                            return;
                        }
                }
                // Once a command has been sent, the room is marked Offline.
                SetMonitorStatus(resident._room.RoomID, MonitorStatusType.Offline);
            }
        }

        #endregion
    }
}

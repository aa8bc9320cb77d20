/*
 * Updates the concierge window's call panel in response to softphone events and one directory
 * button. The incoming, rejected, transfer and call-state handlers each run their UI work through
 * the window's Dispatcher. The call-state handler sets buttons, labels, video viewers, the audio
 * output device and the directory quick buttons for each state. These handlers share the
 * phoneCall, timeInCallWindow and timeInCallWindowTimer fields with the timer and media handlers,
 * which drive the elapsed-time label. Incoming calls are forwarded, shown with a caller name, or
 * rejected and logged under do-not-disturb. The message button opens the messaging tab with the
 * resident's room selected.
 */
namespace ConciergeApplication
{
    using ConciergeDatabase.v2.Directory;
    using ConciergeDatabase.v2.Events;
    using DnakeSipListener;
    using Ozeki.Media;
    using Ozeki.VoIP;
    using ObviFen;
    using static ObviFen.DnakeHeartbeat;
    using NorviVia;
    using VelraVia;
    using System;
    using System.Linq;
    using System.Reflection;
    using System.Windows;
    using System.Windows.Controls;
    using System.Timers;

    public partial class ConciergeUI : Window
	{
		#region Events

		// Phone Call Events
		#region CallTransferStateChanged

		private void SoftPhone_CallTransferStateChanged(object sender, TransferStateChangedEventArgs e)
		{
			// Only the Progress state changes the label; every other transfer state leaves the
			// status text as it was.
			this.Dispatcher.Invoke(async () =>
			{
				switch (e.TransferState)
				{
					case TransferState.Progress:
						{
							lblCallStatus.Content = "Transferring Call To: ";
							break;
						}
				}
			});
		}
		#endregion

		#region PhoneLineState
		private void SoftPhone_PhoneLineStateChanged(object sender, GEventArgs<IPhoneLine> e)
		{
			// Keeps the latest line reported by the softphone without touching the UI, so no
			// dispatcher call is needed here.
			this.phoneLine = e.Item;
		}
		#endregion

		#region PhoneCallStateChanged


		private void SoftPhone_PhoneCallStateChanged(object sender, GEventArgs<IPhoneCall> e)
        {
            // A null call is ignored before any shared field is overwritten, so phoneCall keeps
            // the last non-null call.
            if (e.Item is null)
                return;

            this.phoneCall = e.Item;
			// The buffered remote video bytes are cleared on every state change, as
			// Media_MediaDescriptionChanged also does, so no frame data carries over between
			// states.
			this.tempRemoteVideoData = new byte[] { };
			this.Dispatcher.Invoke(() =>
			{
				if (e.Item.CallState == CallState.Ringing)
				{
					lblCallTimer.Content = "0:00";
					lblCallStatus.Content = "Trying to Place Call: ";
					wpCall.Visibility = Visibility.Visible;
					remoteVideoViewer.Visibility = Visibility.Hidden;
					localVideoViewer.Visibility = Visibility.Hidden;
					// While ringing, End is the only call control left enabled, and the directory
					// quick buttons are disabled below so no second call can start.
					btnAnswerCall.IsEnabled = btnHoldCall.IsEnabled = btnTransferCall.IsEnabled = btnMuteMic.IsEnabled = btnOpenDtmfDoor.IsEnabled = false;
					btnEndCall.IsEnabled = true;

					for (int i = 0; i < ConciergeStateManager.DirectoryViewList.Count; i++)
                    {
						ConciergeStateManager.DirectoryViewList[i].DisableQuickButtons();
                    }
				}
				else if (e.Item.CallState == CallState.Answered || e.Item.CallState == CallState.BLindTransfer || e.Item.CallState == CallState.AttendedTransfer)
				{
					// Answered and both transfer states close the panel the same way Completed
					// does, but they leave the speaker and microphone as they are.
					timeInCallWindowTimer.Stop();
					// Quick buttons stay disabled under do-not-disturb, so directory calls cannot
					// be started from them in that mode.
					if (!this.softPhone.IsDoNotDisturb)
                    {
						for (int i = 0; i < ConciergeStateManager.DirectoryViewList.Count; i++)
						{
							ConciergeStateManager.DirectoryViewList[i].EnableQuickButtons();
						}
					}

					remoteVideoViewer.Visibility = Visibility.Hidden;
					wpCall.Visibility = Visibility.Collapsed;
					// The lookup expects exactly one tab whose header text is Settings;
					// SingleOrDefault throws if there are two.
					this.tcMenu.Items.OfType<TabItem>().SingleOrDefault(n => n.Header.ToString() == "Settings").IsEnabled = true; //SIP Settings
					lblCallDisplay.Content = lblCallStatus.Content = String.Empty;
					btnOpenDtmfDoor.Tag = null;
					delayedVideoFramesCount = 0;
				}
				else if (e.Item.CallState == CallState.InCall)
				{
					// Only incoming calls show both viewers at this state, and the remote viewer
					// starts only when the call carries video.
					if (e.Item.IsIncoming)
					{
						remoteVideoViewer.Visibility = Visibility.Visible;
						localVideoViewer.Visibility = Visibility.Visible;
						if (e.Item.CallType == Ozeki.VoIP.CallType.AudioVideoCall)
							this.remoteVideoViewer.Start();
					}
				}
				else if (e.Item.CallState == CallState.StreamsRunning)
				{
					// Resets the counter that TimeInCallWindow_Elapsed increments, so the timer
					// shown after Connected counts from zero.
					timeInCallWindow = 0;
					lblCallTimer.Content = "0:00";
					localVideoViewer.Visibility = Visibility.Hidden;
					this.tcMenu.Items.OfType<TabItem>().SingleOrDefault(n => n.Header.ToString() == "Settings").IsEnabled = false; //SIP Settings

					for (int i = 0; i < ConciergeStateManager.DirectoryViewList.Count; i++)
					{
						ConciergeStateManager.DirectoryViewList[i].DisableQuickButtons();
					}

					wpCall.Visibility = Visibility.Visible;
					btnMuteMic.IsEnabled = true;

					// For an incoming call, End stays disabled and Answer is enabled, so the
					// concierge can only answer from this state.
					if (e.Item.IsIncoming)
					{
						btnEndCall.IsEnabled = false;
						lblCallStatus.Content = "Incoming Call From: ";
						btnAnswerCall.IsEnabled = true;
						btnHoldCall.IsEnabled = btnTransferCall.IsEnabled = false;
						// Rings on the configured ringer device; if no speaker has that DeviceID,
						// the system default is used, and if that is also null the current speaker
						// is kept.
						AudioDeviceInfo speaker = softPhone.Media.Speakers.Find(x => x.DeviceID == Settings.AppSettings.Config.Audio.DefaultRinger);
						if (speaker != null)
						{
							softPhone.Media.ChangeSpeaker(speaker);
						}
						else
						{
							var defaultSpeaker = Ozeki.Media.Speaker.GetDefaultDevice();
							if (defaultSpeaker != null)
                            {
								softPhone.Media.ChangeSpeaker(defaultSpeaker.DeviceInfo);
							}
						}
					}
					else // If outgoing call
					{
						// An outgoing call that reaches StreamsRunning stops timerCallPlaced; the
						// null check allows this to run before that timer exists.
						this.timerCallPlaced?.Stop();
						lblCallStatus.Content = "Dialling: ";
						btnAnswerCall.IsEnabled = btnHoldCall.IsEnabled = btnTransferCall.IsEnabled = false;

						// Outgoing calls use the configured speaker device rather than the ringer,
						// with the same default-device fallback.
						AudioDeviceInfo speaker = softPhone.Media.Speakers.Find(x => x.DeviceID == Settings.AppSettings.Config.Audio.DefaultSpeaker);
						if (speaker != null)
						{
							softPhone.Media.ChangeSpeaker(speaker);
						}
						else
                        {
							var defaultSpeaker = Ozeki.Media.Speaker.GetDefaultDevice();
							if (defaultSpeaker != null)
							{
								softPhone.Media.ChangeSpeaker(defaultSpeaker.DeviceInfo);
							}
						}
					}
				}
				else if (e.Item.CallState == CallState.LocalHeld || e.Item.CallState == CallState.Connected) // Call has been answered
				{
					// Only Connected starts the elapsed-time timer; LocalHeld shares this branch
					// but leaves the timer as it is.
					if (e.Item.CallState == CallState.Connected)
						timeInCallWindowTimer.Start();

					localVideoViewer.Visibility = Visibility.Visible;
					// Matches the caller's SIP user name against each resident's plot number as
					// text, so user name "104" selects the resident whose PlotNumber is 104; a
					// null or empty name is compared as the empty string.
					var _quickButtonInfo = ConciergeStateManager.DirectoryViewList.FirstOrDefault(x => (x.storedData is ResidentData rd) ? rd._room.PlotNumber.ToString() == (String.IsNullOrEmpty(e.Item.OtherParty.UserName) ? String.Empty : e.Item.OtherParty.UserName) : false);
					if (_quickButtonInfo != null)
					{
						this.lbDirectory.ScrollIntoView(_quickButtonInfo);
					}

					// A user name that parses as a whole number is taken as a network ID, and the
					// Device built from it reports its type; only a CallMaster caller has the call
					// stored in the door button's Tag, which enables that button below.
					if (Int64.TryParse((String.IsNullOrEmpty(e.Item.OtherParty.UserName) ? String.Empty : e.Item.OtherParty.UserName), out long networkID))
					{
						var device = new Device { ID = networkID };
						if (device.Type == ObviFen.DnakeHeartbeat.DeviceType.CallMaster)
                        {
							btnOpenDtmfDoor.Tag = e.Item;
						}
					}

					btnEndCall.IsEnabled = true;

					// These handlers reset the elapsed counter and clear the video buffer while
					// media flows on this call.
					e.Item.Media.MediaDescriptionChanged += Media_MediaDescriptionChanged;
					e.Item.Media.MediaDataReceived += Media_MediaDataReceived;

					btnAnswerCall.IsEnabled = false;
					btnHoldCall.IsEnabled = true;
					// Transfer is offered only when direct calling is off in the SIP settings.
					btnTransferCall.IsEnabled = !Settings.AppSettings.Config.SipPhoneSettings.IsDirectCalling;
					if (btnOpenDtmfDoor.Tag != null)
					{
						btnOpenDtmfDoor.IsEnabled = true;
					}

					lblCallStatus.Content = "In-Call: ";

					AudioDeviceInfo speaker = softPhone.Media.Speakers.Find(x => x.DeviceID == Settings.AppSettings.Config.Audio.DefaultSpeaker);
					if (speaker != null)
					{
						softPhone.Media.ChangeSpeaker(speaker);
					}
					else
					{
						var defaultSpeaker = Ozeki.Media.Speaker.GetDefaultDevice();
						if (defaultSpeaker != null)
						{
							softPhone.Media.ChangeSpeaker(defaultSpeaker.DeviceInfo);
						}
					}

					if (e.Item.CallType == Ozeki.VoIP.CallType.AudioVideoCall)
					{
						remoteVideoViewer.Start();
						localVideoViewer.Start();
					}
				}
				else if (e.Item.CallState == CallState.RemoteHeld)
				{
					// When the far end holds, the remote video is hidden and the timer pauses,
					// while Hold stays enabled so the local side can still toggle it.
					remoteVideoViewer.Visibility = Visibility.Hidden;
					localVideoViewer.Visibility = Visibility.Visible;
					btnAnswerCall.IsEnabled = btnTransferCall.IsEnabled = false;
					btnHoldCall.IsEnabled = true;

					lblCallStatus.Content = "Placed On Hold: ";
					timeInCallWindowTimer.Stop();
				}
				else if (e.Item.CallState == CallState.BothHold)
				{
					remoteVideoViewer.Visibility = Visibility.Hidden;
					localVideoViewer.Visibility = Visibility.Hidden;
					btnAnswerCall.IsEnabled = btnTransferCall.IsEnabled = false;
					btnHoldCall.IsEnabled = true;
					lblCallStatus.Content = "On Hold: ";
					timeInCallWindowTimer.Stop();
				}
				else if (e.Item.CallState == CallState.Completed)
				{
					timeInCallWindowTimer.Stop();

					this.tcMenu.Items.OfType<TabItem>().SingleOrDefault(n => n.Header.ToString() == "Settings").IsEnabled = true; //SIP Settings
					remoteVideoViewer.Visibility = Visibility.Hidden;
					wpCall.Visibility = Visibility.Collapsed;

					for (int i = 0; i < ConciergeStateManager.DirectoryViewList.Count; i++)
					{
						ConciergeStateManager.DirectoryViewList[i].EnableQuickButtons();
					}

					lblCallDisplay.Content = lblCallStatus.Content = String.Empty;
					btnOpenDtmfDoor.Tag = null;
					delayedVideoFramesCount = 0;
					// After a call ends, output goes back to the ringer device so the next
					// incoming call rings there.
					AudioDeviceInfo speaker = softPhone.Media.Speakers.Find(x => x.DeviceID == Settings.AppSettings.Config.Audio.DefaultRinger);
					if (speaker != null)
					{
						softPhone.Media.ChangeSpeaker(speaker);
					}
					else
                    {
						var defaultSpeaker = Ozeki.Media.Speaker.GetDefaultDevice();
						if (defaultSpeaker != null)
						{
							softPhone.Media.ChangeSpeaker(defaultSpeaker.DeviceInfo);
						}
					}

					// Clears the mute toggle and unmutes an initialized microphone so the next
					// call does not start muted.
					btnMuteMic.IsChecked = false;
					if (softPhone.Media.Microphone != null && softPhone.Media.Microphone.Initialized)
					{
						if (softPhone.Media.Microphone.Muted)
							softPhone.Media.Microphone.Muted = false;
					}

					if (e.Item.CallType == Ozeki.VoIP.CallType.AudioVideoCall)
					{
						remoteVideoViewer.Stop();
						localVideoViewer.Stop();
					}
				}
			});
		}
		#endregion

		/// <summary>
		/// Fires on the timer's own thread, so the label update goes through the Dispatcher.
		/// </summary>
		private void TimeInCallWindow_Elapsed(object sender, ElapsedEventArgs e)
		{
			this.Dispatcher.Invoke(async () =>
			{
				// Counts only while the call panel is visible and Answer is disabled, so an
				// unanswered incoming call does not advance the timer.
				if (this.wpCall.Visibility == Visibility.Visible && this.btnAnswerCall.IsEnabled == false)
				{
					timeInCallWindow += 1;

					// The counter is read as seconds and shown as total minutes and two-digit
					// seconds, so 75 becomes "1:15" and 3600 becomes "60:00" rather than hours.
					var t = TimeSpan.FromSeconds(timeInCallWindow);

					this.lblCallTimer.Content = string.Format("{0}:{1}",
													(int)t.TotalMinutes,
													t.Seconds.ToString("00"));
				}
			});
		}

		#region IncomingCallEvent
		private void SoftPhone_RejectedIncomingCall(object sender, GEventArgs<IPhoneCall> e)
		{
			this.Dispatcher.Invoke(async () =>
			{
				try
				{
					// A rejected call is written as an inbound call log from the caller ID to
					// Concierge, then the same call ID is updated with the inbound type.
					var eventLog = await EventLogManager.InsertCallLog(e.Item.DialInfo.CallerID, "Concierge", ConciergeDatabase.v2.Events.CallType.Inbound);
					await EventLogManager.UpdateInfoOnCall(eventLog.CallID, ConciergeDatabase.v2.Events.CallType.Inbound);
				}
				catch (Exception ex)
				{
					VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
				}
			});
		}

		private void SoftPhone_IncomingCall(object sender, GEventArgs<IPhoneCall> e)
		{
			// Set before the dispatcher call, so the flag is cleared even if the dispatched work
			// fails.
			_userTriggeredCallEnd = false;
			this.Dispatcher.Invoke(async () =>
            {
                try
                {
					phoneCall = e.Item;
					// When forwarding is on, the call is transferred to ForwardTo and nothing is
					// shown or logged.
					if (ForwardCall)
					{ // Forward the call to specified number
						softPhone.TransferCall(ForwardTo);
						return;
					}

                    // Two lookups run: one by plot number against the SIP user name, and one by
                    // the resident's network IP against the caller URI's host; the plot-number
                    // match takes precedence below.
                    var directoryQuickButton = ConciergeStateManager.DirectoryViewList.FirstOrDefault(x => (x.storedData is ResidentData rd) ? rd._room.PlotNumber.ToString() == (String.IsNullOrEmpty(e.Item.OtherParty.UserName) ? String.Empty : e.Item.OtherParty.UserName) : false);
                    var networkQuickButton = ConciergeStateManager.DirectoryViewList.FirstOrDefault(x => (x.storedData is ResidentData rd) ? rd._network.IpAddress == e.Item.DialInfo.SIPCallerID.Host : false);
					if (!this.softPhone.IsDoNotDisturb)
					{
						lblCallStatus.Content = "Incoming Call From:";
						btnOpenDtmfDoor.IsEnabled = false;
						btnOpenDtmfDoor.Tag = null;

						if (directoryQuickButton != null)
						{
							lblCallDisplay.Content = $"{(directoryQuickButton.storedData as ResidentData)._resident.Firstname} {(directoryQuickButton.storedData as ResidentData)._resident.Surname}";
						}
						else if (networkQuickButton != null)
                        {
							// For an IP match, the caller's display text is preferred and the
							// resident's first name and surname are the fallback; the list only
							// scrolls to the resident when the chosen name is not empty.
							var displayName = String.IsNullOrEmpty(e.Item.DialInfo.CallerDisplay) ? $"{(networkQuickButton.storedData as ResidentData)._resident.Firstname} {(networkQuickButton.storedData as ResidentData)._resident.Surname}" : e.Item.DialInfo.CallerDisplay;

							if (!String.IsNullOrEmpty(displayName))
							{
								lblCallDisplay.Content = displayName;
								this.lbDirectory.ScrollIntoView(networkQuickButton);
							}
							else
                            {
								lblCallDisplay.Content = "Unknown Caller";
							}
						}
						else
						{
							lblCallDisplay.Content = String.IsNullOrEmpty(e.Item.DialInfo.CallerDisplay) ? "Unknown Caller" : e.Item.DialInfo.CallerDisplay;
						}

						// Maximizes and activates the window so an incoming call is brought to the
						// front.
						this.WindowState = WindowState.Maximized;
						this.Activate();

						if (e.Item.IsIncoming)
						{
							// For incoming calls, SIP settings are locked and the window switches
							// to the Call Directory tab with the call panel open.
							this.tcMenu.Items.OfType<TabItem>().SingleOrDefault(n => n.Header.ToString() == "Settings").IsEnabled = false; //SIP Settings
							this.tcMenu.SelectedItem = this.tcMenu.Items.OfType<TabItem>().SingleOrDefault(n => n.Header.ToString() == "Directory");
							this.tcDirectory.SelectedItem = this.tcDirectory.Items.OfType<TabItem>().SingleOrDefault(n => n.Header.ToString() == "Call Directory");
							this.wpCall.Visibility = Visibility.Visible;

							for (int i = 0; i < ConciergeStateManager.DirectoryViewList.Count; i++)
							{
								ConciergeStateManager.DirectoryViewList[i].DisableQuickButtons();
							}
						}
					}
					else
					{
						// Under do-not-disturb, the log shows the plot number rather than the
						// resident's name; caller display text wins for an IP match, and "Unknown
						// Caller" is used when nothing else is found.
						string callDisplay = string.Empty;
						if (directoryQuickButton != null)
						{
							callDisplay = (directoryQuickButton.storedData as ResidentData)._room.PlotNumber.ToString();
						}
						else if (networkQuickButton != null)
						{
							callDisplay = String.IsNullOrEmpty(e.Item.DialInfo.CallerDisplay) ? (networkQuickButton.storedData as ResidentData)._room.PlotNumber.ToString() : e.Item.DialInfo.CallerDisplay;
							if (String.IsNullOrEmpty(callDisplay))
							{
								callDisplay = "Unknown Caller";
							}
						}
						else
						{
							callDisplay = String.IsNullOrEmpty(e.Item.DialInfo.CallerDisplay) ? "Unknown Caller" : e.Item.DialInfo.CallerDisplay;
						}

						// The event log and DND_MUTED call log are written before the call is
						// rejected; if any of these awaits throws, the catch block runs and Reject
						// is not reached.
						await EventLogManager.InsertEventLog(
							eventType: EventType.Call,
							transmission: TransmissionDirection.Inbound, 
							level: SeverityLevel.Low,
							from: callDisplay,
                            to: "Concierge",
							logBasic: "Concierge Line is in Away Mode",
							logDetailed: "Concierge Line is in Away Mode/DND call was muted");

						var eventLog = await EventLogManager.InsertCallLog(callDisplay, "Concierge", ConciergeDatabase.v2.Events.CallType.DND_MUTED);
						await EventLogManager.UpdateInfoOnCall(eventLog.CallID, ConciergeDatabase.v2.Events.CallType.DND_MUTED);

						e.Item.Reject("Away");
					}
				}
				catch (Exception ex)
                {
					VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
				}
			});
		}
		#endregion
		#endregion

		#region Video
		private void Media_MediaDataReceived(object sender, MediaData e)
		{
			try
			{
				// Runs on the dispatcher because it reads the timer's Enabled state alongside the
				// UI handlers; any exception from the dispatch is discarded.
				Dispatcher.Invoke(() =>
				{
                    // Media that arrives before the call is answered resets the in-call counter;
                    // once the call timer runs, the counter keeps the seconds since the call began.
                    if (!this.timeInCallWindowTimer.Enabled)
                    {
                        this.timeInCallWindow = 0;
                    }
                });
			}
			catch(Exception)
            {

            }

		}

		private void Media_MediaDescriptionChanged(object sender, MediaDescriptionChangeEventArgs e)
		{
			// A change in the media description clears the buffered remote video bytes, so old
			// frame data is not mixed with the new format.
			tempRemoteVideoData = new byte[] {};
		}
		#endregion

        #region Messaging
        private void DirectoryButtonMessage_Click(object sender, RoutedEventArgs e)
        {
			this.tcMenu.SelectedItem = this.tcMenu.Items.OfType<TabItem>().SingleOrDefault(n => n.Header.ToString() == "Messaging");
			this.tcMessages.SelectedItem = this.tcMessages.Items.OfType<TabItem>().SingleOrDefault(n => n.Header.ToString() == "Message Directory");

			// Finds the directory entry whose resident network IP matches the IP of the
			// ResidentData in the clicked button's Tag; it expects the sender to be a Button with
			// such a Tag and a matching entry to exist.
			var _quickButtonInfo = ConciergeStateManager.DirectoryViewList.FirstOrDefault(x => (x.storedData as ResidentData)?._network.IpAddress == ((sender as Button).Tag as ResidentData)._network.IpAddress);
			var resident = _quickButtonInfo.storedData as ResidentData;
			// Every message entry is deselected first, so only the resident's room is marked
			// selected.
			for (int i = 0; i < ConciergeStateManager.MessageViewList.Count; i++)
			{
				ConciergeStateManager.MessageViewList[i].isSelected = false;
			}

			// The message entry is matched by room ID, not IP, and this lookup is expected to find
			// an entry.
			var quickButtonInfo = ConciergeStateManager.MessageViewList.FirstOrDefault(x => (x.storedData as ResidentData)?._room.RoomID == resident._room.RoomID);
			quickButtonInfo.isSelected = true;
			this.lbMessageDirectory.ScrollIntoView(quickButtonInfo);
		}

		#endregion
	}
}

/*
 * Drives the main concierge window. Init starts the license check, timers, the monitor TCP server,
 * network watching, app communication, SIP, the desk-phone PBX and the Dnake listener, then shows
 * the window. Loading the window wires the alarm and settings handlers and fills the directory,
 * event, call and message lists before maximising it. Database events for residents, event logs,
 * call logs and message logs reload the matching list on the UI thread. On close, the window stops
 * each service and then kills its own process.
 */
using ConciergeApplication.Settings;
using ConciergeDatabase.v2.Events;
using ConciergeDeskPhone;
using ConciergePbx;
using DnakeSipListener;
using ObviFen;
using SoltedexLicense;
using NorviVia;
using VelraVia;
using VelraVia.MessageBox;
using Ozeki.Media;
using Ozeki.Network;
using Ozeki.VoIP;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Reflection;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;

namespace ConciergeApplication
{
    /// <summary>
    /// Interaction logic for ConciergeUI.xaml
    /// </summary>
    /// 
    #region Stored and Predefined Vars
    public partial class ConciergeUI : Window
    {
        CallFunction callFunction; 
        public bool IsNetworkConnected { get; private set; } = false;
        RoomControl.ControlType roomControlType;

        Yealink yealink; 
        ConciergePbx.ConciergePbx conPbx;
        public SoltedexSip softPhone;
        DnakeProtocolListener dnakeProtocol;
        /// <summary>
        /// Created in Init with a 10-second interval, but started only at the end of
        /// PopulateFields, once the lists are filled.
        /// </summary>
        public System.Timers.Timer monitorStatusTimer;

        //For Timing Call Window	
        int timeInCallWindow;	
        /// <summary>
        /// Created in Init as a 1-second timer that raises TimeInCallWindow_Elapsed.
        /// </summary>
        System.Timers.Timer timeInCallWindowTimer;

        //For Licensing
        SoltedexLicenseClass licensing;
        bool enableAdmin = false;

        SoltedexAppCommunication comms;
        internal VelraVia.Debug.ConsoleWindow consoleWindow;

        bool isInitSip;
        IPhoneLine phoneLine;
        IPhoneCall phoneCall;
        byte[] tempRemoteVideoData;
        int incomingVideoFramesCount;
        int delayedVideoFramesCount;
        bool _userTriggeredCallEnd;
        System.Windows.Threading.DispatcherTimer timerCallPlaced;
        string savedMessageContent;

        MonitorResponse monitorResponse = new MonitorResponse();
        List<Dictionary<string, string>> monitorHeartbeat = new List<Dictionary<string, string>>();

        List<QueuedInstantMessage> queuedMessages = new List<QueuedInstantMessage>();
        List<SIPInstantMessageResult> messageResponse = new List<SIPInstantMessageResult>();

        /// <summary>
        /// Assigned to this window at the start of Init and null until then.
        /// </summary>
        static public ConciergeUI Current { get; set; } = null;

        #region Monitor Response and Send Instant Message (and Related Functions)
        List<CallLog> trackedCallLogs = new List<CallLog>();

        /// <summary>
        /// This initial timer is replaced in Init by a 1-second timer wired to TimeOnCall_Elapsed.
        /// </summary>
        System.Timers.Timer timeOnCallTimer = new System.Timers.Timer();
        List<bool> isOnCall = new List<bool>();
        #endregion
        #endregion
        #region UI Component Initialisations
        /// <summary>
        /// Initialises the ConciergeUI component, must be called after Init for Stored and
        /// Predefined Vars to work as intended
        /// </summary>
        public ConciergeUI()	
        {	
            this.InitializeComponent();	
            // The database restore and clear handlers return a Task, which XAML cannot wire.
            this.btnRestoreDatabase.Click += async (sender, e) => await this.BtnRestoreDatabase_Click(sender, e);
            this.btnClearDatabase.Click += async (sender, e) => await this.BtnClearDatabase_Click(sender, e);
            // The window stays minimised and out of the taskbar until PopulateFields has loaded
            // the data, then maximises it and shows it in the taskbar.
            this.ShowInTaskbar = false;	
            this.WindowState = WindowState.Minimized;	
        }

        /// <summary>
        /// Runs the startup in order: license, shared state, event subscriptions, timers, the
        /// monitor TCP server, network watching, app communication, SIP and the desk phone, then
        /// Show, and last the Dnake listener. Show raises Loaded, which runs OnLoad, so the lists
        /// begin loading while the listener starts.
        /// </summary>
        public async Task Init()
        {
            //Initializing License
            licensing = new SoltedexLicenseClass(System.Reflection.Assembly.GetExecutingAssembly(), ConciergeApplication.Properties.Settings.Default.AppID, "ORC-CON1");
            // Set before any handler below can fire, so code reached through those handlers sees
            // this window.
            Current = this;

            // Pre-loads default data to the database if it doesnt exist (Callflow defaults and system settings )
            new ConciergeDatabase.LoadDefaultsOnStartup();
            // Camera feeds are read into shared state once here, before the window is shown.
            ConciergeStateManager.SecurityFeeds = await ConciergeDatabase.v2.Settings.SettingsManager.ListCameraFeeds();

            this.Loaded               += MainWindow_Loaded;
            this.Closing              += ConciergeUI_Closing;
            this.licensing.LicenseStatusChanged  += Licensing_LicenseStatusChanged;
            // CheckLicense runs after the handler is attached so the resulting status change
            // reaches it. The handler waits for the XAML elements if they do not exist yet.
            this.licensing.CheckLicense(null);

            ConciergeDatabase.v2.Directory.DirectoryManager.OnResidentChanged  += DirectoryHandler_OnResidentChanged;

            ConciergeDatabase.v2.Events.EventLogManager.OnMessageEventLog      += EventLogManager_OnMessageEventLog;
            ConciergeDatabase.v2.Events.EventLogManager.OnEventLog             += EventLogManager_OnEventLog;
            ConciergeDatabase.v2.Events.EventLogManager.OnCallEventLog         += EventLogManager_OnCallEventLog;


            this.monitorResponse.MonitorResponseReceived += MonitorResponse_OnMonitorResponse;

            Ozeki.Common.LicenseManager.Instance.SetLicense("OZEKI_LICENSE_NAME", "OZEKI_LICENSE_KEY");

            // Only created here. PopulateFields starts it after the first data load.
            monitorStatusTimer = new System.Timers.Timer {
                Interval = 10000,
            };
            monitorStatusTimer.Elapsed += MonitorStatusTimer_Elapsed;

            this.timeOnCallTimer        = new System.Timers.Timer
            {
                Interval = 1000
            };
            this.timeOnCallTimer.Elapsed += TimeOnCall_Elapsed;

            this.timeInCallWindowTimer  = new System.Timers.Timer
            {
                Interval = 1000
            };
            this.timeInCallWindowTimer.Elapsed += TimeInCallWindow_Elapsed;

            // It listens on TCP port 9841 for monitor responses, which are raised through
            // MonitorResponseReceived.
            monitorResponse.StartTcpServer(ConciergeStateManager.tcpReceiveCommsPort);

            System.Net.NetworkInformation.NetworkChange.NetworkAddressChanged += new System.Net.NetworkInformation.NetworkAddressChangedEventHandler(AddressChangedCallback);
            // The first check is started without starting the other apps. Only a later address
            // change passes runApps as true.
            this.GetNetworkStatus(true);

            await ConciergeDatabase.v2.Events.EventLogManager.InsertEventLog(EventType.Software, TransmissionDirection.DEVICE, SeverityLevel.INFORMATION,
                                                                             "Software", "", "Software has started", "Software has started");

            // Port 19003 and port 19002 are passed in that order to SoltedexAppCommunication. The
            // message "Update Events" reloads the last 24 hours of events.
            comms = new SoltedexAppCommunication(19003, 19002);
            comms.OnReceived += Comms_OnReceived;

            // SIP and the desk phone start before the window is shown. The Dnake listener starts
            // after, so a listener failure only produces the error dialog.
            this.StartSIP();
            this.StartConciergeDeskPhone();
            this.Show();

            try
            {
                // A listener that fails to start is logged and reported in a dialog. Init still
                // completes, and dnakeProtocol keeps the created object for Closing to stop.
                dnakeProtocol = new DnakeProtocolListener();
                dnakeProtocol.DnakePacket_Received += DnakeProtocol_DnakePacket_Received;
                await dnakeProtocol.StartListener();
            }
            catch (Exception ex)
            {
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
                new SoltedexMessageBoxV2("Soltedex Heartbeat Error",
                                       "There was an error initialising the heartbeat stack, if this error persists try and reinstall the application.",
                                       MessageBoxOption.OK, 0.8).ShowDialog();
            }
        }

        #region Licensing Change Status
        async void Licensing_LicenseStatusChanged(object sender, LicenseStatus e)
        {
            // Polls every 500 ms until both named elements exist, so a status raised before the
            // XAML is ready is still applied.
            while(this.activationGrid is null || this.txtActivationContent is null)
                await Task.Delay(500);

            // A valid license hides the activation overlay. Any other status shows it, with the
            // status name as its text.
            if (licensing.LicenseStatus == LicenseStatus.Valid)
                this.activationGrid.Visibility = Visibility.Collapsed;
            else
            {
                this.activationGrid.Visibility = Visibility.Visible;
                this.txtActivationContent.Text = licensing.LicenseStatus.ToString();
            }
        }
        #endregion

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
        }

        /// <summary>
        /// The sender is read as the message string; a sender that is not a string gives null and
        /// is ignored. The reload runs on the UI thread because eventViewer is a WPF control.
        /// </summary>
        private void Comms_OnReceived(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(async () => {
                if((sender as string) == "Update Events")
                {
                    List<EventLog> events = await EventLogManager.Retrieve24HrsEventLogs();
                    eventViewer.LoadList(events);
                }
            });
        }


        /// <summary>
        /// Logs the exit, then releases the license, desk phone, TCP server, Dnake listener, status
        /// timer, softphone, app communication and console window in that order. softPhone and
        /// consoleWindow may be null and are checked first.
        /// </summary>
        async void ConciergeUI_Closing(object sender, CancelEventArgs e)
        {
            await ConciergeDatabase.v2.Events.EventLogManager.InsertEventLog(EventType.Software, TransmissionDirection.DEVICE, SeverityLevel.INFORMATION,
                                                                            "Software", "", "Software has exited", "Software has exited");

            this.licensing.Dispose();

            this.StopConciergeDeskPhone();
            monitorResponse.StopTcpServer();

            if (this.dnakeProtocol != null)
            {
                await this.dnakeProtocol.StopListener();
            }

            monitorStatusTimer.Stop();
            if (softPhone != null)
                softPhone.Dispose();

            comms.StopAppCommunication();

            consoleWindow?.Close();

            // Ends the process outright once cleanup is done, so background timers and listener
            // threads cannot keep it alive.
            System.Diagnostics.Process.GetCurrentProcess().Kill();
        }

        #endregion
        #region Initialisations
        private void MainWindow_Loaded(object sender, RoutedEventArgs e)
        {
            OnLoad();
        }

        async void OnLoad()
        {
            ConciergeDatabase.v2.Directory.DirectoryManager.OnResidentChanged  += DirectoryHandler_OnResidentChanged;
            alarmEventDropDown.ChangedVisibility += AlarmEventDropDown_ChangedVisibility;
            alarmEventDropDown.PendingAlarmEvents += AlarmEventDropDown_PendingAlarmEvents;
            btnAlarmPopOut.Clicked += (sender, e) => alarmEventDropDown.TogglePanel();

            Settings.AppSettings.SettingsSaved += Config_SettingsSaved;
            // The saved settings are shown once at start, as after each save.
            Config_SettingsSaved(this, Settings.AppSettings.Config);

            // Populate Fields
            await this.PopulateFields();
        }

        #region Helper Methods
        /// <summary>
        /// Assigns only when the value differs, so repeated notifications with the same visibility
        /// leave the control untouched.
        /// </summary>
        private void AlarmEventDropDown_ChangedVisibility(object sender, Visibility e)
        {
            if(alarmEventDropDown.Visibility != e)
                alarmEventDropDown.Visibility = e;
        }
        private void AlarmEventDropDown_PendingAlarmEvents(object sender, bool e)
        {
            // The pop-out button shows the alarm state whenever the drop-down reports pending
            // alarm events.
            btnAlarmPopOut.IsAlarm = e;
        }

        /// <summary>
        /// Event triggers when a change has been made in the Settings EventLog.
        /// Used to load any changes that have been made to the Settings Config (Settings.json)
        /// </summary>
        private void Config_SettingsSaved(object sender, AppConfig e)
        {
            // With direct calling on, calls do not go through forwarding, so the forward button is
            // disabled.
            this.btnForwardCall.IsEnabled = !e.SipPhoneSettings.IsDirectCalling;
            this.btnAdjTemp.Visibility = e.Layout.EnableHvacControl ? Visibility.Visible : Visibility.Collapsed;
            // The pop-out button and the alarm drop-down share one visibility, taken from the
            // alarm control setting.
            this.btnAlarmPopOut.Visibility = alarmEventDropDown.Visibility = e.AlarmSettings.EnableAlarmControl ? Visibility.Visible : Visibility.Collapsed;
        }
        #endregion
        /// <summary>
        /// Loads the three directory views, the 100 latest events, the week's call and message
        /// logs, then starts the status timer and reveals the window.
        /// </summary>
        async Task PopulateFields()
        {
            // Load Directory
            await LoadDirectory(false);
            await LoadDirectoryForRoomControl(false);
            await LoadDirectoryForMessaging(false);

            // Loads 100 of the most recent event logs found
            List<EventLog> events = await ConciergeDatabase.v2.Events.EventLogManager.RetrieveRecentEventsLogs(100);
            eventViewer.LoadList(events);

            // Load Call Logs
            if (!this._isLoadingCallLogs)
                await LoadWeekCallLogs();

            // Load MessageLogs
            LoadWeekMessageLogs();

            // The 10-second status timer starts only after the lists are filled.
            this.monitorStatusTimer.Start();

            // The arrival call is sent only when resident data exists. A null or empty list skips
            // it.
            if (ConciergeStateManager.ResidentData?.Count > 0)
                new RoomControl().TheConciergeHasArrived(Helpers.GetLocalIPAddress(), 1u, 1000u);

            // Undoes the minimised, hidden start set in the constructor.
            this.WindowState = WindowState.Maximized;
            this.ShowInTaskbar = true;
        }
        #endregion

        #region Network Status
        private void AddressChangedCallback(object sender, EventArgs e)
        {
            // Every address change runs a fresh check with runApps set, so a restored network also
            // runs Init_SoltedexRunApps.
            GetNetworkStatus(true, true);
        }
        /// <summary>
        /// Returns at once because the Task.Run task is not awaited; block only picks the retry
        /// delay. Each of up to 20 rounds sends a ping with a 500 ms timeout and then waits 500 ms
        /// (block) or 2000 ms. The first success sets IsNetworkConnected, logs the return and
        /// stops. If all rounds fail, it logs a disconnect. For example, with block false and no
        /// reply, it runs about 20 × (0.5 + 2) s = 50 s before logging the disconnect.
        /// </summary>
        private void GetNetworkStatus(bool block = true, bool runApps = false)
        {
            bool hasNetwork = false;
            Task.Run(async () =>
            {
                // Try to Ping google for 10 seconds
                Ping ping = new Ping();
                for (int i = 0; i < 20; i++)
                {
                    try { 
                        // Only IPStatus.Success counts as connected. A timeout or any other status
                        // leaves hasNetwork false.
                        hasNetwork = new List<IPStatus> { IPStatus.Success }.Contains(ping.Send(IPAddress.Parse("8.8.8.8"), 500).Status); // google
                    }
                    catch 
                    {
                        // A ping that throws is treated as no network, so the loop keeps retrying
                        // instead of failing.
                        hasNetwork = false;
                    }

                    // The delay comes before the check, so even a first-round success is reported
                    // 500 ms or 2000 ms after its ping.
                    if (block)
                        await Task.Delay(500);
                    else
                        await Task.Delay(2000); // if non-blocking, liberal time allowance for retry ..

                    if (hasNetwork)
                    {
                        IsNetworkConnected = true;
                        await ConciergeDatabase.v2.Events.EventLogManager.InsertEventLog(EventType.Network, TransmissionDirection.DEVICE, SeverityLevel.INFORMATION,
                                                                        "Network", NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault().Name, "Network", "Network has returned");
                        if (runApps) await Init_SoltedexRunApps();
                        return;
                    }
                }
                // Reached only after all 20 rounds failed.
                IsNetworkConnected = false;
                await ConciergeDatabase.v2.Events.EventLogManager.InsertEventLog(EventType.Network, TransmissionDirection.DEVICE, SeverityLevel.WARNING,
                                                                "Network", NetworkInterface.GetAllNetworkInterfaces().FirstOrDefault().Name, "Network", "Network has disconnected");
            });
        }
        #endregion

        #region Desk Phone
        public void StartConciergeDeskPhone()
        {
            try
            {
                var deskPhone = Settings.AppSettings.Config.DeskPhoneSettings;
                // Nothing starts when the desk-phone settings are missing or disabled, and conPbx
                // and yealink keep their current values.
                if (deskPhone != null && deskPhone.IsEnabled)
                {
                    string localIp = Helpers.GetLocalIPAddress().ToString();

                    // Restarting stops the running PBX first, so one PBX at a time holds the
                    // listening endpoint.
                    if (conPbx != null && conPbx.IsRunning)
                        StopConciergeDeskPhone();

                    conPbx = new ConciergePbx.ConciergePbx();
                    conPbx.CallMade += Pbx_OnCallMade;
                    // The PBX listens on the local address, TCP port 5360, and reports dialled
                    // numbers through CallMade.
                    conPbx.Start(localIp, 5360, Ozeki.Network.TransportType.Tcp);

                    // The Yealink helper is started only for the two Yealink handset types.
                    // Pbx_OnCallMade relies on it for those types.
                    if (deskPhone.HandsetType == DeskPhoneType.YealinkPhone || deskPhone.HandsetType == DeskPhoneType.YealinkVideoPhone)
                    {
                        yealink = new Yealink(localIp, ConciergeStateManager.CONCIERGE_DESKPHONE_PHONEBOOK_PORT);
                        yealink.Start();
                    }
                }
            }
            catch
            {
            }
        }

        public void StopConciergeDeskPhone()
        {
            try
            {
                if (conPbx != null)
                {
                    // The handler is detached before stopping, so a stopping PBX cannot raise
                    // calls into this window.
                    conPbx.CallMade -= Pbx_OnCallMade;
                    if (conPbx.IsRunning)
                        conPbx.Stop();
                    conPbx = null;
                }

                if (yealink != null)
                    yealink.Stop();
                // Both fields are cleared so the next Start builds new instances.
                yealink = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// e is the number dialled on the desk phone. It is matched against each resident's SIP
        /// extension as text.
        /// </summary>
        private void Pbx_OnCallMade(object sender, string e)
        {
            int index = ConciergeStateManager.DirectoryViewList.FindIndex(x =>
                (x.storedData as ConciergeDatabase.v2.Directory.ResidentData)._network.SipExtention.ToString() == e);

            var deskPhone = Settings.AppSettings.Config.DeskPhoneSettings;
            // Only Yealink handsets are handled. A dialled number on other handset types does
            // nothing here.
            if (deskPhone.HandsetType == DeskPhoneType.YealinkPhone || deskPhone.HandsetType == DeskPhoneType.YealinkVideoPhone)
            {
                // The desk phone's own call is ended first, before the resident call is placed
                // from the handset.
                yealink.SendActionUriCommand(Yealink.ActionUri.CallEnd, deskPhone.IpAddress, new NetworkCredential(deskPhone.Username, deskPhone.Password));

                if (index > -1)
                {
                    // index comes from DirectoryViewList but is used in ResidentData.
                    var network = ConciergeStateManager.ResidentData[index]._network;

                    if (deskPhone.HandsetType == DeskPhoneType.YealinkPhone)
                    {
                        yealink.CallViaPhone(deskPhone.IpAddress,
                                             string.Format("{0}@{1}", network.SipExtention, network.IpAddress),
                                             string.Format("{0}@{1}", "1000", deskPhone.IpAddress),
                                             new NetworkCredential(deskPhone.Username, deskPhone.Password));
                        return;
                    }

                    // The video phone is given the resident's IP address directly, not a SIP URI.
                    if (deskPhone.HandsetType == DeskPhoneType.YealinkVideoPhone)
                        yealink.CallViaVideoPhone(deskPhone.IpAddress, network.IpAddress, new NetworkCredential(deskPhone.Username, deskPhone.Password));
                }
            }
        }
        #endregion

        #region Resident Frame (Messaging)

        /// <summary>
        /// Every logged event reloads the last 24 hours on the UI thread.
        /// </summary>
        private void EventLogManager_OnEventLog(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(async () => {
                eventViewer.LoadList(await ConciergeDatabase.v2.Events.EventLogManager.Retrieve24HrsEventLogs());
            });
        }

        #region Call Logs
        /// <summary>
        /// Skips the reload while a load is flagged as running.
        /// </summary>
        private async void EventLogManager_OnCallEventLog(object sender, EventArgs e)
        {
            if(!this._isLoadingCallLogs)
                await LoadWeekCallLogs();
        }

        /// <summary>
        /// Set at the start of a load and cleared when the outer Task.Run finishes.
        /// </summary>
        bool _isLoadingCallLogs = false;
        /// <summary>
        /// Fills the call history with the week's calls, or with the calls of the last given number of days.
        /// </summary>
        public async Task LoadWeekCallLogs(int days = 7)
        {
            if (!this._isLoadingCallLogs)
            {
                // The outer task sets the flag and posts the async work to the UI thread. It
                // finishes without waiting for that async work.
                await Task.Run(() =>
                {
                    this._isLoadingCallLogs = true;

                    this.Dispatcher.Invoke(async () =>
                    {
                        // Seven days uses the week query. Any other value queries from midnight
                        // that many days ago until now. For example, days 3 on a Thursday starts
                        // at Monday 00:00.
                        List<CallLog> callLogs = days == 7 ? await EventLogManager.RetrieveWeekCallLogs()
                                                           : await EventLogManager.RetrieveCallLogs(DateTime.Now.Date.AddDays(-days), DateTime.Now);
                        // The source is cleared before the new list is built, so the control never
                        // shows a mix of old and new rows.
                        this.lbCallHistory.ItemsSource = null;

                        List<CallHistoryView> items = new List<CallHistoryView>();
                        for (int i = 0; i < callLogs.Count; i++)
                        {
                            items.Add(
                                new CallHistoryView(
                                    callLogs[i].CalledOn,
                                    callLogs[i].From,
                                    callLogs[i].To,
                                    (CallHistoryView.CallType)callLogs[i].CallInfo,
                                    callLogs[i].TimeOnCall,
                                    ConciergeStateManager.ResidentLookup
                                )
                            );
                        }
                        this.lbCallHistory.ItemsSource = items;

                        // Scrolls to the first row only when rows exist, since Items[0] on an
                        // empty list would throw.
                        if (this.lbCallHistory.Items.Count > 0)
                            this.lbCallHistory.ScrollIntoView(this.lbCallHistory.Items[0]);
                    });
                });
                this._isLoadingCallLogs = false;
            }
        }
        #endregion

        #region Message Logs
        private void EventLogManager_OnMessageEventLog(object sender, EventArgs e)
        {
            this.LoadWeekMessageLogs();
        }

        bool _isLoadingMessages = false;
        /// <summary>
        /// Merges the logs into lbMessageSentStatus.Items. A known MessageID has its sent, received
        /// and read statuses updated in place. An unknown one is added at the top.
        /// </summary>
        public void LoadWeekMessageLogs()
        {
            if (!this._isLoadingMessages)
            {
                // Set before the UI-thread work is posted and cleared right after the Invoke
                // returns.
                this._isLoadingMessages = true;

                this.Dispatcher.Invoke(async () =>
                {
                    List<MessageLog> messages = await EventLogManager.RetrieveWeekMessageLogs(4);
                    for(int i = 0; i < messages.Count; i++)
                    {
                        try
                        {
                            bool addNewEvent = true;
                            // A message whose NetworkID matches no resident still gets a row, with
                            // "N/A" as its plot.
                            var residentData  = ConciergeStateManager.ResidentData.FirstOrDefault(x => x._network.NetworkID == messages[i].NetworkID);

                            if (this.lbMessageSentStatus.Items != null && this.lbMessageSentStatus.Items.Count > 0)
                            {
                                // Every row with the same ID is updated, and any match stops the
                                // insert.
                                foreach (MessageStatusView item in this.lbMessageSentStatus.Items)
                                {
                                    if (messages[i].MessageID == item.ID)
                                    {
                                        item.UpdateMessageStatusView(
                                            messages[i].SentStatus,
                                            messages[i].ReceivedStatus,
                                            messages[i].ReadStatus);

                                        addNewEvent = false;
                                    }
                                }
                            }

                            if (addNewEvent)
                            {
                                // Inserted at index 0 so the newest rows appear first. The list is
                                // filled through Items, not ItemsSource.
                                this.lbMessageSentStatus.Items.Insert(0, new MessageStatusView(
                                                messages[i].SentOn,
                                                residentData != null ? residentData._room.PlotNumber.ToString() : "N/A",
                                                messages[i].SentStatus,
                                                messages[i].ReceivedStatus,
                                                messages[i].ReadStatus,
                                                messages[i].MessageContent,
                                                messages[i].ReadOn,
                                        ConciergeStateManager.ResidentLookup,
                                        messages[i].MessageID
                                            )
                                        ); ;
                            }
                        }catch(Exception ex)
                        {
                            // The error is logged per message, so one bad log entry does not stop
                            // the others from loading.
                            Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
                        }
                    }
                });

                this._isLoadingMessages = false;
            }
        }
        #endregion
        #region ListBox Filters
        private void tbSearchCallHistory_TextChanged(object sender, TextChangedEventArgs e)
        {
            this.SearchCallLogs();
        }

        private void SearchCallLogs()
        {
            try
            {
                // Sets a new filter on the default view on every text change. The view then
                // re-applies it to all rows.
                var view = CollectionViewSource.GetDefaultView(this.lbCallHistory.Items);
                if (view != null)
                {
                    view.Filter = e =>
                    {
                        var conditions = new List<bool>();
                        var item = e as CallHistoryView;
                        // The text is lower-cased and split on spaces, and empty parts are
                        // dropped. For example, "smith  12" gives the terms "smith" and "12".
                        var match = this.tbSearchCallHistory.Text.ToLower().Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries).ToList();

                        // Empty search text keeps every row.
                        if (string.IsNullOrEmpty(this.tbSearchCallHistory.Text.ToLower())) return true;

                        for (var index = 0; index < match.Count; index++)
                        {
                            conditions.Add(item.CallFrom.ToLower().Contains(match[index]));
                            conditions.Add(item.CallTo.ToLower().Contains(match[index]));
                        }

                        // A row stays if any term occurs in its From or To text. For example, the
                        // term "smith" keeps a call from "John Smith" to any room.
                        if (conditions.Contains(true))
                            return true;

                        return false;
                    };
                }
            }
            catch (Exception e)
            {
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), e);
            }
        }
        #endregion
        #endregion

        #region Search Software Features
        /// <summary>
        /// Whatever package or feature flags the license reports, the result is the license status
        /// read at the end.
        /// </summary>
        SoltedexLicense.LicenseStatus LoadSoftwareFeaturesFromLicense()
        {
            if (this.licensing.LicenseStatus == SoltedexLicense.LicenseStatus.Valid)
            {
                switch (licensing.SoftwarePackage)
                {
                    case "ORC-CON1":
                        break;

                    case "ORC-CON3":
                        break;

                    case "ORC-CON2":
                        if (this.licensing.SoftwareFeatures != null)
                        {
                            foreach (var flag in this.licensing.SoftwareFeatures)
                            {
                                switch (flag.Key)
                                {
                                    case "Feature0":
                                        break;
                                    case "Feature1":
                                        break;
                                    case "Feature2":
                                        break;
                                    case "Feature3":
                                        break;
                                    case "Feature4":
                                        break;
                                    case "Feature5":
                                        break;
                                    case "Feature6":
                                        break;
                                    case "Feature7":
                                        break;
                                }
                            }
                        }
                        break;
                }
            }
            return this.licensing.LicenseStatus;
        }
        #endregion

        #region Resident Frame

        /// <summary>
        /// A resident change rebuilds the three directory views, then the call and message logs, on
        /// the UI thread.
        /// </summary>
        void DirectoryHandler_OnResidentChanged(object sender, EventArgs e)
        {
            this.Dispatcher.Invoke(async () =>
            {
                // Only the main directory is loaded with true. The room-control and messaging
                // views are loaded with false, as at start-up.
                await this.LoadDirectory(true);
                await this.LoadDirectoryForRoomControl(false);
                await this.LoadDirectoryForMessaging(false);
                if (!this._isLoadingCallLogs)
                    await this.LoadWeekCallLogs();
                this.LoadWeekMessageLogs();
            });
        }
        #endregion
    }

}

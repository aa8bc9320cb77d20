/*
 * Shows alarm events in a grid with one selectable tile per active sensor type, records incoming
 * alarms, and sends per-alarm and end-of-day emails. AddAlarm handles each incoming alarm: it maps
 * the input to a sensor type, drops near-duplicates, prepends the event to ListOfEvents, saves it
 * through EventLogManager, then rebinds and refilters the grid, recounts unacknowledged alarms,
 * and optionally plays a siren and emails recipients. ListOfEvents is shared by the grid, the
 * filter and the duplicate check. alarmControls holds the tiles whose NotificationCount values
 * DoNotificationCount sums into TotalNotificationCount. LoadSensors must run before anything
 * indexes alarmControls, so Loaded runs it before LoadDatabaseEvents.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using ConciergeDatabase.v2.Events;
using ObviFen.Email;
using VelraVia;
using VelraVia.MessageBox;
using ConciergeApplication.Settings;

namespace ConciergeApplication.Alarm
{
    /// <summary>
    /// Interaction logic for AlarmControl.xaml
    /// </summary>
    public partial class AlarmControl : UserControl
    {
        /// <summary>
        /// One row of the alarm grid, built either from a stored AlarmLog or from a new alarm in
        /// AddAlarm.
        /// </summary>
        public class AlarmEvent
        {
            /// <summary>
            /// Random value linking a freshly added alarm to its database insert result; set to -1
            /// once that insert has been matched, and left at 0 for events loaded from the
            /// database.
            /// </summary>
            public int Tracker { get; set; } = 0;
            /// <summary>
            /// Database key of the event; null until the insert returns it. Without it,
            /// acknowledging only updates the in-memory row.
            /// </summary>
            public int? ID { get; set; } = null;
            public DateTime Time { get; set; }
            public AlarmTypeEnum AlarmType { get; set; }
            public string Room { get; set; }
            public string Comments { get; set; }
            public bool Acknowledged { get; set; } = false;
            public DateTime? AcknowledgedAt { get; set; } = null;
        }

        /// <summary>
        /// Raised from AddAlarm right after a new alarm is prepended, before it is saved, so
        /// listeners receive it with no ID yet.
        /// </summary>
        public event EventHandler<AlarmEvent> AlarmEventReceived;
        protected virtual void OnAlarmEventReceived(AlarmEvent e)
        {
            AlarmEventReceived?.Invoke(this, e);
        }

        /// <summary>
        /// Carries true when any unacknowledged alarm is counted and false otherwise.
        /// </summary>
        public event EventHandler<bool> PendingAlarmEvents;
        protected virtual void OnPendingAlarmEvents(bool e)
        {
            PendingAlarmEvents?.Invoke(this, e);
        }


        int _totalNotificationCount = 0;
        /// <summary>
        /// The setter raises PendingAlarmEvents on every assignment, so one recount in
        /// DoNotificationCount raises false for the reset to zero and then one event for each tile
        /// added.
        /// </summary>
        public int TotalNotificationCount {
            get { return _totalNotificationCount; }
            set { 
                _totalNotificationCount = value; 
                if (value > 0)
                    OnPendingAlarmEvents(true);
                else
                    OnPendingAlarmEvents(false);
            } 
        }

        /// <summary>
        /// Shared sender; messages are queued with BuildEmail and flushed together by SendEmails in
        /// both the daily summary and AddAlarm.
        /// </summary>
        MailSender EmailSender = new MailSender();

        /// <summary>
        /// Replaced in the constructor by a one-second timer used to detect the last second of the
        /// day.
        /// </summary>
        System.Timers.Timer DailyNotificationTimer = new System.Timers.Timer();

        readonly System.Random _random = new System.Random();

        MediaPlayer mediaPlayer = new MediaPlayer();

        /// <summary>
        /// Tile per sensor type, keyed by type; AlarmTypeEnum.All is always present after
        /// LoadSensors, Unknown never is.
        /// </summary>
        Dictionary<AlarmTypeEnum, AlarmItemControl> alarmControls = new Dictionary<AlarmTypeEnum, AlarmItemControl>();
        /// <summary>
        /// Event store behind the grid; new alarms are inserted at index 0, so First() is the one
        /// the duplicate check compares against.
        /// </summary>
        List<AlarmEvent> ListOfEvents = new List<AlarmEvent>();

        SolidColorBrush myBackgroundBrush = new SolidColorBrush();
        System.Windows.Controls.DataGridRow selectedRow;

        /// <summary>
        /// Row last reported by the grid's CurrentItem; the acknowledge menu acts on it.
        /// </summary>
        AlarmEvent SelectedItem = null;
        /// <summary>
        /// Category currently shown, reused whenever the list is refiltered after a change.
        /// </summary>
        AlarmTypeEnum SelectedEventCategory;
        public AlarmControl()
        {
            InitializeComponent();
            // RegisterName throws if the name is already registered in the namescope; that
            // exception is ignored so construction goes on.
            try
            {
                this.RegisterName("myAnimatedBrush", myBackgroundBrush);
            }
            catch
            {

            }

            this.Loaded += AlarmControl_Loaded;            

            // user control event placements
            DailyNotificationTimer = new System.Timers.Timer(TimeSpan.FromMilliseconds(1000).TotalMilliseconds);
            // AutoReset makes the handler run every second until it is stopped.
            DailyNotificationTimer.Elapsed += DailyNotificationTimer_Elapsed;
            DailyNotificationTimer.AutoReset = true;
            DailyNotificationTimer.Start();
            
        }

        /// <summary>
        /// Runs on a timer thread once a second; only the tick that falls on 23:59:59 does any
        /// work, and only when both email and daily notifications are enabled.
        /// </summary>
        private async void DailyNotificationTimer_Elapsed(object sender, ElapsedEventArgs e)
        {
            DateTime CurrentDateTime = DateTime.Now;

            if (AppSettings.Config.AlarmSettings.EnableEmailNotifications && AppSettings.Config.AlarmSettings.EnableDailyNotifications)
            {
                // see if its 23:59:59pm
                if (CurrentDateTime.Hour == 23 &&
                    CurrentDateTime.Minute == 59 &&
                    CurrentDateTime.Second == 59)
                {
                    // Stopping the timer while the summary is built and sent keeps later ticks
                    // from starting a second send; it restarts once the emails are sent.
                    DailyNotificationTimer.Stop();

                    if(AppSettings.Config.AlarmSettings.SendToEmailAddresses.Count > 0)
                    {
                        // Fetches every alarm log dated today; its count decides between the table
                        // body and the short all-clear text.
                        List<AlarmLog> lists = await EventLogManager.ListAllAlarmLogsByDate(CurrentDateTime.Date);
                        string emailSubject = "Soltedex Concierge Monitoring Notification";

                        // Each recipient gets its own queued message with the same body content;
                        // they are all sent after the loop.
                        foreach(string address in AppSettings.Config.AlarmSettings.SendToEmailAddresses)
                        {
                            string body = "";
                            if (lists.Count > 0)
                            {
                                body += @"<!DOCTYPE html>";
                                body += @"<html>";
                                body += @"<head>";
                                body += @"<style>";
                                body += @".rTable {display: table;width: 100%;}";
                                body += @".rTableRow {display: table-row;}";
                                body += @".rTableHeading {display: table-header-group;}";
                                body += @".rTableHead {background-color: #ddd;}";
                                body += @".rTableCell, .rTableHead {display: table-cell;padding: 3px 10px;border: 1px solid #999999;text-align:center;}";
                                body += @".rTableHeading {display: table-header-group;font-weight: bold;}";
                                body += @".rTableBody {display: table-row-group;}";
                                body += @"</style>";
                                body += @"</head>";
                                body += @"<body>";
                                // Adds "s" only for more than one event, e.g. 1 gives "1 alarm
                                // event" and 3 gives "3 alarm events".
                                body += string.Format("<p>This is an automated monitoring notification from the concierge.</p><p>Today there has been a report of {0} alarm event{1}.</p>", lists.Count, (lists.Count > 1) ? "s": "");
                                body += @"<div class=""rTable"">";
                                body += @"<div class=""rTableRow"">";
                                body += @"<div class=""rTableHead""><strong>Time</strong></div>";
                                body += @"<div class=""rTableHead""><strong>Sensor</strong></div>";
                                body += @"<div class=""rTableHead""><strong>Location</strong></div>";
                                body += @"<div class=""rTableHead""><strong>Acknowledged?</strong></div>";
                                body += @"</div>";
                                foreach(AlarmLog item in lists)
                                {
                                    // Stored alarm types are ints; ParseAlarmInput turns them back
                                    // into the enum, with undefined values showing as Unknown,
                                    // before the enum description is read.
                                    string sensorType = VelraVia.Helpers.GetEnumDescription(ParseAlarmInput(item.AlarmType));
                                    body += @"<div class=""rTableRow"">";
                                    body += string.Format(@"<div class=""rTableCell"">{0}</div>", item.DateOccured.ToString("h:mm:ss tt"));
                                    body += string.Format(@"<div class=""rTableCell"">{0}</div>", sensorType);
                                    body += string.Format(@"<div class=""rTableCell"">{0}</div>", item.Room);
                                    body += string.Format(@"<div class=""rTableCell"">{0}</div>", item.IsAcknowledged ? string.Format("Yes - {0}", item.Comment) : "No");
                                    body += @"</div>";
                                }
                                body += @"</div>";
                                body += @"</body>";
                                body += @"</html>";
                            }
                            else
                            {
                                // Sent instead of the table when no alarms were logged today.
                                body = "This is an automated monitoring notification from the concierge.</p>The system is online and working correctly.";
                            }

                            // SmtpSettings.EmailUserName is used as the sender for every summary
                            // message.
                            EmailSender.BuildEmail(SmtpSettings.EmailUserName, address, emailSubject, body);
                        }
                        EmailSender.SendEmails();
                    }

                    // Restarts the timer after the send; the second-level check means the handler
                    // only acts again on the following day.
                    DailyNotificationTimer.Start();
                }
            }
        }

        /// <summary>
        /// Tiles must exist before LoadDatabaseEvents increments their counts, so LoadSensors runs
        /// first and the All tile starts selected.
        /// </summary>
        private void AlarmControl_Loaded(object sender, RoutedEventArgs e)
        {
            LoadSensors();

            alarmControls[AlarmTypeEnum.All].IsSelected = true;
            SelectedEventCategory = AlarmTypeEnum.All;

            LoadDatabaseEvents();
        }

        /// <summary>
        /// Rebuilds ListOfEvents from up to 100 stored logs and counts the unacknowledged ones per
        /// tile; it replaces any events already in memory.
        /// </summary>
        public async void LoadDatabaseEvents()
        {
            var storedAlarms = await EventLogManager.ListAllAlarmLogs(100);

            // A new list is created, so a view filter set on the old list is not carried over.
            ListOfEvents = new List<AlarmEvent>();

            if (storedAlarms != null)
            {
                foreach (AlarmLog item in storedAlarms)
                {
                    AlarmTypeEnum parsedEvent = ParseAlarmInput(item.AlarmType);

                    // Unknown types, and logs whose type parses as All, are skipped entirely.
                    if (parsedEvent != AlarmTypeEnum.All && parsedEvent != AlarmTypeEnum.Unknown)
                    {
                        // Logs for sensors that are no longer active are dropped, which also keeps
                        // the alarmControls lookup below from missing.
                        if (!AppSettings.Config.AlarmSettings.ActiveAlarmSensors.Contains(parsedEvent))
                            continue;

                        // Only unacknowledged events add to a tile's badge.
                        if(!item.IsAcknowledged)
                        {
                            alarmControls[parsedEvent].NotificationCount++;
                        }

                        // Inserting at index 0 reverses the order returned by ListAllAlarmLogs.
                        ListOfEvents.Insert(0, new AlarmEvent()
                        {
                            ID = item.AlarmID,
                            Time = item.DateOccured,
                            AlarmType = parsedEvent,
                            Room = item.Room,
                            Acknowledged = item.IsAcknowledged,
                            AcknowledgedAt = item.AcknowledgeOn,
                            Comments = item.Comment
                        });
                    }
                }
            }

            // hack to fix renedering
            dgAlarmEvents.DataContext = null;
            // List<T> raises no change notifications, so clearing and resetting DataContext makes
            // the grid rebind to the current list.
            dgAlarmEvents.DataContext = ListOfEvents;                                                            
            // Recomputes the All tile and the pending flag from the per-sensor counts just loaded.
            DoNotificationCount();
        }

        /// <summary>
        /// Rebuilds the tile strip and alarmControls from scratch, so counts on earlier tiles are
        /// lost and LoadDatabaseEvents must run again to restore them.
        /// </summary>
        public void LoadSensors()
        {
            wpAlarms.Children.Clear();
            alarmControls.Clear();
                        
            // Tiles are added in alphabetical order of enum names, not in numeric order.
            foreach (string item in Enum.GetNames(typeof(AlarmTypeEnum)).OrderBy(a => a))
            {
                AlarmTypeEnum enumItem = (AlarmTypeEnum)Enum.Parse(typeof(AlarmTypeEnum), item);
                if (enumItem != AlarmTypeEnum.Unknown)
                {
                    // All is always shown; any other type only when it is listed in
                    // ActiveAlarmSensors.
                    if(enumItem == AlarmTypeEnum.All || AppSettings.Config.AlarmSettings.ActiveAlarmSensors.Contains(enumItem))
                    {
                        //Create UI controls
                        alarmControls.Add(enumItem, new AlarmItemControl()
                        {
                            AlarmType = enumItem
                        });
                        // Clicking a tile selects that category through AlarmItem_Clicked.
                        alarmControls[enumItem].Clicked += AlarmItem_Clicked;
                        wpAlarms.Children.Add(alarmControls[enumItem]);
                    }
                }
            }
        }

        /// <summary>
        /// Stores the clicked category so later refreshes keep showing it, then applies the current
        /// unread toggle.
        /// </summary>
        private void AlarmItem_Clicked(object sender, AlarmTypeEnum e)
        {
            SelectedEventCategory = e;
            FilterList(e, tgBtn.IsChecked);
        }

        /// <summary>
        /// Marks exactly one tile selected and sets a filter on the grid's default view that keeps
        /// rows matching the category and, if onlyUnread is set, only unacknowledged ones.
        /// </summary>
        private void FilterList(AlarmTypeEnum e, bool onlyUnread = false)
        {
            // Deselects every tile first so only the chosen one is highlighted afterwards.
            foreach (var control in alarmControls)
            {
                control.Value.IsSelected = false;
            }

            // A category with no tile falls back to All, and e is changed so the filter below
            // shows every type.
            if (alarmControls.ContainsKey(e))
            {
                alarmControls[e].IsSelected = true;
            }
            else if (alarmControls.ContainsKey(AlarmTypeEnum.All))
            {
                e = AlarmTypeEnum.All;
                alarmControls[AlarmTypeEnum.All].IsSelected = true;
            }

            // The default view is looked up from the grid's current ItemsSource, so this must run
            // after each rebind for the filter to apply to the new list.
            System.ComponentModel.ICollectionView view = System.Windows.Data.CollectionViewSource.GetDefaultView(dgAlarmEvents.ItemsSource);
            if (view != null)
            {
                // The lambda captures e and onlyUnread; for example All with onlyUnread keeps
                // every unacknowledged row, while Smoke without it keeps every Smoke row whether
                // acknowledged or not.
                view.Filter = (object item) =>
                {
                    AlarmEvent listItem = item as AlarmEvent;

                    // In unread mode an acknowledged row is rejected before its type is checked.
                    if (onlyUnread)
                    {
                        if (!listItem.Acknowledged)
                        {
                            if (e == AlarmTypeEnum.All)
                            {
                                return true;
                            }
                            else
                            {
                                if (listItem.AlarmType == e)
                                {
                                    return true;
                                }
                            }
                        }

                        return false;
                        
                    }
                    else
                    {
                        if (e == AlarmTypeEnum.All)
                        {
                            return true;
                        }
                        else
                        {
                            if (listItem.AlarmType == e)
                            {
                                return true;
                            }
                        }

                        return false;
                    }
                };
            }
        }

        /// <summary>
        /// The All tile's badge equals the sum of the other tiles' badges, and
        /// TotalNotificationCount carries that same sum.
        /// </summary>
        private void DoNotificationCount()
        {
            // Reset before summing so the count is rebuilt from the tiles rather than added to.
            TotalNotificationCount = 0;

            foreach (var alarm in alarmControls)
            {
                if (alarm.Key != AlarmTypeEnum.All)
                {
                    TotalNotificationCount += alarm.Value.NotificationCount;
                }
            }

            // Throws if no All tile exists, so LoadSensors must have run.
            alarmControls[AlarmTypeEnum.All].NotificationCount = TotalNotificationCount;
        }
                
        /// <summary>
        /// Maps a raw sensor number onto AlarmTypeEnum; negative or undefined values give Unknown,
        /// e.g. -1 gives Unknown.
        /// </summary>
        private AlarmTypeEnum ParseAlarmInput(int sensor)
        {
            AlarmTypeEnum alarmTriggered = AlarmTypeEnum.Unknown;

            // Enum.IsDefined checks the exact numeric value, so any int not declared in the enum
            // is rejected.
            if (sensor >= 0 && Enum.IsDefined(typeof(AlarmTypeEnum), sensor))
            {
                return (AlarmTypeEnum)sensor;
            }

            return alarmTriggered;
        }

        /// <summary>
        /// Maps a zone number to a sensor type; zones 2 to 8 have fixed types and any other zone,
        /// e.g. 1 or 9, gives Other.
        /// </summary>
        private AlarmTypeEnum ParseLegacyAlarmInput(int zone)
        {
            AlarmTypeEnum alarmTriggered = AlarmTypeEnum.Other;

            switch (zone)
            {
                case 2: // zone 2
                    alarmTriggered = AlarmTypeEnum.WaterLeak;
                    break;
                case 3: // zone 3 smoke
                    alarmTriggered = AlarmTypeEnum.Smoke;
                    break;
                case 4: // zone 4 - carbon monoxide
                    alarmTriggered = AlarmTypeEnum.CO2;
                    break;
                case 5: // zone 5 - panic                    
                    alarmTriggered = AlarmTypeEnum.Panic;
                    break;
                case 6:  // zone 6 contact alarm                    
                    alarmTriggered = AlarmTypeEnum.DoorContact;
                    break;
                case 7: // zone 7  fire alarm                    
                    alarmTriggered = AlarmTypeEnum.FireAlarm;
                    break;
                case 8: // zone 8  gas alarm
                    alarmTriggered = AlarmTypeEnum.Gas;
                    break;
            }

            return alarmTriggered;
        }

        /// <summary>
        /// Returns true only when the alarm was accepted; false when triggeredState is not 1, the
        /// sensor type is not active, or the event repeats the newest one.
        /// </summary>
        public async Task<bool> AddAlarm(int zone, string room, int sensor = -1, string description = null, int triggeredState = 1)
        {
            AlarmTypeEnum alarmTriggered = AlarmTypeEnum.Unknown;
            AlarmLog insertedLog = null;
            bool ignoreEvent = false;
            // A sensor value of 0 or more selects enum parsing; the default -1 makes zone the
            // source through the legacy mapping.
            if (sensor > -1)
            {
                alarmTriggered = ParseAlarmInput(sensor);
            }
            else
            {
                alarmTriggered = ParseLegacyAlarmInput(zone);
            }

            // Inactive types, including Unknown unless it is listed, end here with false.
            if (triggeredState != 0 && triggeredState == 1 && AppSettings.Config.AlarmSettings.ActiveAlarmSensors.Contains(alarmTriggered))
            {
                // The description is appended to the room, e.g. room "Block A" with description
                // "Kitchen" gives "Block A - Kitchen"; this combined text is what gets stored,
                // compared and emailed.
                room = string.Format("{0}{1}", room, string.IsNullOrEmpty(description) ? "" : " - " + description);


                if (ListOfEvents != null && ListOfEvents.Count > 0)
                {
                    // Only the first entry in ListOfEvents is compared, so a repeat is caught only
                    // when no other event has been added in between.
                    AlarmEvent lastAlarmEvent = ListOfEvents.First();

                    // An event repeating the newest entry's type and room at or after this instant
                    // is dropped as a duplicate.
                    DateTime duplicateWindowStart = DateTime.Now.AddSeconds(-2);

                    // Worked case: newest Smoke in "Block A" at 10:00:00 and a new one at
                    // 10:00:01.5 gives a window start of 09:59:59.5, which is not after 10:00:00,
                    // so it is dropped; at 10:00:03 the start is 10:00:01 and the alarm is kept.
                    if (alarmTriggered == lastAlarmEvent.AlarmType && room == lastAlarmEvent.Room)
                    {
                        if (duplicateWindowStart.Ticks <= lastAlarmEvent.Time.Ticks)
                        {
                            // ignore event
                            ignoreEvent = true;
                        }
                    }
                }

                // A duplicate is dropped: no siren or emails, and the caller is told it was not added.
                if (ignoreEvent)
                {
                    return false;
                }

                if (!ignoreEvent)
                {
                    // Relies on LoadSensors having made a tile for every active type; the badge
                    // rises before the event is saved.
                    alarmControls[alarmTriggered].NotificationCount++;
                    AlarmEvent alarm = new AlarmEvent()
                    {
                        Time = DateTime.Now,
                        AlarmType = alarmTriggered,
                        Room = room,
                        Tracker = _random.Next()
                    };
                    // The event becomes the newest entry before the insert, so another call
                    // arriving during the save compares against it.
                    ListOfEvents.Insert(0, alarm);
                    // Listeners get the event before it is stored and before the grid refreshes.
                    OnAlarmEventReceived(alarm);

                    // The insert runs on the thread pool; insertedLog is read only after this
                    // await completes.
                    await Task.Run(async () =>
                    {
                        insertedLog = await EventLogManager.InsertAlarmLog((int)alarmTriggered, room, alarm.Tracker);
                    });

                    // A null insert result matches no event, and the alarm keeps its tracker.
                    AlarmEvent matchedTrackingAlarm = ListOfEvents.FirstOrDefault(x => x.Tracker == insertedLog?.Tracker);
                    // When any event's tracker equals the returned tracker, the new alarm takes
                    // the database ID, which lets a later acknowledgement be saved.
                    if (matchedTrackingAlarm != null)
                    {
                        alarm.Tracker = -1;
                        // The -1 tracker marks the event as matched to its database row.
                        alarm.ID = insertedLog?.AlarmID;
                    }  
                }                
                          

                // hack to fix renedering
                dgAlarmEvents.DataContext = null;
                dgAlarmEvents.DataContext = ListOfEvents;
                // Reapplies the current category and unread filter, because rebinding leaves the
                // new list's view without a filter.
                FilterList(SelectedEventCategory, tgBtn.IsChecked);
                DoNotificationCount();

                // The siren restarts from the file on every accepted alarm and plays until Dismiss
                // stops it.
                if (AppSettings.Config.AlarmSettings.EnableAlarmSound)
                {
                    // play sound                    
                    mediaPlayer.Open(new Uri(@"Alarm/Siren_Noise.mp3", UriKind.RelativeOrAbsolute));
                    mediaPlayer.Play();
                }
                
                // shift the focus to the owner of this window if not already selected
                ConciergeUI.Current.Activate();
                // Every accepted alarm brings the desk window forward maximised.
                ConciergeUI.Current.WindowState = WindowState.Maximized;

                // send email
                if (AppSettings.Config.AlarmSettings.EnableEmailNotifications && AppSettings.Config.AlarmSettings.SendToEmailAddresses.Count > 0)
                {
                    // One message is queued per recipient, and all are sent together by SendEmails
                    // after the loop.
                    foreach(string item in AppSettings.Config.AlarmSettings.SendToEmailAddresses)
                    {
                        // processes subject and body of email
                        string sensorType = Helpers.GetEnumDescription(alarmTriggered);
                        string emailSubject = AppSettings.Config.AlarmSettings.EmailSubject;
                        string emailMessage = AppSettings.Config.AlarmSettings.EmailBody;
                        // The placeholders {sensor}, {date}, {time} and {plot} are replaced in
                        // both subject and body; {plot} becomes the combined room text.
                        emailSubject = emailSubject.Replace("{sensor}", sensorType);
                        emailSubject = emailSubject.Replace("{date}", DateTime.Now.ToString("dddd, d/MMM/yyyy"));
                        emailSubject = emailSubject.Replace("{time}", DateTime.Now.ToString("h:mm:ss tt"));
                        emailSubject = emailSubject.Replace("{plot}", room);
                        emailMessage = emailMessage.Replace("{sensor}", sensorType);
                        emailMessage = emailMessage.Replace("{date}", DateTime.Now.ToString("dddd, d/MMM/yyyy"));
                        emailMessage = emailMessage.Replace("{time}", DateTime.Now.ToString("h:mm:ss tt"));
                        emailMessage = emailMessage.Replace("{plot}", room);

                        EmailSender.BuildEmail(SmtpSettings.EmailUserName, item, emailSubject, emailMessage);
                    }
                    // Emails are sent only when email notifications are enabled and at least one
                    // address is configured.
                    EmailSender.SendEmails();
                }

                // Reached only for accepted alarms, after the grid, badges, sound and emails are
                // handled.
                return true;
            }

            return false;
        }

        /// <summary>
        /// Stops the siren only when sound is enabled, which is the only case in which AddAlarm
        /// starts it.
        /// </summary>
        public void Dismiss()
        {
            if(mediaPlayer != null)
            {
                if (AppSettings.Config.AlarmSettings.EnableAlarmSound)
                {
                    mediaPlayer.Stop();
                }
            }
        }

        /// <summary>
        /// Asks for a comment for the selected unacknowledged row, saves it when the row has an ID,
        /// and marks the row acknowledged in memory.
        /// </summary>
        private async void menuAcknowledge_Click(object sender, RoutedEventArgs e)
        {
            if (SelectedItem != null && !SelectedItem.Acknowledged)
            {
                SoltedexTextEntryBoxV2 commentBox = new SoltedexTextEntryBoxV2("Soltedex Concierge - Alarm", "Acknowledge Alarm", "Please enter a comment for the alarm that you are acknowledging.", true, new string[] { "Comment" });
                commentBox.ShowDialog();

                // A cancelled dialog changes nothing, but the list is still refiltered and
                // recounted below.
                if (commentBox.DialogResult == true)
                {
                    // Rows without an ID are acknowledged in memory only.
                    if (SelectedItem.ID.HasValue)
                    {
                        await EventLogManager.AcknowledgeAlarm(SelectedItem.ID.Value, commentBox.ReturnedTextEntryValues["Comment"]);
                    }

                    SelectedItem.Acknowledged = true;
                    SelectedItem.AcknowledgedAt = DateTime.Now;
                    SelectedItem.Comments = commentBox.ReturnedTextEntryValues["Comment"];
                    // Lowers the badge for the row's type; DoNotificationCount then updates the
                    // All tile and the pending flag.
                    alarmControls[SelectedItem.AlarmType].NotificationCount--;
                    
                    dgAlarmEvents.DataContext = null;
                    dgAlarmEvents.DataContext = ListOfEvents;                    
                }
            }

            // Runs whether or not anything was acknowledged, so rows hidden by the unread filter
            // disappear right away.
            FilterList(SelectedEventCategory, tgBtn.IsChecked);
            DoNotificationCount();
        }

        /// <summary>
        /// Enables Acknowledge only when the right-clicked row belongs to the grid's current item,
        /// that item is the stored SelectedItem, it is unacknowledged, and the grid has a
        /// selection.
        /// </summary>
        private void DataGridRow_ContextMenuOpening(object sender, ContextMenuEventArgs e)
        {
            selectedRow = sender as System.Windows.Controls.DataGridRow;
            if (selectedRow != null)
            {
                // Comparing CurrentItem with SelectedItem makes sure the menu acts on the same row
                // that menuAcknowledge_Click will use.
                if (dgAlarmEvents.CurrentItem != null &&
                    dgAlarmEvents.CurrentItem is AlarmEvent &&
                    SelectedItem == dgAlarmEvents.CurrentItem as AlarmEvent &&
                    !(dgAlarmEvents.CurrentItem as AlarmEvent).Acknowledged)
                {
                    // Only path that is available
                    menuAcknowledge.IsEnabled = dgAlarmEvents.SelectedIndex > -1;          
                }
                else
                {
                    menuAcknowledge.IsEnabled = false;
                }
            }
            else
            {
                menuAcknowledge.IsEnabled = false;
            }
        }

        /// <summary>
        /// Disables the item on close so it stays off until the next opening check.
        /// </summary>
        private void DataGrid_ContextMenuClosing(object sender, ContextMenuEventArgs e)
        {
            menuAcknowledge.IsEnabled = false;
        }

        /// <summary>
        /// Follows CurrentItem instead of the selection list; any non-AlarmEvent item clears
        /// SelectedItem.
        /// </summary>
        private void dgAlarmEvents_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            if (dgAlarmEvents.CurrentItem != null && dgAlarmEvents.CurrentItem is AlarmEvent)
            {
                SelectedItem = dgAlarmEvents.CurrentItem as AlarmEvent;
            }
            else
            {
                SelectedItem = null;
            }
        }

        /// <summary>
        /// The toggle's new state becomes the unread-only flag while the current category is kept.
        /// </summary>
        private void tgBtn_ToggleState(object sender, bool e)
        {
            FilterList(SelectedEventCategory, e);
        }
    }
}

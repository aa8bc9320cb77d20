/*
 * Provides static async access to the event-log database for call, message, event, error and alarm
 * records. Each public data method creates its own short-lived DynamicConciergeEventLogsEntities
 * context, runs one query or save, and disposes it. The context takes its connection from the
 * shared static SqlConnectionStringBuilder. SetConnectionString replaces that builder only after a
 * test query succeeds, and until then the built-in local default is used. Writes that save at
 * least one row raise one of four static events. The data methods catch exceptions, pass them to
 * DebugErrorsToLogFile and return null, false or an empty list instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace ConciergeDatabase.v2.Events
{
    public static class EventLogManager
    {
        /// <summary>
        /// Raised after a save writes rows, with the saved entity as sender and empty EventArgs, so
        /// subscribers must cast sender. OnEventLog can also carry a List&lt;EventLog&gt; from
        /// InsertBatchEventLog, and OnAlarmLog a List&lt;AlarmLog&gt; from AcknowledgeAllAlarms.
        /// Handlers run synchronously inside the calling method's try block. An exception from a
        /// handler is therefore caught there, and the caller sees null or false even though the row
        /// was already saved.
        /// </summary>
        public static event EventHandler OnCallEventLog;
        public static event EventHandler OnMessageEventLog;
        public static event EventHandler OnEventLog;
        public static event EventHandler OnAlarmLog;

        /// <summary>
        /// Context used by every data method. It builds the base context from the named
        /// configuration entry, then swaps in the shared connection string so the target server
        /// follows SetConnectionString.
        /// </summary>
        private class DynamicConciergeEventLogsEntities : ConciergeEventLogsEntities
        {
            public DynamicConciergeEventLogsEntities() : base()
            {
                // Throws when no builder or builder text is available; the data methods catch this
                // like any other failure and return their fallback value.
                if (ConnectionString != null && ConnectionString.ConnectionString != null)
                {
                    // Writes into the shared static builder on each construction. Whatever catalog
                    // was passed to SetConnectionString is replaced with ConciergeEventLogs, and
                    // multiple active result sets are switched on before the text is copied.
                    _ConnectionString.InitialCatalog = "ConciergeEventLogs";
                    _ConnectionString.MultipleActiveResultSets = true;
                    this.Database.Connection.ConnectionString = _ConnectionString.ConnectionString;
                }
                else
                    throw new Exception("No ConnectionString for ConciergeEventLogs Database was provided!");
            }
        }


        // Connection string used for the event logs database
        private static SqlConnectionStringBuilder _ConnectionString = new SqlConnectionStringBuilder("data source=localhost\\SQLEXPRESS;initial catalog=ConciergeEventLogs;integrated security=True;MultipleActiveResultSets=True;App=EntityFramework");
        /// <summary>
        /// Returns the shared builder itself, not a copy, so a caller that edits its properties
        /// changes the connection used by every later context.
        /// </summary>
        public static SqlConnectionStringBuilder ConnectionString { get => _ConnectionString; private set => _ConnectionString = value; }


        // Function responsible for testing and setting the connection string
        internal static async Task<bool> SetConnectionString(string connectionString)
        {
            // Testing Connection String
            if (string.IsNullOrEmpty(connectionString))
                return false;

            // Returns false for empty input, for text the builder cannot parse, and when opening
            // the connection or running the test query fails. Exception messages go to the
            // console, not to the error log file.
            try
            {
                SqlConnectionStringBuilder testString = new SqlConnectionStringBuilder(connectionString);

                Console.WriteLine("Connecting to: {0}", testString.DataSource);

                using (SqlConnection connection = new SqlConnection(testString.ConnectionString))
                {
                    string query = "SELECT 1";
                    Console.WriteLine("Executing: {0}", query);

                    SqlCommand command = new SqlCommand(query, connection);

                    // Opening proves the server is reachable and the login works; the SELECT 1
                    // that follows proves a command can run on that connection.
                    await connection.OpenAsync();
                    Console.WriteLine("SQL Connection successful.");

                    await command.ExecuteScalarAsync();
                    Console.WriteLine("SQL Query execution successful.");

                    // Reached only when both steps succeeded, so a failed test leaves the previous
                    // connection string in place. A new builder is created from the tested text.
                    _ConnectionString = new SqlConnectionStringBuilder(testString.ConnectionString);
                    return true;
                }
            }
            catch (Exception eX)
            {
                Console.WriteLine("Failure: {0}", eX.Message);
                return false;
            }
        }


        #region Call Logs
        /// <summary>
        /// Starts a call record stamped with local time. TimeOnCall of -1 marks a call not yet
        /// ended: RetrieveActiveCallLogs depends on that value, and UpdateTimeOnCall replaces it.
        /// The returned log carries the key assigned on save, which callers need for the two update
        /// methods.
        /// </summary>
        public static async Task<CallLog> InsertCallLog(string from, string to, CallType call)
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    CallLog log = new CallLog
                    {
                        To = to,
                        From = from,
                        CallInfo = (Int32)call,
                        CalledOn = DateTime.Now,
                        TimeOnCall = -1
                    };
                    db.CallLogs.Add(log);
                    // SaveChangesAsync returns the number of rows written. Only a positive count
                    // raises OnCallEventLog and returns the log; otherwise null comes back with no
                    // event.
                    if (await db.SaveChangesAsync() > 0)
                    {
                        OnCallEventLog?.Invoke(log, new EventArgs());
                        return log;
                    }
                    return null;
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return null;
            }
        }

        /// <summary>
        /// Loads the call by key, sets its duration in seconds and saves. Returns false when no
        /// call has that key, when the save writes no row, or on any exception. The event fires
        /// only when a row was written.
        /// </summary>
        public static async Task<bool> UpdateTimeOnCall(int callId, int seconds)
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {

                    CallLog log = await db.CallLogs.FirstOrDefaultAsync(x => x.CallID == callId);
                    if (log != null)
                    {
                        log.TimeOnCall = seconds;
                        if (await db.SaveChangesAsync() > 0)
                        {
                            OnCallEventLog?.Invoke(log, new EventArgs());
                            return true;
                        }
                        return false;
                    }
                    else
                        return false;
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return false;
            }
        }

        /// <summary>
        /// Follows the same pattern as UpdateTimeOnCall, but stores the CallType as its integer
        /// value in CallInfo.
        /// </summary>
        public static async Task<bool> UpdateInfoOnCall(int callId, CallType info)
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {

                    CallLog log = await db.CallLogs.FirstOrDefaultAsync(x => x.CallID == callId);
                    if (log != null)
                    {
                        log.CallInfo = (Int32)info;
                        if (await db.SaveChangesAsync() > 0)
                        {
                            OnCallEventLog?.Invoke(log, new EventArgs());
                            return true;
                        }
                        return false;
                    }
                    else
                        return false;
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return false;
            }
        }

        /// <summary>
        /// Loads the whole CallLogs table into memory. On failure it returns an empty list, never
        /// null.
        /// </summary>
        public static async Task<List<CallLog>> RetrieveCallLogs()
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    return await db.CallLogs.ToListAsync();
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return new List<CallLog>();
            }
        }

        public static async Task<List<CallLog>> RetrieveActiveCallLogs()
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    DateTime today = DateTime.Now.Date;
                    // DbFunctions.TruncateTime strips the time in SQL, so the day test runs on the
                    // server. Because of it, a call placed at 23:58 and still connected at 00:05
                    // is no longer returned.
                    List<CallLog> logs = await db.CallLogs.Where(c => (c.CallInfo == (int)CallType.Connected ||
                                                                       c.CallInfo == (int)CallType.Ringing ||
                                                                       c.CallInfo == (int)CallType.Waiting) && // Only the calls that are still active in terms of CallType
                                                                       c.TimeOnCall == -1 && // Only for calls that had not been ended
                                                                       DbFunctions.TruncateTime(c.CalledOn) == today).ToListAsync(); // Only for today

                    return logs;
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return new List<CallLog>();
            }
        }


        /// <summary>
        /// Runs raw SQL that takes one row from CallLogs with TOP (1) and returns that row's
        /// CalledOn. It returns null when the table is empty or the query fails.
        /// </summary>
        public static async Task<DateTime?> GetFirstCallLog()
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    var logs = await db.CallLogs.SqlQuery("SELECT TOP (1) * FROM CallLogs").ToListAsync();
                    if (logs.Count > 0)
                        return logs[0].CalledOn;
                    else
                        return null;
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return null;
            }
        }

        public static async Task<List<CallLog>> RetrieveCallLogs(DateTime? startDate, DateTime? endDate)
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    // Both bounds are required, and a null for either gives an empty list. These
                    // checks come after the context is created, so a missing connection string
                    // still ends in the catch and also yields an empty list.
                    if (startDate == null)
                        return new List<CallLog>();
                    if (endDate == null)
                        return new List<CallLog>();

                    // Both ends are inclusive and compared against the full timestamp. An endDate
                    // at 00:00 therefore includes only calls placed exactly at that midnight, not
                    // the rest of that day.
                    return await db.CallLogs.Where(x => x.CalledOn >= startDate && x.CalledOn <= endDate).ToListAsync();
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return new List<CallLog>();
            }
        }

        public static async Task<List<CallLog>> RetrieveWeekCallLogs()
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    // Counts back seven days from local midnight, not from now. Called at 15:00,
                    // the window starts at 00:00 seven days earlier, so it spans seven days and
                    // fifteen hours up to the present.
                    DateTime lastWeek = DateTime.Now.Date.AddDays(-7);

                    return await db.CallLogs.Where(r => r.CalledOn >= lastWeek).ToListAsync();
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return new List<CallLog>();
            }
        }
        #endregion


        #region Message Logs
        public static async Task<MessageLog> InsertMessageLog(int networkId, string message)
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    // The message starts unsent, unreceived and unread, stamped with the local
                    // send time. ReadOn also starts equal to the send time while ReadStatus is
                    // false; UpdateReadMessageStatus later overwrites it.
                    MessageLog messageLog = new MessageLog
                    {
                        NetworkID = networkId,
                        MessageContent = message,
                        SentOn = DateTime.Now,
                        ReceivedStatus = false,
                        ReadStatus = false,
                        SentStatus = false,
                        ReadOn = DateTime.Now
                    };

                    db.MessageLogs.Add(messageLog);
                    if (await db.SaveChangesAsync() > 0)
                    {
                        // This rewrite happens after the save and is never saved, so the database
                        // keeps the plain text while the event and the caller get the tagged form.
                        // For example, MessageID 42 with content Hello becomes
                        // <messageLogId>42</messageLogId><messageContent>Hello</messageContent>.
                        // The key is available here because EF fills it in during the save.
                        messageLog.MessageContent = $"<messageLogId>{messageLog.MessageID}</messageLogId><messageContent>{messageLog.MessageContent}</messageContent>";
                        OnMessageEventLog?.Invoke(messageLog, new EventArgs());
                        return messageLog;
                    }
                    return null;
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return null;
            }
        }

        /// <summary>
        /// Loads every message. Unlike the call-log readers, it returns null on failure, so callers
        /// must test for null.
        /// </summary>
        public static async Task<List<MessageLog>> RetrieveMessageLogs()
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    return await db.MessageLogs.ToListAsync();
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return null;
            }
        }

        public static async Task<List<MessageLog>> RetrieveWeekMessageLogs(int weeks)
        {
            try
            {
                // Zero or negative weeks are treated as one week.
                if (weeks <= 0)
                    weeks = 1;

                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    // Counts back whole weeks from local midnight: weeks = 2 gives a start 14 days
                    // before today's 00:00. If weeks is large enough to move the start before
                    // DateTime.MinValue, AddDays throws and the method returns null.
                    DateTime since = DateTime.Now.Date.AddDays(-7 * weeks);

                    return await db.MessageLogs.Where(r => r.SentOn >= since).ToListAsync();
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return null;
            }
        }

        /// <summary>
        /// Sets SentStatus and saves. EF writes only changed values, so calling this for a message
        /// already marked sent writes no row and returns false without raising OnMessageEventLog. A
        /// missing id also returns false.
        /// </summary>
        public static async Task<bool> UpdateSentMessageStatus(int messageId)
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    MessageLog result = await db.MessageLogs.FirstOrDefaultAsync(x => x.MessageID == messageId);
                    if (result != null)
                    {
                        result.SentStatus = true;
                        if (await db.SaveChangesAsync() > 0)
                        {
                            OnMessageEventLog?.Invoke(result, new EventArgs());
                            return true;
                        }
                        return false;
                    }
                    else
                        return false;
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return false;
            }
        }

        /// <summary>
        /// Works like UpdateSentMessageStatus but for ReceivedStatus, including the false result
        /// when the flag was already set.
        /// </summary>
        public static async Task<bool> UpdateReceivedMessageStatus(int messageId)
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    MessageLog result = await db.MessageLogs.FirstOrDefaultAsync(x => x.MessageID == messageId);
                    if (result != null)
                    {
                        result.ReceivedStatus = true;
                        if (await db.SaveChangesAsync() > 0)
                        {
                            OnMessageEventLog?.Invoke(result, new EventArgs());
                            return true;
                        }
                        return false;
                    }
                    else
                        return false;
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return false;
            }
        }

        public static async Task<bool> UpdateReadMessageStatus(int messageId)
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    MessageLog result = await db.MessageLogs.FirstOrDefaultAsync(x => x.MessageID == messageId);
                    if (result != null)
                    {
                        result.ReadStatus = true;
                        // ReadOn is set to the current time on each call. Repeating this for an
                        // already read message therefore still writes a row, returns true and
                        // moves ReadOn forward.
                        result.ReadOn = DateTime.Now;
                        if (await db.SaveChangesAsync() > 0)
                        {
                            OnMessageEventLog?.Invoke(result, new EventArgs());
                            return true;
                        }
                        return false;
                    }
                    else
                        return false;
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return false;
            }
        }
        #endregion


        #region Event Logs
        /// <summary>
        /// Records one event, using the current time when time is null. The enum arguments are
        /// stored as nullable integers. The saved entity, with its key, is returned and sent
        /// through OnEventLog.
        /// </summary>
        public static async Task<EventLog> InsertEventLog(EventType eventType, TransmissionDirection transmission, SeverityLevel level, string from, string to, string logBasic, string logDetailed, DateTime? time = null)
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    EventLog log = new EventLog
                    {
                        DateOccurred = time ?? DateTime.Now,
                        EventType = (int?)eventType,
                        TransmissionDirection = (int?)transmission,
                        LogSimple = logBasic,
                        LogDetailed = logDetailed,
                        Severity = (int?)level,
                        From = from,
                        To = to
                    };
                    db.EventLogs.Add(log);
                    if (await db.SaveChangesAsync() > 0)
                    {
                        OnEventLog?.Invoke(log, new EventArgs());
                        return log;
                    }
                    return null;
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return null;
            }
        }

        /// <summary>
        /// Adds all given logs in one save. A null list throws inside AddRange and an empty list
        /// saves nothing, so both return null without an event. On success the same list instance
        /// is returned and used as the event sender.
        /// </summary>
        public static async Task<List<EventLog>> InsertBatchEventLog(List<EventLog> logs)
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    db.EventLogs.AddRange(logs);

                    if (await db.SaveChangesAsync() > 0)
                    {
                        OnEventLog?.Invoke(logs, new EventArgs());
                        return logs;
                    }
                    return null;
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return null;
            }
        }

        /// <summary>
        /// Loads the whole EventLogs table; returns null on failure.
        /// </summary>
        public static async Task<List<EventLog>> RetrieveEventLogs()
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    return await db.EventLogs.ToListAsync();
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return null;
            }
        }

        public static async Task<List<EventLog>> RetrieveWeekEventLogs()
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    DateTime lastWeek = DateTime.Now.Date.AddDays(-7);

                    // TruncateTime drops the time of day in SQL before comparing, so every event
                    // from the start of the date seven days ago onward matches.
                    return await db.EventLogs.Where(r => DbFunctions.TruncateTime(r.DateOccurred) >= lastWeek).ToListAsync();
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return null;
            }
        }

        public static async Task<List<EventLog>> RetrieveTodayEventLogs()
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    DateTime today = DateTime.Now.Date;
                    // Matches events whose stored date, with its time removed in SQL, equals
                    // today's local date; returns null on failure.
                    return await db.EventLogs.Where(r => DbFunctions.TruncateTime(r.DateOccurred) == today).ToListAsync();
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return null;
            }
        }
        
        public static async Task<List<EventLog>> RetrieveRecentEventsLogs(int count = 100)
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    // Raw SQL returning the newest count rows by descending EventID, so the list
                    // runs from latest to oldest. count = 0 gives an empty list. SQL Server
                    // rejects a negative count in TOP, which ends in null.
                    return await db.EventLogs.SqlQuery("SELECT TOP (" + count.ToString() + ") * FROM EventLog ORDER BY EventID DESC").ToListAsync();
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return null;
            }
        }

        public static async Task<List<EventLog>> Retrieve24HrsEventLogs()
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    // The span is 25 hours, not 24: called at 10:00, the window starts at 09:00
                    // the previous day. Unlike the week and today queries, this compares full
                    // timestamps, not truncated dates.
                    const double hourSpan = 24D + 1D;
                    DateTime since = DateTime.Now.AddHours(-hourSpan);
                    return await db.EventLogs.Where(a => a.DateOccurred >= since).ToListAsync();
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return null;
            }
        }

        public static async Task<bool> AddErrorLog(ErrorLog error)
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    // Overwrites any At value the caller set, changing the caller's object. No
                    // event is raised for errors. A null argument throws here, and the method
                    // returns false.
                    error.At = DateTime.Now;
                    db.ErrorLogs.Add(error);
                    if (await db.SaveChangesAsync() > 0)
                        return true;
                    return false;
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return false;
            }
        }
        #endregion


        #region Alarm Logs
        public static async Task<AlarmLog> InsertAlarmLog(int alarmType, string room, int tracker)
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    // The alarm starts unacknowledged, with an empty comment and no
                    // acknowledgement time; the acknowledge methods fill those fields later.
                    // alarmType and tracker are stored as given.
                    AlarmLog log = new AlarmLog
                    {
                        Room = room,
                        AlarmType = alarmType,
                        DateOccured = DateTime.Now,
                        IsAcknowledged = false,
                        Comment = "",
                        AcknowledgeOn = null,
                        Tracker = tracker
                    };

                    db.AlarmLogs.Add(log);
                    if (await db.SaveChangesAsync() > 0)
                    {
                        OnAlarmLog?.Invoke(log, new EventArgs());
                        return log;
                    }
                    else
                        return null;
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return null;
            }
        }

        public static async Task<AlarmLog> AcknowledgeAlarm(int alarmLogId, string comment)
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    // Returns the updated alarm, or null when the id is unknown, nothing was
                    // written or an error occurred. An alarm that is already acknowledged is
                    // updated again, and its comment and time are replaced.
                    AlarmLog log = await db.AlarmLogs.FirstOrDefaultAsync(x => x.AlarmID == alarmLogId);
                    if (log != null)
                    {
                        log.IsAcknowledged = true;
                        log.Comment = comment;
                        log.AcknowledgeOn = DateTime.Now;
                        if (await db.SaveChangesAsync() > 0)
                        {
                            OnAlarmLog?.Invoke(log, new EventArgs());
                            return log;
                        }
                    }

                    return null;
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return null;
            }
        }

        public static async Task<List<AlarmLog>> AcknowledgeAllAlarms(string comment)
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    // Loads only alarms not yet acknowledged. If there are none, the method
                    // returns null, not an empty list.
                    List<AlarmLog> logs = await db.AlarmLogs.Where(x => x.IsAcknowledged == false).ToListAsync();
                    if (logs != null && logs.Count > 0)
                    {
                        foreach (AlarmLog log in logs)
                        {
                            log.IsAcknowledged = true;
                            log.Comment = comment;
                            // DateTime.Now is read for each alarm, so alarms acknowledged in one
                            // call can carry slightly different times.
                            log.AcknowledgeOn = DateTime.Now;
                        }

                        if (await db.SaveChangesAsync() > 0)
                        {
                            // Two separate ToList copies are made, so the event handlers and the
                            // caller each get their own list holding the same alarm objects.
                            OnAlarmLog?.Invoke(logs.ToList(), new EventArgs());
                            return logs.ToList();
                        }
                    }

                    return null;
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return null;
            }
        }

        public static async Task<List<AlarmLog>> ListAllAlarmLogs(int count = 100)
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    // Returns at most count alarms, newest first by AlarmID. Failures give an
                    // empty list.
                    return await db.AlarmLogs.SqlQuery("SELECT TOP (" + count.ToString() + ") * FROM AlarmLog ORDER BY AlarmID DESC").ToListAsync();
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return new List<AlarmLog>();
            }
        }

        public static async Task<List<AlarmLog>> ListAllAlarmLogsByDate(DateTime date)
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    // Loads every alarm into memory and filters there, so the cost grows with the
                    // table. Only the date part of the argument is used, so any time of day
                    // selects the same day.
                    var logs = await db.AlarmLogs.ToListAsync();
                    return logs.FindAll(d => d.DateOccured.Date == date.Date);
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return new List<AlarmLog>();
            }
        }

        public static async Task<bool> DeleteAlarmLogs()
        {
            try
            {
                using (DynamicConciergeEventLogsEntities db = new DynamicConciergeEventLogsEntities())
                {
                    List<AlarmLog> logs = await db.AlarmLogs.ToListAsync();

                    db.AlarmLogs.RemoveRange(logs);
                    // EF deletes each loaded row. The save count is ignored, so an empty table
                    // still returns true, and only an exception gives false.
                    await db.SaveChangesAsync();
                    return true;
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return false;
            }
        }
        #endregion
    }
}

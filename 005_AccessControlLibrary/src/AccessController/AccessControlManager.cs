using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Data.Linq;
using VelraVia;
using System.Data.SqlClient;
using TimeZone = AccessControlLibrary.AccessController.TimeZone;

namespace AccessControlLibrary.AccessController
{
    public static partial class AccessControlManager
    {
        /// <summary>
        /// Default target is the local SQL Express instance. SetConnectionString replaces it only
        /// after a test connection succeeds.
        /// </summary>
        static SqlConnectionStringBuilder _ConnectionString = new SqlConnectionStringBuilder("data source=localhost\\SQLEXPRESS;initial catalog=AccessController;integrated security=True;");
        public static SqlConnectionStringBuilder ConnectionString
        {
            get { return _ConnectionString; }
            private set { _ConnectionString = value; }
        }

        /// <summary>
        /// Opens a connection with the given string and runs "SELECT 1". The stored connection
        /// string is replaced only when both the open and the query succeed. On any failure the
        /// previous string stays in use and the method returns false. A null or empty argument
        /// returns false without touching the database.
        /// </summary>
        internal async static Task<bool> SetConnectionString(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return false;
            }
            try
            {
                var testString = new SqlConnectionStringBuilder(connectionString);
                Console.WriteLine("Connecting to: {0}", testString.DataSource);
                using (var connection = new SqlConnection(testString.ConnectionString))
                {
                    string query = "SELECT 1";
                    Console.WriteLine("Executing: {0}", query);
                    SqlCommand command = new SqlCommand(query, connection);
                    await connection.OpenAsync();
                    Console.WriteLine("SQL Connection successful.");
                    await command.ExecuteScalarAsync();
                    Console.WriteLine("SQL Query execution successful.");
                    // A fresh builder is stored, so later edits to testString cannot change the
                    // shared value.
                    ConnectionString = new SqlConnectionStringBuilder(testString.ConnectionString);
                    return true;
                }
            }
            catch (Exception e)
            {
                Console.WriteLine("Failure: {0}", e.Message);
                return false;
            }
        }

        /// <summary>
        /// Every method in this class opens its own context through this type, so all of them
        /// follow the current ConnectionString.
        /// </summary>
        public class DynamicAccessControlDataClassesDataContext : AccessControlDataClassesDataContext
        {
            ///<summary>
            ///A constructor to allow connections to multiple databses with the same schema.
            ///</summary>
            public DynamicAccessControlDataClassesDataContext() 
            {
                // This writes InitialCatalog on the shared builder before copying it. Whatever
                // catalog was passed to SetConnectionString is always replaced by
                // "AccessController" the first time a context is built.
                if (ConnectionString != null && ConnectionString.ConnectionString != null)
                {
                    AccessControlManager.ConnectionString.InitialCatalog = "AccessController";
                    Connection.ConnectionString = _ConnectionString.ConnectionString;
                }
                else
                {
                    // With no connection string configured, every data method fails here, before
                    // any query runs.
                    throw new Exception("No ConnectionString for AccessController Database was provided!");
                }
            }
        }

        /// <summary>
        /// OnDoorChanged carries the changed Door as sender after an add or update. After a delete
        /// the sender is null, so handlers must handle a null sender.
        /// </summary>
        public static event EventHandler OnDoorChanged;
        public static event EventHandler OnUserEvent;
        /// <summary>
        /// The sender is a single CardSwipeEvent or a List of them, depending on which
        /// InsertCardSwipeEvent overload raised it. Handlers need to check its type.
        /// </summary>
        public static event EventHandler OnCardSwipeEvent;
        /// <summary>
        /// The sender is a single AlarmEvent or a List of them, depending on which InsertAlarmEvent
        /// overload raised it.
        /// </summary>
        public static event EventHandler OnAlarmEvent;

        /// <summary>
        /// One entry of the merged timeline. Exactly one of the two properties is set and the other
        /// stays null.
        /// </summary>
        public class RecentEvents
        {
            public AlarmEvent _AlarmEvent { get; set; }
            public CardSwipeEvent _CardSwipeEvent { get; set; }
        }

        //***************************************************** Events ********************************************************
        public static List<AccessControlLibrary.AccessController.EventType> ListEvents()
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            try
            {
                // ToList materialises the rows before the connection is closed below, so the
                // returned list does not need the context.
                List<AccessControlLibrary.AccessController.EventType> list = dbc.EventTypes.ToList();
                dbc.Connection.Close();
                return list;
            }
            catch (Exception ed)
            {
                dbc.Connection.Close();
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ed);
                // Callers receive a plain Exception that carries only the message. The original
                // exception, with its type and stack, is only in the log file.
                throw new Exception(ed.Message);
            }
        }

        /// <summary>
        /// Retrieves and organizes recent events from the access control system.
        /// </summary>
        /// <remarks>This method fetches alarm and card swipe events from the database, starting
        /// from today's date shifted by the specified number of days. The events are then combined into a single list, organized
        /// by their occurrence time. The method ensures that any database connection is properly closed after the
        /// operation, even in the event of an error.</remarks>
        /// <param name="days">The number of days added to today's date to get the start of the retrieval. If the value is 0, the method will retrieve events
        /// starting from today.</param>
        /// <returns>A list of RecentEvents objects representing the combined and organized alarm and card swipe events. If an
        /// error occurs, the method returns null.</returns>
        /// <exception cref="Exception">An exception is caught internally, and the method returns null if an error occurs.</exception>
        public static List<RecentEvents> RetrieveRecentEvents(int days)
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            try
            {
                //Specify an organized list
                List<RecentEvents> sortedEvents = new List<RecentEvents>();

                //create retrieval day
                DateTime _day = DateTime.Now.Date.AddDays(days);

                //retrieve alarm events for the day
                List<AlarmEvent> alarms = (from v in dbc.AlarmEvents
                                            where v.Time >= _day
                                            orderby v.Time
                                            select v).ToList();
                //retrieve card events for the day
                List<CardSwipeEvent> swipes = (from v in dbc.CardSwipeEvents
                                                where v.Time >= _day
                                                orderby v.Time
                                                select v).ToList();

                //create iteration to combine events into 1
                int limit = alarms.Count + swipes.Count;
                // a and s are cursors into alarms and swipes. Each pass of the loop takes exactly
                // one event, so after limit passes both lists are used up.
                int a = 0, s = 0;
                for (int i = 0; i < limit; i++)
                {
                    var entry = new RecentEvents();

                    //Add to list and increment accordingly
                    if (a != alarms.Count && s != swipes.Count)
                    {
                        // The comparison is strict, so when an alarm and a swipe share the same
                        // Time, the swipe comes first.
                        if(alarms[a].Time < swipes[s].Time)
                        {
                            entry._AlarmEvent = alarms[a];
                            a++;
                        }
                        else
                        {
                            entry._CardSwipeEvent = swipes[s];
                            s++;
                        }
                    }
                    else if(a != alarms.Count)
                    {
                        entry._AlarmEvent = alarms[a];
                        a++;
                    }
                    else
                    {
                        entry._CardSwipeEvent = swipes[s];
                        s++;
                    }

                    //add to list
                    sortedEvents.Add(entry);
                }

                dbc.Connection.Close();
                return sortedEvents;
            }
            catch
            {
                dbc.Connection.Close();
                // Any failure gives null rather than an empty list, so callers must check for
                // null.
                return null;
            }
        }

        /// <summary>
        /// Inserts a card swipe event into the database with the specified details.
        /// </summary>
        /// <remarks>This method inserts a new card swipe event into the database and triggers the
        /// OnCardSwipeEvent event upon successful insertion. If an error occurs during the operation, the method logs
        /// the error and returns null.</remarks>
        /// <param name="controllerId">The unique identifier of the controller associated with the card swipe event.</param>
        /// <param name="doorId">The unique identifier of the door where the card swipe event occurred.</param>
        /// <param name="cardNumber">The card number associated with the swipe event.</param>
        /// <param name="eventId">The unique identifier of the event type for the card swipe.</param>
        /// <param name="time">The timestamp indicating when the card swipe event occurred.</param>
        /// <returns>The <see cref="CardSwipeEvent"/> instance that was successfully inserted into the database, or <see
        /// langword="null"/> if the operation failed.</returns>
        public static CardSwipeEvent InsertCardSwipeEvent(int controllerId, int doorId, int cardNumber, int eventId, DateTime time)
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            try
            {
                var _event = new CardSwipeEvent { CardNumber = cardNumber, ControllerID = controllerId, DoorID = doorId, EventID = eventId, Time = time };

                // The event is raised only after SubmitChanges succeeds, so handlers never see a
                // row that failed to save. The identity key is filled in by then.
                dbc.CardSwipeEvents.InsertOnSubmit(_event);
                dbc.SubmitChanges();
                // An exception thrown by a handler is caught below, and the method then returns
                // null even though the row is already saved.
                OnCardSwipeEvent?.Invoke(_event, new EventArgs());
                dbc.Connection.Close();
                return _event;
            }
            catch (Exception ed)
            {
                dbc.Connection.Close();
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ed);
                return null;
            }
        }

        /// <summary>
        /// Inserts a list of card swipe events into the database and triggers the OnCardSwipeEvent event.
        /// </summary>
        /// <remarks>This method updates the database with the provided card swipe events and invokes
        /// the OnCardSwipeEvent event with the inserted events. If an error occurs during the operation, the method
        /// logs the error and returns null.</remarks>
        /// <param name="swipeEvents">A list of CardSwipeEvent objects representing the events to be inserted into the database. Each event must
        /// contain valid data for the database schema.</param>
        /// <returns>The list of CardSwipeEvent objects that were successfully inserted, or null if an error occurs during the
        /// operation.</returns>
        public static List<CardSwipeEvent> InsertCardSwipeEvent(List<CardSwipeEvent> swipeEvents)
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            try
            {
                // The whole list goes in one SubmitChanges. If any row fails, none of them are
                // reported and the method returns null.
                dbc.CardSwipeEvents.InsertAllOnSubmit(swipeEvents);
                dbc.SubmitChanges();
                // The sender is the list itself, not the individual events.
                OnCardSwipeEvent?.Invoke(swipeEvents, new EventArgs());
                dbc.Connection.Close();
                return swipeEvents;
            }
            catch (Exception ed)
            {
                dbc.Connection.Close();
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ed);
                return null;
            }
        }

        /// <summary>
        /// Retrieves a list of all card swipe events from the database.
        /// </summary>
        /// <remarks>This method connects to the database, retrieves all card swipe events, and ensures
        /// the database connection is closed after the operation is complete. Ensure the database connection is
        /// properly configured before calling this method.</remarks>
        /// <returns>A list of <see cref="CardSwipeEvent"/> objects representing all card swipe events stored in the database.
        /// Returns an empty list if no events are found.</returns>
        public static List<CardSwipeEvent> ListCardSwipeEvents()
        {
            using (var dbc = new DynamicAccessControlDataClassesDataContext())
            {
                var list = dbc.CardSwipeEvents.ToList();
                dbc.Connection.Close();
                return list;
            }
        }

        /// <summary>
        /// Retrieves a list of card swipe events that occurred on or after the calculated date.
        /// </summary>
        /// <remarks>This method queries the database for card swipe events recorded on or after the
        /// calculated date. Ensure the database connection is properly configured before calling this method.</remarks>
        /// <param name="days">The number of days added to today's date to get the earliest date for which card swipe events should be retrieved.
        /// Events with a timestamp equal to or later than this date will be included in the result.</param>
        /// <returns>A list of <see cref="CardSwipeEvent"/> objects representing the card swipe events recorded on or after the
        /// calculated date. The list will be empty if no events are found.</returns>
        public static List<CardSwipeEvent> ListCardSwipeEventsByDays(int days)
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            DateTime _day = DateTime.Now.Date.AddDays(days);
            // Same rule as RetrieveRecentEvents: the start is today's midnight plus days, and
            // events at exactly that instant are included.
            var list = (from v in dbc.CardSwipeEvents where v.Time >= _day select v).ToList();
            dbc.Connection.Close();
            return list;
        }

        /// <summary>
        /// Inserts an alarm event into the database with the specified details.
        /// </summary>
        /// <remarks>This method inserts a new alarm event into the database and triggers the
        /// OnAlarmEvent event upon successful insertion. If an error occurs during the operation, the method handles
        /// the exception and returns null.</remarks>
        /// <param name="controllerId">The unique identifier of the controller associated with the alarm event.</param>
        /// <param name="doorId">The unique identifier of the door associated with the alarm event. This parameter is optional and can be set
        /// to <see langword="null"/> if the alarm is not related to a specific door.</param>
        /// <param name="eventId">The unique identifier of the event type for the alarm.</param>
        /// <param name="time">The timestamp indicating when the alarm occurred.</param>
        /// <returns>The <see cref="AlarmEvent"/> instance that was successfully inserted into the database, or <see
        /// langword="null"/> if the operation failed.</returns>
        public static AlarmEvent InsertAlarmEvent(int controllerId, int? doorId, int eventId, DateTime time)
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            try
            {
                // DoorID may be null for alarms raised at controller level.
                var _event = new AlarmEvent { ControllerID = controllerId, DoorID = doorId, EventID = eventId, Time = time };

                dbc.AlarmEvents.InsertOnSubmit(_event);
                dbc.SubmitChanges();
                OnAlarmEvent?.Invoke(_event, new EventArgs());
                dbc.Connection.Close();
                return _event;
            }
            catch
            {
                dbc.Connection.Close();
                return null;
            }
        }

        public static List<AlarmEvent> InsertAlarmEvent(List<AlarmEvent> alarmEvents)
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            try
            {
                dbc.AlarmEvents.InsertAllOnSubmit(alarmEvents);
                dbc.SubmitChanges();
                // The sender is the list, matching the list overload of the card swipe insert.
                OnAlarmEvent?.Invoke(alarmEvents, new EventArgs());
                dbc.Connection.Close();
                return alarmEvents;
            }
            catch (Exception)
            {
                dbc.Connection.Close();
                return null;
            }
        }

        public static List<AlarmEvent> ListAlarmEvents()
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            var list = dbc.AlarmEvents.ToList();
            dbc.Connection.Close();
            return list;
        }

        /// <summary>
        /// Retrieves a list of alarm events that occurred on or after the calculated date.
        /// </summary>
        /// <remarks>This method queries the AlarmEvents table in the database to retrieve all events
        /// that occurred on or after the calculated day. Ensure that the database connection is properly configured
        /// before calling this method.</remarks>
        /// <param name="days">The number of days added to today's date to get the time from which to retrieve alarm events. Only events that occurred on or after this date will be
        /// included in the result.</param>
        /// <returns>A list of <see cref="AlarmEvent"/> objects representing the alarm events that occurred on or after the
        /// calculated day. The list will be empty if no events are found.</returns>
        public static List<AlarmEvent> ListAlarmEventsByDays(int days)
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            DateTime _day = DateTime.Now.Date.AddDays(days);

            // Same start rule as ListCardSwipeEventsByDays.
            var list = (from v in dbc.AlarmEvents where v.Time >= _day select v).ToList();
            dbc.Connection.Close();
            return list;
        }

        //***************************************************** Areas *********************************************************
        /// <summary>
        /// Adds a new area to the <see cref="Area"/> table in the database.
        /// </summary>
        /// <param name="description">The description of the area to be added. Cannot be <c>null</c> or empty.</param>
        /// <returns>An <see cref="Area"/> object representing the newly added area, including its <see cref="Area.AreaID"/>  and
        /// <see cref="Area.Description"/> properties.  Returns <c>null</c> if the operation fails (e.g., due to a database error).</returns>
        public static Area AddArea(string description)
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                var _Area = new Area { Description = description };
                dbc.Areas.InsertOnSubmit(_Area);
                dbc.SubmitChanges();
                // After SubmitChanges, AreaID holds the identity value generated by the database.
                return _Area;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Updates the description of an existing area in the database.
        /// </summary>
        /// <remarks>This method updates the <see cref="Area.Description"/> property of the database
        /// entity  corresponding to the provided <c>area.AreaID</c>. If the operation succeeds,  the method returns
        /// the updated database entity. If an error occurs (e.g., the database  entity is not found or a database
        /// error occurs), the method returns <see langword="null"/>.</remarks>
        /// <param name="area">The <see cref="Area"/> object containing the updated description and the ID of the area to update.</param>
        /// <returns>The updated <see cref="Area"/> object if the operation is successful; otherwise, <see langword="null"/>.</returns>
        public static Area UpdateArea(Area area)
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                var _Area = dbc.Areas.FirstOrDefault(x => x.AreaID == area.AreaID);
                // If no area has that ID, this dereference throws and the method returns null.
                _Area.Description = area.Description;
                dbc.SubmitChanges();
                return _Area;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes the specified area from the database and detaches any doors assigned to it.
        /// </summary>
        /// <remarks>This method removes the specified area from the database and updates any associated
        /// records. If the area has doors associated with it, the method will clear the association by setting the
        /// <c>AreaID</c> of those doors to <see langword="null"/>. If an exception occurs during the operation, the
        /// method will return <see langword="false"/>.</remarks>
        /// <param name="area">The area to delete. The <paramref name="area"/> must have a valid <c>AreaID</c> corresponding to an existing
        /// record in the database.</param>
        /// <returns><see langword="true"/> if the area was successfully deleted; otherwise, <see langword="false"/>.</returns>
        public static bool DeleteArea(Area area)
        {
            try
            {
                // The area row is deleted and its doors are detached in one SubmitChanges.
                var dbc = new DynamicAccessControlDataClassesDataContext();
                var _area = dbc.Areas.FirstOrDefault(x => x.AreaID == area.AreaID);
                dbc.Areas.DeleteOnSubmit(_area);

                // Doors are looked up by the caller's AreaID, not through the deleted entity.
                // ToList never returns null, so the null check always passes.
                var _doors = dbc.Doors.Where(x => x.AreaID == area.AreaID).ToList();
                if (_doors != null)
                {
                    for (int i = 0; i < _doors.Count; i++)
                    {
                        _doors[i].AreaID = null;
                    }
                    dbc.SubmitChanges();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Retrieves a list of all areas from the database.
        /// </summary>
        /// <remarks>This method queries the database for all defined areas and returns them as a list.
        /// Ensure that the database connection is properly configured before calling this method.</remarks>
        /// <returns>A list of <see cref="Area"/> objects representing all areas in the database. The list will be empty if no
        /// areas are found.</returns>
        public static List<Area> ListAreas()
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            return dbc.Areas.ToList();
        }

        //***************************************************** Controllers ******************************************************
        /// <summary>
        /// Adds a new controller to the database with the specified configuration.
        /// </summary>
        /// <remarks>This method ensures that no duplicate controllers with the same IP address are
        /// added. If a controller with the same IP address already exists, the method returns <see
        /// langword="null"/>.  Additionally, the method automatically creates a default set of doors for the newly
        /// added controller  based on the specified number of doors.</remarks>
        /// <param name="deviceName">The descriptive name of the controller. Cannot be null or empty.</param>
        /// <param name="network">The network endpoint (IP address and port) of the controller. This is used to uniquely identify the
        /// controller.</param>
        /// <param name="address">The address of the controller. This value is stored as an integer.</param>
        /// <param name="doorCount">The number of doors associated with the controller. Must be a positive integer.</param>
        /// <param name="serial">The serial number of the controller. Cannot be null or empty.</param>
        /// <returns>The newly added <see cref="Controller"/> object if the operation succeeds; otherwise, <see langword="null"/>
        /// if a controller with the same IP address already exists or an error occurs.</returns>
        public static Controller AddController(string deviceName, IPEndPoint network, byte address, int doorCount, string serial, int? group = default(int?), int? fireTime = default(int?), int? alarmTime = default(int?), int? duress = default(int?), bool? interlockingDoors = default(bool?))
        {
            try
            {
                // Uniqueness is by IP address only. The port is not compared, so two controllers
                // on one IP with different ports are still rejected.
                var controllers = ListControllers();
                for (int i = 0; i < controllers.Count; i++)
                {
                    // A duplicate IP returns null, the same result as a database error. Callers
                    // cannot tell the two apart.
                    if (network.Address.ToString() == controllers[i].IpAddress) { return null; /* already being used */ }
                }
                var dbc = new DynamicAccessControlDataClassesDataContext();
                // New controllers always start enabled and disconnected; FireTime, AlarmTime,
                // Duress and interlocking not given are 99, 10, 1234 and off.
                var _controller = new Controller
                {
                    Description = deviceName,
                    SerialNumber = serial,
                    Enabled = true,
                    isConnected = false,
                    IpAddress = network.Address.ToString(),
                    Port = network.Port,
                    Address = address,
                    NumberOfDoors = doorCount,
                    FireTime = fireTime ?? 99,
                    AlarmTime = alarmTime ?? 10,
                    Duress = duress ?? 1234,
                    InterlockingDoors = interlockingDoors == true ? 1 : 0,
                };
                dbc.Controllers.InsertOnSubmit(_controller);
                // The controller must be saved first. Its generated ControllerID is needed for the
                // doors, and AddDoor reads this controller back to size its time zones.
                dbc.SubmitChanges();

                if (_controller.ControllerID > 0)
                {
                    // Add Doors
                    for (int i = 1; i <= _controller.NumberOfDoors; i++)
                    {
                        // Each door is saved in its own context and submit. If one fails, the
                        // controller is still returned with fewer doors, because AddDoor returns
                        // null instead of throwing.
                        AddDoor(_controller.ControllerID, i);
                    }

                    // Default Time Zones are created at the door level
                }
                return _controller;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Updates an existing controller in the database with the specified details.
        /// </summary>
        /// <remarks>This method updates the properties of the controller in the database and submits
        /// the changes. If the controller does not exist, the method returns <see langword="null"/>. If an exception
        /// occurs during the operation, the method catches the exception and returns <see
        /// langword="null"/>.</remarks>
        /// <param name="controller">The controller object containing updated information. The <see cref="Controller.ControllerID"/> property
        /// must match an existing controller in the database.</param>
        /// <returns>The updated <see cref="Controller"/> object if the operation is successful; otherwise, <see
        /// langword="null"/>.</returns>
        public static Controller UpdateController(Controller controller)
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                var _controller = dbc.Controllers.FirstOrDefault(x => x.ControllerID == controller.ControllerID);
                if (_controller != null)
                {
                    // The old door count is captured before it is overwritten, so a change in
                    // count can be detected after the submit.
                    int _doorCount = _controller.NumberOfDoors;
                    int newCount = controller.NumberOfDoors;

                    _controller.isConnected = controller.isConnected;
                    _controller.Description = controller.Description;
                    _controller.SerialNumber = controller.SerialNumber;
                    _controller.NumberOfDoors = controller.NumberOfDoors;
                    _controller.IpAddress = controller.IpAddress;
                    _controller.Port = controller.Port;
                    _controller.Enabled = controller.Enabled;
                    _controller.AlarmTime = controller.AlarmTime;
                    _controller.FireTime = controller.FireTime;
                    _controller.Duress = controller.Duress;
                    _controller.InterlockingDoors = controller.InterlockingDoors;

                    dbc.SubmitChanges();

                    // A change in door count rebuilds all doors from scratch. Every existing door
                    // is deleted along with its time zones, then doors 1..newCount are created
                    // with defaults, so any per-door settings and schedules are lost. An unchanged
                    // count leaves the doors as they are.
                    if(_doorCount != newCount)
                    {
                        var doors = ListDoorsByController(_controller.ControllerID);
                        for (int i = 0; i < doors.Count; i++)
                        {
                            DeleteDoor(doors[i].DoorID);
                        }
                        // AddDoor reads NumberOfDoors from the database, which already holds
                        // newCount after the submit above. The new doors therefore get time zone
                        // counts that match the new size.
                        for (int i = 1; i <= newCount; i++)
                        {
                            AddDoor(_controller.ControllerID, i);
                        }
                    }

                    return _controller;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Deletes a controller and its associated resources from the database.
        /// </summary>
        /// <remarks>This method removes the specified controller along with its associated doors, door
        /// accesses, and time zones from the database.  If the controller does not exist, the method returns <see
        /// langword="false"/>. Any exceptions encountered during the  operation will also result in the method
        /// returning <see langword="false"/>.</remarks>
        /// <param name="controllerId">The unique identifier of the controller to be deleted.</param>
        /// <returns><see langword="true"/> if the controller and its associated resources were successfully deleted;  otherwise,
        /// <see langword="false"/>.</returns>
        public static bool DeleteController(int controllerId)
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                var _controller = dbc.Controllers.FirstOrDefault(x => x.ControllerID == controllerId);

                // These queries are not run yet. They run when DeleteAllOnSubmit enumerates them,
                // inside the same context as the controller delete.
                var _doors = dbc.Doors.Where(x => x.ControllerID == controllerId);
                var _doorAccesses = dbc.DoorAccesses.Where(x => x.ControllerID == controllerId);
                var _timeZones = dbc.TimeZones.Where(x => x.ControllerID == controllerId);
                if (_controller != null)
                {
                    dbc.Controllers.DeleteOnSubmit(_controller);
                    dbc.Doors.DeleteAllOnSubmit(_doors);
                    dbc.DoorAccesses.DeleteAllOnSubmit(_doorAccesses);
                    dbc.TimeZones.DeleteAllOnSubmit(_timeZones);
                    // The controller, its doors, door accesses and time zones all go in one
                    // SubmitChanges. Card and user rows are not touched.
                    dbc.SubmitChanges();
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Retrieves a list of all controllers from the database.
        /// </summary>
        /// <remarks>This method queries the database for all controller records and returns them as a
        /// list.  Ensure that the database connection is properly configured  before calling this method.</remarks>
        /// <returns>A list of <see cref="Controller"/> objects representing all controllers in the database.  The list will be
        /// empty if no controllers are found.</returns>
        public static List<Controller> ListControllers()
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            return dbc.Controllers.ToList();
        }

        public static Controller FindControllerById(int controllerId)
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            return dbc.Controllers.FirstOrDefault(x => x.ControllerID == controllerId);
        }

        //******************************************************** Doors ***************************************************
        /// <summary>
        /// Adds a new door to the database for the specified controller.
        /// </summary>
        /// <remarks>If a door with the specified controller ID and door number already exists, the
        /// method will not add a duplicate and will return <see langword="null"/>. Additionally, this method
        /// automatically creates default time zones based on the number of doors  associated with the controller. The
        /// <c>OnDoorChanged</c> event is invoked upon successful addition of the door.</remarks>
        /// <param name="controllerId">The unique identifier of the controller to which the door belongs.</param>
        /// <param name="doorNumber">The unique number assigned to the door within the specified controller.</param>
        /// <returns>The newly created <see cref="Door"/> object if the operation succeeds; otherwise, <see langword="null"/>.</returns>
        public static Door AddDoor(int controllerId, int doorNumber)
        {
            try
            {
                // The duplicate check loads every door and compares controller and number in
                // memory. The same pair returns null, which AddController and UpdateController
                // ignore.
                var doors = ListDoors();
                for (int i = 0; i < doors.Count; i++)
                {
                    if (doors[i].ControllerID == controllerId && doors[i].DoorNumber == doorNumber) { return null; /* already being used */ }
                }
                var dbc = new DynamicAccessControlDataClassesDataContext();
                // Defaults for a new door: 5 for both OpenTime and OutTime, AlarmTime 10, active,
                // two-way, monitored, with no alarm outputs and no triggers.
                var _Door = new Door
                {
                    ControllerID = controllerId,
                    DoorNumber = doorNumber,
                    Description = "Door " + doorNumber.ToString(),
                    OpenTime = 5,
                    OutTime = 5,
                    AlarmIfOpen = false,
                    DoubleDirection = true,
                    AlarmOutputDoor = false,
                    AlarmOutputIfDoorOpenTooLong = false,
                    AlarmOutputInvalidCard = false,
                    AlarmOutputInvalidTime = false,
                    AlarmTime = 10,
                    Persons = 0,
                    DIR = 0,
                    LockState = false,
                    OpenState = 0x00,
                    Active = true,
                    EnableHttpTrigger = false,
                    HttpTrigger = "",
                    EnableRtspTrigger = false,
                    RtspTrigger = "",
                    SuppressTimezone = false,
                    DoorMonitoring = true
                };
                dbc.Doors.InsertOnSubmit(_Door);
                // The door must be saved before its time zones are made, because they need the
                // generated DoorID.
                dbc.SubmitChanges();

                //Default Time Zones are created at the door level
                //Add base at 24/7 and the others
                var _ctrl = FindControllerById(controllerId);
                // Controllers with more than 2 doors get 8 time zones per door, and those with 1
                // or 2 doors get 16. For example, a 4-door controller ends up with 32 time zone
                // rows, and a 2-door controller also gets 32.
                var _timeZoneCount = _ctrl.NumberOfDoors > 2 ? 8 : 16;
                // Index 0 becomes the enabled 24/7 zone. Higher indexes are disabled placeholders.
                for (int i = 0; i < _timeZoneCount; i++)
                {
                    AddTimeZone(_Door.ControllerID, _Door.DoorID, i);
                }
                // The event fires only after the door and all of its time zone attempts are done.
                // A failed time zone insert does not stop it, because AddTimeZone returns null.
                OnDoorChanged?.Invoke(_Door, new EventArgs());
                return _Door;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Copies every editable field onto the stored door, including AreaID, so a null AreaID on
        /// the input detaches the door from its area. ControllerID and DoorNumber are not changed.
        /// </summary>
        public static Door UpdateDoor(Door door)
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                var _Door = dbc.Doors.FirstOrDefault(x => x.DoorID == door.DoorID);
                if (_Door != null)
                {
                    _Door.AlarmIfOpen = door.AlarmIfOpen;
                    _Door.AlarmOutputDoor = door.AlarmOutputDoor;
                    _Door.AlarmOutputIfDoorOpenTooLong = door.AlarmOutputIfDoorOpenTooLong;
                    _Door.AlarmOutputInvalidCard = door.AlarmOutputInvalidCard;
                    _Door.AlarmOutputInvalidTime = door.AlarmOutputInvalidTime;
                    _Door.AlarmTime = door.AlarmTime;
                    _Door.Description = door.Description;
                    _Door.DIR = door.DIR;
                    _Door.DoubleDirection = door.DoubleDirection;
                    _Door.LockState = door.LockState;
                    _Door.OpenState = door.OpenState;
                    _Door.OpenTime = door.OpenTime;
                    _Door.OutTime = door.OutTime;
                    _Door.Persons = door.Persons;
                    _Door.AreaID = door.AreaID;
                    _Door.Active = door.Active;
                    _Door.EnableHttpTrigger = door.EnableHttpTrigger;
                    _Door.HttpTrigger = door.HttpTrigger;
                    _Door.EnableRtspTrigger = door.EnableRtspTrigger;
                    _Door.RtspTrigger = door.RtspTrigger;
                    _Door.SuppressTimezone = door.SuppressTimezone;
                    _Door.DoorMonitoring = door.DoorMonitoring;
                    dbc.SubmitChanges();
                    OnDoorChanged?.Invoke(_Door, new EventArgs());
                    return _Door;
                }
                return null;
            }
            catch(Exception ed)
            {
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ed);
                return null;
            }
        }

        /// <summary>
        /// Deletes the door and then each of its time zones, each time zone in its own context. A
        /// failure partway returns false with the door already gone.
        /// </summary>
        public static bool DeleteDoor(int doorId)
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                var _Door = dbc.Doors.FirstOrDefault(x => x.DoorID == doorId);
                if (_Door != null)
                {
                    dbc.Doors.DeleteOnSubmit(_Door);
                    dbc.SubmitChanges();
                    // _Door is detached from the database after the submit, but its DoorID is
                    // still readable in memory and is used to find its time zones.
                    var _timeZones = ListTimeZonesByDoor(_Door.DoorID);
                    for (int i = 0; i < _timeZones.Count; i++)
                    {
                        DeleteTimeZone(_timeZones[i].TimeZoneID);
                    }
                    // The sender is null because the door no longer exists.
                    OnDoorChanged?.Invoke(null, new EventArgs());
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public static List<Door> ListDoors()
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            return dbc.Doors.ToList();
        }

        public static List<Door> ListDoorsByController(int controllerId)
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            return (from v in dbc.Doors where v.ControllerID == controllerId select v).ToList();
        }

        public static List<Door> ListDoorsByArea(int areaId)
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            return (from v in dbc.Doors where v.AreaID == areaId select v).ToList();
        }

        //***************************************************** Time Zone ********************************************************
        public static TimeZone AddTimeZone(int controllerId, int doorId, int index)
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                var _timeZone = new TimeZone
                {
                    AntiPassBack = false,
                    ControllerID = controllerId,
                    DoorID = doorId,
                    Enabled = index == 0,
                    StartTime = index == 0 ? new System.TimeSpan(0, 0, 0) : new System.TimeSpan(12, 0, 0),
                    EndTime = new System.TimeSpan(23, 59, 0),
                    VerificationMode = 0x01, //card verification only
                    SelectedDays = 255, // weekdays and weekend
                    ValidDate = new DateTime(2099, 1, 1),
                    TimeZoneIndex = index + 1,
                    Description = index == 0 ? "24/7 Access" : "Access Schedule " + (index + 1).ToString(),
                };
                dbc.TimeZones.InsertOnSubmit(_timeZone);
                dbc.SubmitChanges();
                return _timeZone;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Updates an existing time zone entity in the database with the specified values.
        /// </summary>
        /// <remarks>This method updates the time zone entity in the database by matching its <see
        /// cref="TimeZone.TimeZoneID"/>  with the provided <paramref name="time"/> object. If no matching entity is
        /// found, the method returns <see  langword="null"/>. Any exceptions encountered during the operation will also
        /// result in a <see langword="null"/> return value.</remarks>
        /// <param name="time">The time zone object containing the updated values. The <paramref name="time"/> object must have a valid 
        /// <see cref="TimeZone.TimeZoneID"/> that matches an existing entity in the database.</param>
        /// <returns>The updated <see cref="TimeZone"/> entity if the operation succeeds; otherwise, <see langword="null"/>.</returns>
        public static TimeZone UpdateTimeZone(TimeZone time)
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                // The match is on TimeZoneID only. ControllerID, DoorID and TimeZoneIndex are kept
                // from the stored row.
                var _timeZone = dbc.TimeZones.FirstOrDefault(x => x.TimeZoneID == time.TimeZoneID);
                if (_timeZone != null)
                {
                    _timeZone.AntiPassBack = time.AntiPassBack;
                    _timeZone.Description = time.Description;
                    _timeZone.Enabled = time.Enabled;
                    _timeZone.StartTime = time.StartTime;
                    _timeZone.EndTime = time.EndTime;
                    _timeZone.SelectedDays = time.SelectedDays;
                    _timeZone.VerificationMode = time.VerificationMode;
                    _timeZone.ValidDate = time.ValidDate;
                    dbc.SubmitChanges();
                    return _timeZone;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        public static bool DeleteTimeZone(int timezoneId)
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                var _timeZone = dbc.TimeZones.FirstOrDefault(x => x.TimeZoneID == timezoneId);
                if (_timeZone != null)
                {
                    dbc.TimeZones.DeleteOnSubmit(_timeZone);
                    dbc.SubmitChanges();
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public static List<TimeZone> ListTimeZonesByDoor(int doorId)
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            return (from v in dbc.TimeZones where v.DoorID == doorId select v).ToList();
        }

        public static List<TimeZone> ListTimeZones()
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            return dbc.TimeZones.ToList();
        }


        //********************************************* User Access *************************************************
        /// <summary>
        /// Adds a new user access record to the database  with the current timestamp as the creation date.
        /// </summary>
        /// <remarks>This method inserts the provided <see cref="UserAccess"/> object into the database
        /// and  sets its <see cref="UserAccess.DateCreated"/> property to the current date and time. If the  operation
        /// is successful, the method returns the same <see cref="UserAccess"/>  object. If an exception occurs, the
        /// method returns <see langword="null"/>.</remarks>
        /// <param name="access">The <see cref="UserAccess"/> object containing the access details to be added. The object must have a valid
        /// <see cref="UserAccess.UserID"/> and other required properties populated.</param>
        /// <returns>The <see cref="UserAccess"/> object that was successfully added to the database,  or <see langword="null"/>
        /// if the operation fails.</returns>
        public static UserAccess AddUserAccess(UserAccess access)
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                // DateCreated is always overwritten with the local current time, whatever the
                // caller set.
                access.DateCreated = DateTime.Now;
                dbc.UserAccesses.InsertOnSubmit(access);
                dbc.SubmitChanges();
                return access;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Looks the user up by UserID and copies the profile fields. DateCreated is left as it is.
        /// </summary>
        public static UserAccess UpdateUserAccess(UserAccess access)
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                var _access = dbc.UserAccesses.FirstOrDefault(x => x.UserID == access.UserID);
                if (_access != null)
                {
                    _access.Birthday = access.Birthday;
                    _access.Email = access.Email;
                    _access.Enabled = access.Enabled;
                    _access.Firstname = access.Firstname;
                    _access.Gender = access.Gender;
                    _access.PhoneNumber = access.PhoneNumber;
                    _access.Picture = access.Picture;
                    _access.PIN = access.PIN;
                    _access.ResidentID = access.ResidentID;
                    _access.Surname = access.Surname;
                    _access.UserCategoryID = access.UserCategoryID;
                    _access.VehiclePlate = access.VehiclePlate;
                    _access.AccessGroupID = access.AccessGroupID;
                    _access.LiftAccessGroupID = access.LiftAccessGroupID;
                    _access.CommunalAccessGroupID = access.CommunalAccessGroupID;
                    _access.AddressLine1 = access.AddressLine1;
                    _access.AddressLine2 = access.AddressLine2;
                    _access.AddressLine3 = access.AddressLine3;
                    _access.CityTown = access.CityTown;
                    _access.County = access.County;
                    _access.PostCode = access.PostCode;
                    dbc.SubmitChanges();

                    // Disabling a user also disables all of their cards, keeping each card's
                    // expiry date. Enabling a user again does not re-enable the cards.
                    if (_access.Enabled == false)
                    {
                        var cards = ListCardsByUser(_access.UserID);
                        for (int i = 0; i < cards.Count; i++)
                        {
                            // UpdateCard trims the expiry to its date part, so any time of day on
                            // the expiry is lost here.
                            UpdateCard(cards[i].CardID, false, cards[i].ExpiryDate);
                        }
                    }

                    return _access;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        public static bool DeleteUserAccess(int userId)
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                var _access = dbc.UserAccesses.FirstOrDefault(x => x.UserID == userId);
                if (_access != null)
                {
                    // Cards are deleted one by one, each in its own context, before the user row
                    // is deleted. If a later step fails, the method returns false with some cards
                    // already gone.
                    var _cards = ListCardsByUser(userId);
                    for (int i = 0; i < _cards.Count; i++)
                    {
                        DeleteCard(_cards[i].CardID);
                    }
                    dbc.UserAccesses.DeleteOnSubmit(_access);
                    dbc.SubmitChanges();
                    return true;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        public static List<UserAccess> ListUserAccess()
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            return (from v in dbc.UserAccesses select v).ToList();
        }

        public static List<UserAccess> ListUserAccessByCategory(int categoryId)
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            return (from v in dbc.UserAccesses where v.UserCategoryID == categoryId select v).ToList();
        }

        /// <summary>
        /// Finds the first card with this number and returns its owner. Returns null when no card
        /// matches or when the owner row is missing.
        /// </summary>
        public static UserAccess UserAccessByCard(int cardNumber)
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            var card = dbc.Cards.FirstOrDefault(x => x.CardNumber == cardNumber);
            if(card != null)
            {
                var dbc1 = new DynamicAccessControlDataClassesDataContext();
                return dbc1.UserAccesses.FirstOrDefault(x => x.UserID == card.UserID);
            }
            return null;
        }


        //******************************************************* User Category Access ****************************************************
        public static UserCategory AddUserCategory(string category)
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                var _category = new UserCategory { Category = category };
                dbc.UserCategories.InsertOnSubmit(_category);
                dbc.SubmitChanges();
                return _category;
            }
            catch
            {
                return null;
            }
        }

        public static UserCategory UpdateUserCategory(UserCategory category)
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                var _category = dbc.UserCategories.FirstOrDefault(x => x.UserCategoryID == category.UserCategoryID);
                // If no category has that ID, this throws and the method returns null.
                _category.Category = category.Category;
                dbc.SubmitChanges();

                return _category;
            }
            catch
            {
                return null;
            }
        }

        public static bool DeleteUserCategory(UserCategory category)
        {
            try
            {
                // The category is deleted and submitted first. Its users have UserCategoryID
                // cleared in a second submit, looked up by the caller's ID. Access groups that
                // point at the category are not changed.
                var dbc = new DynamicAccessControlDataClassesDataContext();
                var _category = dbc.UserCategories.FirstOrDefault(x => x.UserCategoryID == category.UserCategoryID);

                dbc.UserCategories.DeleteOnSubmit(_category);
                dbc.SubmitChanges();

                var _users = (from v in dbc.UserAccesses where v.UserCategoryID == category.UserCategoryID select v).ToList();
                if (_users != null)
                {
                    for (int i = 0; i < _users.Count; i++)
                    {
                        _users[i].UserCategoryID = null;
                    }
                    dbc.SubmitChanges();
                }
                return true;
            }
            catch
            {
                return false;
            }
        }

        public static List<UserCategory> ListUserCategory()
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            return (from v in dbc.UserCategories select v).ToList();
        }


        //******************************************************* Cards ****************************************************
        public static Card AddCard(int cardNumber, DateTime expiry, int userId, int cardType, int? accessGroupId = default(int?))
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                // Card numbers must be unique. The check loads all cards and compares in memory. A
                // duplicate returns null, the same as a database error.
                var cards = ListCards();
                for (int i = 0; i < cards.Count; i++)
                {
                    if (cardNumber == cards[i].CardNumber) { return null; /* Already being used */ }
                }
                var _Card = new Card
                {
                    CardType = cardType,
                    CardNumber = cardNumber,
                    UserID = userId,
                    IssueDate = DateTime.Now,
                    ExpiryDate = expiry,
                    Enabled = true,
                    AccessGroupID = accessGroupId
                };
                dbc.Cards.InsertOnSubmit(_Card);
                dbc.SubmitChanges();
                return _Card;
            }
            catch
            {
                return null;
            }
        }

        public static Card UpdateCard(int cardId, bool enabled, DateTime expiry)
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                var _Card = dbc.Cards.FirstOrDefault(x => x.CardID == cardId);
                _Card.Enabled = enabled;
                // Only the date part is kept. For example, 2030-05-01 17:45 is stored as
                // 2030-05-01 00:00.
                _Card.ExpiryDate = expiry.Date;
                dbc.SubmitChanges();
                return _Card;
            }
            catch
            {
                return null;
            }
        }

        public static Card UpdateCardAccess(int cardId, int? accessGroupId = default(int?))
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                var _Card = dbc.Cards.FirstOrDefault(x => x.CardID == cardId);
                // A null accessGroupId clears the card's access group.
                _Card.AccessGroupID = accessGroupId;
                dbc.SubmitChanges();
                return _Card;
            }
            catch
            {
                return null;
            }
        }

        public static bool DeleteCard(int cardId)
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                var _Card = dbc.Cards.FirstOrDefault(x => x.CardID == cardId);
                // A card ID that does not exist makes DeleteOnSubmit throw, so the method returns
                // false.
                dbc.Cards.DeleteOnSubmit(_Card);
                dbc.SubmitChanges();
                dbc.Connection.Close();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Deletes all cards associated with the specified user ID from the database.
        /// </summary>
        /// <param name="userId">The unique identifier of the user whose cards are to be deleted. Must be a valid user ID.</param>
        /// <returns><see langword="true"/> if the cards were successfully deleted; otherwise, <see langword="false"/>.</returns>
        public static bool DeleteCardsByUser(int userId)
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                // Every card of the user is deleted in one SubmitChanges. A user with no cards
                // still returns true.
                var _Cards = (from v in dbc.Cards where v.UserID == userId select v);
                dbc.Cards.DeleteAllOnSubmit(_Cards);
                dbc.SubmitChanges();
                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Retrieves a list of all cards from the database.
        /// </summary>
        /// <remarks>This method queries the database for all card records and returns them as a
        /// list.</remarks>
        /// <returns>A list of <see cref="Card"/> objects representing all cards in the database.</returns>
        public static List<Card> ListCards()
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            return (from v in dbc.Cards select v).ToList();
        }

        /// <summary>
        /// Retrieves a list of cards associated with the specified user.
        /// </summary>
        /// <remarks>This method queries the database for cards that belong to the specified user. Ensure
        /// that the <paramref name="userId"/> provided corresponds to an existing user in the system.</remarks>
        /// <param name="userId">The unique identifier of the user whose cards are to be retrieved.</param>
        /// <returns>A list of <see cref="Card"/> objects associated with the specified user ID. If no cards are found, the list
        /// will be empty.</returns>
        public static List<Card> ListCardsByUser(int userId)
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            return (from v in dbc.Cards where v.UserID == userId select v).ToList();
        }

        //******************************************************** Access Groups ***************************************************
        public static AccessGroup AddAccessGroup(AccessGroup group)
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                // The caller's object is inserted as it is. After the submit its AccessGroupID
                // holds the generated key.
                dbc.AccessGroups.InsertOnSubmit(group);
                dbc.SubmitChanges();
                return group;
            }
            catch
            {
                return null;
            }
        }

        public static AccessGroup UpdateAccessGroup(AccessGroup group)
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                var _group = dbc.AccessGroups.FirstOrDefault(x => x.AccessGroupID == group.AccessGroupID);
                // Only the Group field is updated. The caller's object is returned, not the stored
                // entity.
                _group.Group = group.Group;
                dbc.SubmitChanges();
                return group;
            }
            catch
            {
                return null;
            }
        }

        public static bool DeleteAccessGroup(int groupId)
        {
            try
            {
                using (var dbc = new DynamicAccessControlDataClassesDataContext())
                {
                    // The group and its door access rows are removed in one submit.
                    var _group = dbc.AccessGroups.FirstOrDefault(x => x.AccessGroupID == groupId);
                    if (_group != null)
                    {
                        dbc.AccessGroups.DeleteOnSubmit(_group);

                        var _doorAcc = (from v in dbc.DoorAccesses where v.AccessGroupID == _group.AccessGroupID select v).ToList();
                        if (_doorAcc != null)
                        {
                            dbc.DoorAccesses.DeleteAllOnSubmit(_doorAcc);
                            dbc.SubmitChanges();
                        }
                        return true;
                    }
                    return false;
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }

        public static List<AccessGroup> ListAccessGroups()
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            return (from v in dbc.AccessGroups select v).ToList();
        }

        public static List<AccessGroup> ListAccessGroupsByCategory(int userCategoryId)
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            return (from v in dbc.AccessGroups where v.UserCategoryID == userCategoryId select v).ToList();
        }


        //******************************************************** Door Access ***************************************************
        /// <summary>
        /// Updates the access level for a specific controller and access group in the database.
        /// </summary>
        /// <remarks>If no existing door access record is found for the specified controller  and access
        /// group, a new record is created. If an exception occurs during the operation, the method  logs the error and
        /// returns <see langword="false"/>.</remarks>
        /// <param name="accessGroupId">The unique identifier of the access group to update. Must correspond to an existing access group.</param>
        /// <param name="controllerId">The unique identifier of the controller associated with the access group. Must correspond to an existing
        /// controller.</param>
        /// <param name="accessLevel">The new access level to assign, represented as a binary value. Must be a valid access level.</param>
        /// <returns><see langword="true"/> if the access level was successfully updated or created; otherwise, <see
        /// langword="false"/>.</returns>
        public static bool UpdateDoorAccess(int accessGroupId, int controllerId, Binary accessLevel)
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                // There is at most one DoorAccess row per pair of controller and access group.
                // This method keeps it that way by updating the existing row instead of adding a
                // second one.
                var _access = dbc.DoorAccesses.FirstOrDefault(x => x.ControllerID == controllerId && x.AccessGroupID == accessGroupId);
                if (_access == null)
                {
                    dbc.DoorAccesses.InsertOnSubmit(new DoorAccess { AccessGroupID = accessGroupId, ControllerID = controllerId, AccessLevel = accessLevel });
                    dbc.SubmitChanges();
                }
                else if(_access.AccessLevel != accessLevel)
                {
                    _access.AccessLevel = accessLevel;
                    dbc.SubmitChanges();
                }

                return true;
            }
            catch(Exception ed)
            {
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ed);
                return false;
            }
        }

        /// <summary>
        /// Inserts the given rows for the controller in one submit, each with its ControllerID set
        /// to controllerId.
        /// </summary>
        public static bool InsertDoorAccessByController(int controllerId, List<DoorAccess> access)
        {
            try
            {
                var dbc = new DynamicAccessControlDataClassesDataContext();
                access.ForEach(x => x.ControllerID = controllerId);
                dbc.DoorAccesses.InsertAllOnSubmit(access);
                dbc.SubmitChanges();
                return true;
            }
            catch (Exception ed)
            {
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ed);
                return false;
            }
        }

        public static List<DoorAccess> ListDoorAccessByController(int controllerId)
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            return (from v in dbc.DoorAccesses where v.ControllerID == controllerId select v).ToList();
        }

        public static List<DoorAccess> ListDoorAccessByGroup(int accessGroupId)
        {
            var access = new List<DoorAccess>();
            using (var dbc = new DynamicAccessControlDataClassesDataContext())
            {
                // The list is materialised before the context is disposed, so the result needs no
                // open connection.
                access = (from v in dbc.DoorAccesses where v.AccessGroupID == accessGroupId select v).ToList();
            }
            return access;
        }

        public static DoorAccess ListDoorAccessByGroupAndController(int accessGroupId, int controllerId)
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            // Returns null when the group has no access row for this controller.
            return dbc.DoorAccesses.FirstOrDefault(x => x.AccessGroupID == accessGroupId && x.ControllerID == controllerId);
        }

        /// <summary>
        /// Retrieves a list of all door access records from the database.
        /// </summary>
        /// <remarks>This method fetches all records from the <c>DoorAccess</c> table in the database. 
        /// Ensure that the database connection is properly configured before calling this method.</remarks>
        /// <returns>A list of <see cref="DoorAccess"/> objects representing all door access records in the database.  Returns an
        /// empty list if no records are found.</returns>
        public static List<DoorAccess> ListDoorAccess()
        {
            var dbc = new DynamicAccessControlDataClassesDataContext();
            return (from v in dbc.DoorAccesses select v).ToList();
        }


        //********************************************************* Card and Pin Programming *************************************************
        /// <summary>
        /// Retrieves a list of cards eligible for programming asynchronously.
        /// </summary>
        /// <remarks>This method performs the card programming logic asynchronously and returns the
        /// results as a list. Ensure that the database connection is properly configured before calling this
        /// method.</remarks>
        /// <returns>A task representing the asynchronous operation. The task result contains a list of <see
        /// cref="CardsToProgram"/> objects representing the cards eligible for programming.  If no cards are eligible,
        /// the list will be empty.</returns>
        public static async Task<List<CardsToProgram>> CardProgramAsync()
        {
            // CardProgram runs on a thread pool thread so the caller's thread is not blocked by
            // the database work. Any exception it throws reaches the caller through the await.
            var cardsToProgram = new List<CardsToProgram>();
            await Task.Run(() =>
            {
                cardsToProgram = CardProgram();
            });
            return cardsToProgram;
        }

        //************************************************* User Classes ************************************************
        public class CardsToProgram
        {
            public string Name { get; set; }
            public int AccessGroupID { get; set; }
            public byte[] AccessLevel { get; set; }
            public int ControllerID { get; set; }
            public int CardNumber { get; set; }
            public string PIN {  get; set; }
            public DateTime ExpiryDate { get; set; }
        }
    }
}

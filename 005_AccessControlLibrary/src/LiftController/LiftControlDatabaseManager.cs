/*
 * Reads and writes the lift-controller database through Entity Framework: controllers, their time
 * zones, floors, event records, access groups and per-controller access levels. A shared static
 * SqlConnectionStringBuilder holds the target server. SetConnectionString replaces it only after a
 * test query succeeds, and every method opens its own short-lived DynamicLiftControllerEntities
 * context that reads it. Each context is disposed on return, so the entities handed back are
 * detached, and the Update methods therefore reload the row by ID and copy fields onto it. Adding
 * a controller triggers sixteen AddTimeZone calls and one AddFloor call per floor, and inserting
 * event records raises OnRecordEvent.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.Data.Entity;

namespace AccessControlLibrary.LiftController
{
    public static class LiftControlDatabaseManager
    {
        /// <summary>
        /// Context whose constructor swaps the connection taken from the named configuration entry
        /// for the shared builder's string, so the server can be chosen at run time through
        /// SetConnectionString.
        /// </summary>
        public class DynamicLiftControllerEntities : LiftControllerEntities
        {
            /// <summary>
            /// Throws when the shared builder or its string is null, so no context is created
            /// without a target server.
            /// </summary>
            public DynamicLiftControllerEntities()
            {
                if (ConnectionString != null && ConnectionString.ConnectionString != null)
                {
                    // Writes into the shared static builder itself, not a copy. Whatever catalog
                    // SetConnectionString stored is replaced with LiftController the first time
                    // any context is built, and later reads of ConnectionString see the changed
                    // value.
                    _ConnectionString.InitialCatalog = "LiftController";
                    // Allows several result sets to be open on one connection at the same time.
                    _ConnectionString.MultipleActiveResultSets = true;
                    // Applied in the constructor, before the context opens its connection, so
                    // every query this context runs goes to the shared target.
                    Database.Connection.ConnectionString = _ConnectionString.ConnectionString;
                }
                else
                    throw new Exception("No ConnectionString for LiftController Database was provided!");
            }
        }

        /// <summary>
        /// Default target is a local SQL Server Express instance with integrated security. It is
        /// used until SetConnectionString succeeds.
        /// </summary>
        private static SqlConnectionStringBuilder _ConnectionString = new SqlConnectionStringBuilder(@"data source=localhost\sqlexpress;initial catalog=LiftController;integrated security=True;MultipleActiveResultSets=True;App=EntityFramework");

        /// <summary>
        /// Returns the live builder rather than a copy, so callers see the catalog and
        /// MultipleActiveResultSets values that the context constructor forces in.
        /// </summary>
        public static SqlConnectionStringBuilder ConnectionString
        {
            get
            {
                return _ConnectionString;
            }
            private set
            {
                _ConnectionString = value;
            }
        }

        /// <summary>
        /// Validates a candidate string by opening a connection and running SELECT 1, and the
        /// string becomes the shared target only if both steps succeed. It returns false for null
        /// or empty input, a malformed string, an unreachable server or a failed query, and in each
        /// of those cases the previous target stays in place. Progress and any failure message are
        /// written to the console.
        /// </summary>
        public static async Task<bool> SetConnectionString(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return false;
            }

            try
            {
                // The builder constructor throws on an invalid keyword or malformed pair, and that
                // exception is handled by the catch below.
                SqlConnectionStringBuilder testString = new SqlConnectionStringBuilder(connectionString);
                Console.WriteLine("Connecting to: {0}", testString.DataSource);

                using (SqlConnection connection = new SqlConnection(testString.ConnectionString))
                {
                    string query = "SELECT 1";
                    Console.WriteLine("Executing: {0}", query);
                    SqlCommand command = new SqlCommand(query, connection);

                    // Opening the connection proves that the server is reachable and accepts the
                    // login.
                    await connection.OpenAsync();
                    Console.WriteLine("SQL Connection successful.");

                    // A full query round trip, so success means the connection can actually
                    // execute commands and not only open.
                    await command.ExecuteScalarAsync();
                    Console.WriteLine("SQL Query execution successful.");

                    // Reached only after both awaits succeed, so a failure above never changes the
                    // target used by later contexts.
                    _ConnectionString = new SqlConnectionStringBuilder(testString.ConnectionString);
                    return true;
                }
            }
            catch (Exception e)
            {
                // Only the message is logged, and the caller receives just false.
                Console.WriteLine("Failure: {0}", e.Message);
                return false;
            }
        }

        #region LiftController Management
        
        /// <summary>
        /// Loads every controller row, and no exception is caught here.
        /// </summary>
        public static async Task<List<LiftController>> GetLiftControllersAsync()
        {
            using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
            {
                return await db.LiftControllers.ToListAsync();
            }
        }

        /// <summary>
        /// Returns null when no controller has that ID.
        /// </summary>
        public static async Task<LiftController> GetLiftControllerAsync(int id)
        {
            using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
            {
                return await db.LiftControllers.FirstOrDefaultAsync(x => x.LiftControllerID == id);
            }
        }

        /// <summary>
        /// Add LiftController
        /// </summary>
        /// <param name="lift"></param>
        /// <returns></returns>
        public static async Task<LiftController> AddLiftControllerAsync(LiftController lift, int maxFloors)
        {
            // A null lift, or a save that writes no rows, returns null and creates no time zones
            // or floors.
            if(lift != null)
            {
                using(DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
                {
                    // A null connection flag is stored as false.
                    lift.isConnected = lift.isConnected ?? false;

                    db.LiftControllers.Add(lift);
                    // After the save, EF has written the generated LiftControllerID back into
                    // lift, and every child insert below needs it. Each AddTimeZone and AddFloor
                    // call opens its own context and returns null on failure. Those results are
                    // not checked, so lift is returned once its own row is saved. With maxFloors =
                    // 3 the floors are numbered 1, 2 and 3, and zero or a negative value adds
                    // none. Group is cast to byte, so a Group of 300 reaches the time zones as 44.
                    if(await db.SaveChangesAsync() > 0)
                    {
                        // Add Time Zones
                        for (int x = 0; x < 16; x++)
                            await AddTimeZone(lift.LiftControllerID, x, (byte)lift.Group);

                        // Add Floors
                        for (int x = 0; x < maxFloors; x++)
                            await AddFloor(lift.LiftControllerID, x + 1);

                        return lift;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Requires a positive ID. A null lift, an ID of 0 or less, or an ID with no stored row
        /// returns null. The method loads the stored row and copies the fields listed below onto
        /// it, so only those fields change and the ID stays as stored. It returns the tracked row,
        /// not the argument. There is no try block here, so database errors reach the caller.
        /// </summary>
        public static async Task<LiftController> UpdateLiftControllerAsync(LiftController lift)
        {
            if(lift != null && lift.LiftControllerID > 0)
            {
                using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
                {
                    var _lift = await db.LiftControllers.FirstOrDefaultAsync(x => x.LiftControllerID == lift.LiftControllerID);
                    if(_lift != null)
                    {
                        _lift.Address = lift.Address;
                        _lift.AlarmOut_InvalidCard = lift.AlarmOut_InvalidCard;
                        _lift.AlarmOut_InvalidTime = lift.AlarmOut_InvalidTime;
                        _lift.AlarmTime = lift.AlarmTime;
                        _lift.Description = lift.Description;
                        _lift.Direction = lift.Direction;
                        _lift.Direct = lift.Direct;
                        _lift.Duress = lift.Duress;
                        _lift.Enabled = lift.Enabled;
                        _lift.FirstFloorDelay = lift.FirstFloorDelay;
                        _lift.Gateway = lift.Gateway;
                        _lift.Group = lift.Group;
                        _lift.IpAddress = lift.IpAddress;
                        // A null connection flag becomes false here, the same as in
                        // AddLiftControllerAsync.
                        _lift.isConnected = lift.isConnected ?? false;
                        _lift.MAC = lift.MAC;
                        _lift.OpenTime = lift.OpenTime;
                        _lift.Port = lift.Port;
                        _lift.SerialNumber = lift.SerialNumber;
                        _lift.SubnetMask = lift.SubnetMask;

                        await db.SaveChangesAsync();

                        return _lift;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Deleting Lift Controller with all childs access and floors
        /// </summary>
        /// <param name="liftControllerId"></param>
        /// <returns></returns>
        public static async Task<bool> DeleteLiftController(int liftControllerId)
        {
            // Any exception, including one from the context constructor, the queries or the save,
            // is reported as false, the same result as an unknown ID.
            try
            {
                using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
                {
                    var lift = await db.LiftControllers.FirstOrDefaultAsync(x => x.LiftControllerID == liftControllerId);
                    if(lift != null)
                    {
                        // The controller and its rows go in one save, so none is left behind.
                        db.LiftControllers.Remove(lift);

                        // Child rows are matched only by controller ID. They are loaded so they
                        // can be marked for removal alongside the controller.
                        var access = await db.LiftAccesses.Where(x => x.LiftControllerID == liftControllerId).ToListAsync();
                        db.LiftAccesses.RemoveRange(access);

                        var timeZones = await db.TimeZones.Where(x => x.LiftControllerID == liftControllerId).ToListAsync();
                        db.TimeZones.RemoveRange(timeZones);

                        var floors = await db.Floors.Where(x => x.LiftControllerID == liftControllerId).ToListAsync();
                        db.Floors.RemoveRange(floors);
                        await db.SaveChangesAsync();

                        return true;
                    }
                    else
                        return false;
                }
            }
            catch
            {
                return false;
            }
        }

        #endregion

        #region TimeZones Management

        /// <summary>
        /// Creates one schedule row for a controller. The index is zero-based and stored one
        /// higher, so index 0 becomes TimeZoneIndex 1 with the description "Access Schedule 1".
        /// Only index 0 is enabled and starts at midnight. The others start at noon and are
        /// disabled, and every row ends at 23:59. The group defaults to 1, and any exception yields
        /// null.
        /// </summary>
        public static async Task<TimeZone> AddTimeZone(int liftControllerId, int index, byte group = 1)
        {
            try
            {
                using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
                {
                    TimeZone zone = new TimeZone
                    {
                        Group = group,
                        LiftControllerID = liftControllerId,
                        Enabled = index == 0,
                        StartTime = index == 0 ? new TimeSpan(0, 0, 0) : new TimeSpan(12, 0, 0),
                        EndTime = new TimeSpan(23, 59, 00),
                        VerificationMode = 9,
                        SelectedDays = 0xFF,
                        ValidDate = new DateTime(2099, 1, 1),
                        TimeZoneIndex = index + 1,
                        Description = $"Access Schedule {index + 1}"
                    };

                    db.TimeZones.Add(zone);
                    await db.SaveChangesAsync();

                    return zone;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Matches by TimeZoneID and copies the editable fields, while LiftControllerID and
        /// TimeZoneIndex stay as stored. It returns the tracked row, or null when the ID is unknown
        /// or anything throws.
        /// </summary>
        public static async Task<TimeZone> UpdateTimeZone(TimeZone zone)
        {
            try
            {
                using(DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
                {
                    var _zone = await db.TimeZones.FirstOrDefaultAsync(x => x.TimeZoneID == zone.TimeZoneID);
                    if(_zone != null)
                    {
                        _zone.Group = zone.Group;
                        _zone.Description = zone.Description;
                        _zone.Enabled = zone.Enabled;
                        _zone.StartTime = zone.StartTime;
                        _zone.EndTime = zone.EndTime;
                        _zone.SelectedDays = zone.SelectedDays;
                        _zone.VerificationMode = zone.VerificationMode;
                        _zone.ValidDate = zone.ValidDate;

                        await db.SaveChangesAsync();

                        return _zone;
                    }
                    else
                        return null;
                }
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Returns true only when the row existed and the save completed. An unknown ID or any
        /// exception gives false.
        /// </summary>
        public static async Task<bool> DeleteTimeZone(int timezoneId)
        {
            try
            {
                using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
                {
                    var zone = await db.TimeZones.FirstOrDefaultAsync(x => x.TimeZoneID == timezoneId);
                    if(zone != null)
                    {
                        db.TimeZones.Remove(zone);
                        await db.SaveChangesAsync();

                        return true;
                    }
                    return false;
                }
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// An unknown controller ID yields an empty list, and errors are not caught.
        /// </summary>
        public static async Task<List<TimeZone>> GetTimezonesAsync(int liftControllerId)
        {
            using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
            {
                return await db.TimeZones.Where(item => item.LiftControllerID == liftControllerId).ToListAsync();
            }
        }

        #endregion

        #region Floors Management

        /// <summary>
        /// Adds one active floor unless that controller already has the same floor number, in which
        /// case it returns null. The duplicate check calls GetFloors, which opens a second context,
        /// loads every floor of every controller and scans them in memory. Null is also returned
        /// when the save writes nothing or any exception occurs.
        /// </summary>
        public static async Task<Floor> AddFloor(int liftControllerId, int floorNumber)
        {
            try
            {
                using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
                {
                    var foundFloors = await GetFloors();
                    for(int x = 0; x < foundFloors.Count; x++)
                    {
                        if (foundFloors[x].LiftControllerID == liftControllerId && foundFloors[x].FloorNumber == floorNumber)
                            return null;
                    }

                    // The description is derived from the number, so floor 4 is stored as "Floor
                    // 4".
                    Floor floor = new Floor
                    {
                        LiftControllerID = liftControllerId,
                        FloorNumber = floorNumber,
                        Description = $"Floor {floorNumber}",
                        Active = true
                    };

                    db.Floors.Add(floor);

                    if(await db.SaveChangesAsync() > 0)
                        return floor;
                }
                return null;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Copies only Description and Active onto the stored row found by FloorID, so the floor
        /// number and controller stay unchanged. It returns the argument object rather than the
        /// tracked row, and returns null when the ID is unknown or anything throws.
        /// </summary>
        public static async Task<Floor> UpdateFloor(Floor floor)
        {
            try
            {
                using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
                {
                    var _floor = await db.Floors.FirstOrDefaultAsync(x => x.FloorID == floor.FloorID);
                    if(_floor != null)
                    {
                        _floor.Description = floor.Description;
                        _floor.Active = floor.Active;

                        await db.SaveChangesAsync();

                        return floor;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Uses a synchronous lookup before the asynchronous save. Returns true only when the floor
        /// existed and the save removed at least one row, and every other outcome gives false.
        /// </summary>
        public static async Task<bool> DeleteFloor(int floorId)
        {
            try
            {
                using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
                {
                    var floor = db.Floors.FirstOrDefault(x => x.FloorID == floorId);
                    if(floor != null)
                    {
                        db.Floors.Remove(floor);
                        if (await db.SaveChangesAsync() > 0)
                            return true;
                    }
                    else
                        return false;
                }
                return false;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Returns every floor of every controller. AddFloor relies on it for its duplicate check.
        /// </summary>
        public static async Task<List<Floor>> GetFloors()
        {
            using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
            {
                return await db.Floors.ToListAsync();
            }
        }

        /// <summary>
        /// An unknown controller ID yields an empty list.
        /// </summary>
        public static async Task<List<Floor>> GetFloorsByLiftController(int liftControllerId)
        {
            using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
            {
                return await db.Floors.Where(x => x.LiftControllerID == liftControllerId).ToListAsync();
            }
        }

        #endregion

        #region EventRecords Management

        /// <summary>
        /// Raised after event records are saved. The sender depends on the overload: a single
        /// EventRecord from the per-record insert, or the whole List&lt;EventRecord&gt; from the
        /// batch insert, so handlers must check its type. The EventArgs carries no data.
        /// </summary>
        public static event EventHandler OnRecordEvent;

        /// <summary>
        /// Saves one record and then raises OnRecordEvent. The handlers run inside the try block,
        /// so an exception thrown by a handler is caught and the method returns null even though
        /// the row is already saved.
        /// </summary>
        public static async Task<EventRecord> InsertRecordEvent(int liftControllerId, int floorId, int cardNumber, int eventId, DateTime time)
        {
            try
            {
                using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
                {
                    EventRecord _event = new EventRecord
                    {
                        CardNumber = cardNumber,
                        LiftControllerID = liftControllerId,
                        FloorID = floorId,
                        EventID = eventId,
                        Time = time
                    };

                    db.EventRecords.Add(_event);
                    await db.SaveChangesAsync();

                    OnRecordEvent?.Invoke(_event, new EventArgs());

                    return _event;
                }
            }
            catch (Exception e)
            {
                return null;
            }
        }

        /// <summary>
        /// Saves the whole batch with one SaveChanges call. An empty list writes nothing, so no
        /// event is raised and null is returned. A null list or any failure also gives null.
        /// </summary>
        public static async Task<List<EventRecord>> InsertRecordEvent(List<EventRecord> events)
        {
            try
            {
                using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
                {
                    db.EventRecords.AddRange(events);
                    if(await db.SaveChangesAsync() > 0)
                    {

                        OnRecordEvent?.Invoke(events, new EventArgs());
                        return events;
                    }
                }
            }
            catch (Exception e)
            {
            }
            return null;
        }

        /// <summary>
        /// Loads the entire event table, with no filter or paging.
        /// </summary>
        public static async Task<List<EventRecord>> GetRecordEvents()
        {
            using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
            {
                return await db.EventRecords.ToListAsync();
            }
        }

        /// <summary>
        /// Keeps records timed at or after local midnight of today shifted by the given number of
        /// days. With days = -7, it returns everything since midnight seven days ago. With 0, it
        /// returns everything since midnight today. A positive value sets the cutoff at a future
        /// midnight.
        /// </summary>
        public static async Task<List<EventRecord>> GetRecordEventsByDays(int days)
        {
            using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
            {
                DateTime _day = DateTime.Now.Date.AddDays(days);
                return await db.EventRecords.Where(r => r.Time >= _day).ToListAsync();
            }
        }

        #endregion

        #region LiftAccessGroup Management

        /// <summary>
        /// Inserts the group as given and returns the same object after the save, or null on any
        /// exception.
        /// </summary>
        public static async Task<LiftAccessGroup> AddLiftAccessGroup(LiftAccessGroup group)
        {
            try
            {
                using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
                {
                    db.LiftAccessGroups.Add(group);
                    await db.SaveChangesAsync();

                    return group;
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Copies only the Group value onto the stored row and returns the argument, not the
        /// tracked row. An unknown ID or any exception gives null.
        /// </summary>
        public static async Task<LiftAccessGroup> UpdateLiftAccessGroup(LiftAccessGroup group)
        {
            try
            {
                using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
                {
                    var _group = await db.LiftAccessGroups.FirstOrDefaultAsync(x => x.LiftAccessGroupID == group.LiftAccessGroupID);
                    if(_group != null)
                    {
                        _group.Group = group.Group;
                        await db.SaveChangesAsync();
                        return group;
                    }
                    else
                        return null;
                }
            }
            catch(Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Removes the group with one save, then loads and removes its LiftAccess rows with a
        /// second save on the same context. If the second step throws, the method returns false
        /// even though the group is already removed.
        /// </summary>
        public static async Task<bool> DeleteLiftAccessGroup(int liftAccessGroupId)
        {
            try
            {
                using(DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
                {
                    var _group = await db.LiftAccessGroups.FirstOrDefaultAsync(x => x.LiftAccessGroupID == liftAccessGroupId);
                    if(_group != null)
                    {
                        db.LiftAccessGroups.Remove(_group);
                        await db.SaveChangesAsync();

                        // Filters by the removed group's ID, which the entity object still holds
                        // after the first save.
                        var _accesses = await db.LiftAccesses.Where(x => x.LiftAccessGroupID == _group.LiftAccessGroupID).ToListAsync();
                        db.LiftAccesses.RemoveRange(_accesses);
                        await db.SaveChangesAsync();

                        return true;
                    }
                    else
                        return false;
                }
            }
            catch(Exception ex)
            {
                return false;
            }
        }

        /// <summary>
        /// Unlike most of the getters here, this one catches errors and returns null instead of
        /// throwing, so callers must handle a null list.
        /// </summary>
        public static async Task<List<LiftAccessGroup>> GetLiftAccessGroups()
        {
            try
            {
                using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
                {
                    return await db.LiftAccessGroups.ToListAsync();
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        /// <summary>
        /// Filters on AccessGroupID, not on LiftAccessGroupID, and returns null on any exception.
        /// </summary>
        public static async Task<List<LiftAccessGroup>> GetLiftAccessGroupsByAccessGroup(int accessGroupId)
        {
            try
            {
                using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
                {
                    return await db.LiftAccessGroups.Where(x => x.AccessGroupID == accessGroupId).ToListAsync();
                }
            }
            catch (Exception ex)
            {
                return null;
            }
        }

        #endregion

        #region LiftAccess Management

        /// <summary>
        /// Upsert keyed by the controller and group pair. It creates the LiftAccess row when none
        /// exists and otherwise overwrites its AccessLevel with the array as passed. It returns
        /// true after either save and false on any exception.
        /// </summary>
        public static async Task<bool> UpdateLiftAccess(int liftAccessGroupId, int liftControllerId, byte[] accessLevel)
        {
            try
            {
                using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
                {
                    // Synchronous lookup on both IDs.
                    var _access = db.LiftAccesses.FirstOrDefault(x => x.LiftControllerID == liftControllerId && x.LiftAccessGroupID == liftAccessGroupId);
                    if(_access == null)
                    {
                        // Not Found
                        db.LiftAccesses.Add(new LiftAccess
                        {
                            LiftAccessGroupID = liftAccessGroupId,
                            LiftControllerID = liftControllerId,
                            AccessLevel = accessLevel
                        });
                        await db.SaveChangesAsync();
                    }
                    else
                    {
                        _access.AccessLevel = accessLevel;
                        await db.SaveChangesAsync();
                    }
                    return true;
                }
            }
            catch (Exception e)
            {
                return false;
            }
        }

        /// <summary>
        /// An unknown controller ID yields an empty list, and errors are not caught.
        /// </summary>
        public static async Task<List<LiftAccess>> GetLiftAccessByController(int liftControllerId)
        {
            using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
            {
                return await db.LiftAccesses.Where(x => x.LiftControllerID == liftControllerId).ToListAsync();
            }
        }
        /// <summary>
        /// An unknown group ID yields an empty list.
        /// </summary>
        public static async Task<List<LiftAccess>> GetLiftAccessByGroup(int liftAccessGroupId)
        {
            using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
            {
                return await db.LiftAccesses.Where(x => x.LiftAccessGroupID == liftAccessGroupId).ToListAsync();
            }
        }

        /// <summary>
        /// Returns null when that pair has no row.
        /// </summary>
        public static async Task<LiftAccess> GetLiftAccessByGroupAndController(int liftAccessGroupId, int liftControllerId)
        {
            using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
            {
                return await db.LiftAccesses.FirstOrDefaultAsync(x => x.LiftAccessGroupID == liftAccessGroupId && x.LiftControllerID == liftControllerId);
            }
        }

        /// <summary>
        /// Loads every access row of every controller.
        /// </summary>
        public static async Task<List<LiftAccess>> GetLiftAccess()
        {
            using (DynamicLiftControllerEntities db = new DynamicLiftControllerEntities())
            {
                return await db.LiftAccesses.ToListAsync();
            }
        }

        #endregion
    }
}

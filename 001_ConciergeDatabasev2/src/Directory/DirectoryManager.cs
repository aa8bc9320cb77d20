/*
 * Wraps the directory database in static async methods. SetConnectionString replaces the stored
 * builder only after a test query succeeds. Each data call then builds a
 * DynamicConciergeDirectoryEntities, which applies that builder to its own connection, does its
 * work inside one using block and disposes it. Reads return whole tables or, in ListResidentData,
 * join residents to their rooms, groups and network entries in memory. Writes report success as a
 * bool and log any exception through VelraVia.Helpers instead of throwing. The three resident
 * writers raise OnResidentChanged only after their using block has ended and every save has
 * succeeded.
 */
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace ConciergeDatabase.v2.Directory
{
    /// <summary>
    /// Static entry point for the directory database; like EventLogManager, every call opens its
    /// own short-lived context, so callers get detached objects.
    /// </summary>
    public static class DirectoryManager
    {
        /// <summary>
        /// Raised after a resident's entry changes, so the directory views reload.
        /// </summary>
        public static event EventHandler OnResidentChanged;

        /// <summary>
        /// Context that swaps the configured connection for the one held in ConnectionString.
        /// </summary>
        private class DynamicConciergeDirectoryEntities : ConciergeDirectoryEntities
        {
            /// <summary>
            /// The exception thrown when the builder is null happens inside each caller's try
            /// block. A list method then logs it and returns its error value, and a writer returns
            /// false.
            /// </summary>
            public DynamicConciergeDirectoryEntities() : base()
            {
                if (ConnectionString != null && ConnectionString.ConnectionString != null)
                {
                    // Forces the catalog and MARS onto the shared builder, as the other managers
                    // do.
                    _ConnectionString.InitialCatalog = "ConciergeDirectory";
                    // These two assignments write to the static builder itself. Once any context
                    // has been built, ConnectionString reports ConciergeDirectory with MARS on,
                    // whatever catalog the string given to SetConnectionString named.
                    _ConnectionString.MultipleActiveResultSets = true;
                    // The connection string is replaced here, before any query runs, so this
                    // context uses the stored server and not the one in its configured connection.
                    this.Database.Connection.ConnectionString = _ConnectionString.ConnectionString;
                }
                else
                    throw new Exception("No ConnectionString for ConciergeDirectory Database was provided!");
            }
        }


        // Connection string used for the directory database
        private static SqlConnectionStringBuilder _ConnectionString = new SqlConnectionStringBuilder("data source=localhost\\SQLEXPRESS;initial catalog=ConciergeDirectory;integrated security=True;MultipleActiveResultSets=True;App=EntityFramework");
        /// <summary>
        /// Outside code only reads this property; SetConnectionString assigns the backing field
        /// directly.
        /// </summary>
        public static SqlConnectionStringBuilder ConnectionString { get => _ConnectionString; private set => _ConnectionString = value; }


        /// <summary>
        /// Runs "SELECT 1" over the string and keeps it only when that succeeds.
        /// </summary>
        internal static async Task<bool> SetConnectionString(string connectionString)
        {
            // Null or empty input returns false at once and leaves the stored builder unchanged.
            if (string.IsNullOrEmpty(connectionString))
                return false;

            try
            {
                // A malformed string makes this constructor throw. The catch below turns that into
                // false, again leaving the stored builder as it was.
                SqlConnectionStringBuilder testString = new SqlConnectionStringBuilder(connectionString);

                Console.WriteLine("Connecting to: {0}", testString.DataSource);

                using (SqlConnection connection = new SqlConnection(testString.ConnectionString))
                {
                    string query = "SELECT 1";
                    Console.WriteLine("Executing: {0}", query);

                    SqlCommand command = new SqlCommand(query, connection);

                    // Both opening the connection and running the scalar query must succeed; a
                    // failure in either jumps to the catch before the assignment below.
                    await connection.OpenAsync();
                    Console.WriteLine("SQL Connection successful.");

                    await command.ExecuteScalarAsync();
                    Console.WriteLine("SQL Query execution successful.");

                    // This line is reached only after the query has run, so the stored builder is
                    // only ever replaced by a string that connected. A fresh builder is made from
                    // the tested text rather than keeping testString.
                    _ConnectionString = new SqlConnectionStringBuilder(testString.ConnectionString);
                    return true;
                }
            }
            catch (Exception eX)
            {
                // Failure is reported only on the console and through the false result, not to the
                // log file the data methods use.
                Console.WriteLine("Failure: {0}", eX.Message);
                return false;
            }
        }


        #region Residents
        /// <summary>
        /// Every resident with its Room (by RoomID), Group (by GroupID) and Network (by
        /// ResidentID); a missing one stays the empty entity ResidentData starts with. _tele gets
        /// the network's IP address and SIP extension and the room's number (site, then building,
        /// floor and room with two digits each, e.g. "1020304"). Null on error.
        /// </summary>
        public static async Task<List<ResidentData>> ListResidentData()
        {
            try
            {
                using (DynamicConciergeDirectoryEntities db = new DynamicConciergeDirectoryEntities())
                {
                    // Each of the four tables is read whole, one query per table however many
                    // residents there are, and the matching below runs in memory over these lists.
                    List<Resident> residents = await db.Residents.ToListAsync();
                    List<Room> rooms = await db.Rooms.ToListAsync();
                    List<Group> groups = await db.Groups.ToListAsync();
                    List<Network> networks = await db.Networks.ToListAsync();

                    List<ResidentData> data = new List<ResidentData>();
                    foreach (Resident resident in residents)
                    {
                        ResidentData entry = new ResidentData();
                        entry._resident = resident;
                        // The ?? keeps the entity the entry was created with when no row matches,
                        // so the lines below can read its properties without a null check.
                        entry._room = rooms.FirstOrDefault(x => x.RoomID == resident.RoomID) ?? entry._room;
                        entry._group = groups.FirstOrDefault(x => x.GroupID == resident.GroupID) ?? entry._group;
                        // Network rows are matched by their ResidentID column; if a resident has
                        // several network rows, the first one in the list is used.
                        entry._network = networks.FirstOrDefault(x => x.ResidentID == resident.ResidentID) ?? entry._network;

                        entry._tele._ipAddress = entry._network.IpAddress;
                        entry._tele._extensionNumbers = entry._network.SipExtention.ToString();
                        // Site is formatted with at least one digit and the other parts with at
                        // least two, so values above 99 lengthen the result. For example, site 2,
                        // building 115, floor 0 and room 7 give "2" + "115" + "00" + "07" =
                        // "21150007".
                        entry._tele._resNumbers = entry._room.SiteNumber.ToString("0") + entry._room.BuildingNumber.ToString("00") +
                                                  entry._room.FloorNumber.ToString("00") + entry._room.RoomNumber.ToString("00");
                        data.Add(entry);
                    }
                    return data;
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                // Unlike ListGroups and ListBuildings, failure here yields null, so a caller
                // looping over the result needs a null check.
                return null;
            }
        }
        #endregion


        #region Groups
        /// <summary>
        /// An empty list on error, so LoadDefaultsOnStartup and the groups window can still loop.
        /// </summary>
        public static async Task<List<Group>> ListGroups()
        {
            try
            {
                using (DynamicConciergeDirectoryEntities db = new DynamicConciergeDirectoryEntities())
                {
                    return await db.Groups.ToListAsync();
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return new List<Group>();
            }
        }

        public static async Task<bool> AddGroup(string group)
        {
            try
            {
                using (DynamicConciergeDirectoryEntities db = new DynamicConciergeDirectoryEntities())
                {
                    // No check for an existing group with the same name is made here.
                    db.Groups.Add(new Group { Groups = group });
                    // SaveChangesAsync returns the number of rows written, so any count above zero
                    // counts as added.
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

        /// <summary>
        /// Residents keep the removed GroupID and are listed with an empty group. False if the ID
        /// is unknown.
        /// </summary>
        public static async Task<bool> RemoveGroup(int groupId)
        {
            try
            {
                using (DynamicConciergeDirectoryEntities db = new DynamicConciergeDirectoryEntities())
                {
                    // The row is loaded first because Remove needs an entity that this context
                    // tracks; an unknown ID skips the write and returns false.
                    Group group = await db.Groups.FirstOrDefaultAsync(x => x.GroupID == groupId);
                    if (group != null)
                    {
                        db.Groups.Remove(group);
                        if (await db.SaveChangesAsync() > 0)
                            return true;
                        return false;
                    }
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


        #region Buildings
        /// <summary>
        /// An empty list on error.
        /// </summary>
        public static async Task<List<Building>> ListBuildings()
        {
            try
            {
                using (DynamicConciergeDirectoryEntities db = new DynamicConciergeDirectoryEntities())
                {
                    return await db.Buildings.ToListAsync();
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return new List<Building>();
            }
        }

        public static async Task<bool> AddBuilding(Building building)
        {
            try
            {
                using (DynamicConciergeDirectoryEntities db = new DynamicConciergeDirectoryEntities())
                {
                    db.Buildings.Add(building);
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

        /// <summary>
        /// Found by BuildingID, every address field overwritten; saving unchanged values writes no
        /// rows and so returns false, as EditCameraFeed does.
        /// </summary>
        public static async Task<bool> EditBuilding(Building building)
        {
            try
            {
                using (DynamicConciergeDirectoryEntities db = new DynamicConciergeDirectoryEntities())
                {
                    // Only the six address fields below are copied; any other property set on the
                    // passed building is ignored.
                    Building existing = await db.Buildings.FirstOrDefaultAsync(x => x.BuildingID == building.BuildingID);
                    if (existing != null)
                    {
                        existing.AddressLine1 = building.AddressLine1;
                        existing.AddressLine2 = building.AddressLine2;
                        existing.AddressLine3 = building.AddressLine3;
                        existing.AddressLine4 = building.AddressLine4;
                        existing.County = building.County;
                        existing.PostCode = building.PostCode;

                        if (await db.SaveChangesAsync() > 0)
                            return true;
                        return false;
                    }
                    return false;
                }
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return false;
            }
        }

        public static async Task<bool> RemoveBuilding(int buildingId)
        {
            try
            {
                using (DynamicConciergeDirectoryEntities db = new DynamicConciergeDirectoryEntities())
                {
                    // An unknown ID returns false without any write.
                    Building existing = await db.Buildings.FirstOrDefaultAsync(x => x.BuildingID == buildingId);
                    if (existing != null)
                    {
                        db.Buildings.Remove(existing);
                        if (await db.SaveChangesAsync() > 0)
                            return true;
                        return false;
                    }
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

        /// <summary>
        /// Adds the room, then the resident in it, then the resident's network entry when one is
        /// given.
        /// </summary>
        public static async Task<bool> AddResident(Resident resident, Room room, Network network)
        {
            try
            {
                using (DynamicConciergeDirectoryEntities db = new DynamicConciergeDirectoryEntities())
                {
                    // The room is saved on its own first, so that room.RoomID, read on the next
                    // line, holds the value the save gave it.
                    db.Rooms.Add(room);
                    await db.SaveChangesAsync();
                    resident.RoomID = room.RoomID;
                    db.Residents.Add(resident);
                    // The resident is likewise saved before the network row, so
                    // resident.ResidentID is set for it. Each save is separate, so if a later one
                    // fails, the rows saved before it stay in place and the method returns false.
                    await db.SaveChangesAsync();
                    if (network != null)
                    {
                        network.ResidentID = resident.ResidentID;
                        db.Networks.Add(network);
                        await db.SaveChangesAsync();
                    }
                }
                OnResidentChanged?.Invoke(null, EventArgs.Empty);
                return true;
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return false;
            }
        }

        /// <summary>
        /// Overwrites the resident, its room (added when new) and its network entry (added when
        /// new, left alone when none is given).
        /// </summary>
        public static async Task<bool> EditResident(Resident resident, Room room, Network network)
        {
            try
            {
                using (DynamicConciergeDirectoryEntities db = new DynamicConciergeDirectoryEntities())
                {
                    // An unknown ResidentID returns false before anything is written.
                    Resident existing = await db.Residents.FirstOrDefaultAsync(x => x.ResidentID == resident.ResidentID);
                    if (existing == null)
                        return false;

                    // A RoomID of 0 marks a new room, which is added and saved at once so its
                    // RoomID is set before the resident points to it. Otherwise the stored room is
                    // loaded and its scalar values are overwritten from the passed one; FirstAsync
                    // throws when that ID is missing, giving false.
                    if (room.RoomID == 0)
                    {
                        db.Rooms.Add(room);
                        await db.SaveChangesAsync();
                    }
                    else
                        db.Entry(await db.Rooms.FirstAsync(x => x.RoomID == room.RoomID)).CurrentValues.SetValues(room);
                    resident.RoomID = room.RoomID;
                    // SetValues copies every scalar property of the passed resident onto the
                    // tracked row, so fields the caller left at their defaults overwrite the
                    // stored values too.
                    db.Entry(existing).CurrentValues.SetValues(resident);

                    if (network != null)
                    {
                        network.ResidentID = resident.ResidentID;
                        // As with the room, a NetworkID of 0 means add; any other ID must already
                        // exist or FirstAsync throws and the method returns false.
                        if (network.NetworkID == 0)
                            db.Networks.Add(network);
                        else
                            db.Entry(await db.Networks.FirstAsync(x => x.NetworkID == network.NetworkID)).CurrentValues.SetValues(network);
                    }
                    // One save writes the resident, an existing room's changes and the network
                    // entry together. Unlike EditBuilding, the row count is not checked, so this
                    // returns true even when nothing changed.
                    await db.SaveChangesAsync();
                }
                OnResidentChanged?.Invoke(null, EventArgs.Empty);
                return true;
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return false;
            }
        }

        /// <summary>
        /// Removes the resident with its network entries, and its room when no other resident is
        /// in it.
        /// </summary>
        public static async Task<bool> RemoveResident(int residentId)
        {
            try
            {
                using (DynamicConciergeDirectoryEntities db = new DynamicConciergeDirectoryEntities())
                {
                    Resident existing = await db.Residents.FirstOrDefaultAsync(x => x.ResidentID == residentId);
                    if (existing == null)
                        return false;

                    // The matching network rows are queried here and only marked for deletion;
                    // nothing is deleted until the save below.
                    db.Networks.RemoveRange(db.Networks.Where(x => x.ResidentID == residentId));
                    db.Residents.Remove(existing);
                    // The resident's removal is not saved yet, so this database query would still
                    // find that resident and must exclude it by ID. The room goes only when no
                    // other resident shares its RoomID.
                    if (!await db.Residents.AnyAsync(x => x.RoomID == existing.RoomID && x.ResidentID != residentId))
                    {
                        Room room = await db.Rooms.FirstOrDefaultAsync(x => x.RoomID == existing.RoomID);
                        if (room != null)
                            db.Rooms.Remove(room);
                    }
                    // A single SaveChanges writes all the deletions together; on an exception the
                    // method returns false.
                    await db.SaveChangesAsync();
                }
                OnResidentChanged?.Invoke(null, EventArgs.Empty);
                return true;
            }
            catch (Exception eX)
            {
                VelraVia.Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), eX);
                return false;
            }
        }
    }
}

/*
 * Keeps the settings-database connection string and offers create, read, update and delete
 * operations for camera feeds and preset messages. SetConnectionString accepts a new string only
 * after a live test query succeeds. Every data method opens a short-lived
 * DynamicConciergeSettingsEntities, whose constructor points the Entity Framework connection at
 * that shared builder and forces the ConciergeSettings catalog. Errors never reach callers. List
 * methods return null on failure, and change methods return false after logging the exception
 * through Helpers.
 */
using VelraVia;
using System;
using System.Collections.Generic;
using System.Data.Entity;
using System.Data.SqlClient;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace ConciergeDatabase.v2.Settings
{
    /// <summary>
    /// Entity of the CameraFeeds set. The door fields are all nullable, so a feed may carry none of
    /// them.
    /// </summary>
    public class CameraFeed
    {
        public int CameraId
        {
            set;
            get;
        }
        public string Uri
        {
            set;
            get;
        }
        public string Description
        {
            set;
            get;
        }
        public bool? isDoor
        {
            set;
            get;
        }
        public string DoorIpAddress
        {
            set;
            get;
        }
        public int? DoorPort
        {
            set;
            get;
        }
        public int? DoorNumber
        {
            set;
            get;
        }
    }
    
    public class PresetMessage
    {
        public int PresetMessageId
        {
            set;
            get;
        }
        public string Title
        {
            set;
            get;
        }
        public string MessageContent
        {
            set;
            get;
        }
    }

    public static class SettingsManager
    {
        /// <summary>
        /// Used until SetConnectionString accepts another string: a local SQLEXPRESS instance with
        /// Windows authentication.
        /// </summary>
        private static SqlConnectionStringBuilder _ConnectionString = new SqlConnectionStringBuilder("data source=localhost\\SQLEXPRESS;initial catalog=ConciergeSettings;integrated security=True;MultipleActiveResultSets=True;App=EntityFramework");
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
        internal static async Task<bool> SetConnectionString(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                return false;
            try
            {
                // Parsing comes first, so a malformed string throws into the catch and returns
                // false without touching the stored value.
                SqlConnectionStringBuilder testString = new SqlConnectionStringBuilder(connectionString);
                Console.WriteLine("Connecting to: {0}", testString.DataSource);
                using (SqlConnection connection = new SqlConnection(testString.ConnectionString))
                {
                    string sql = "SELECT 1";
                    Console.WriteLine("Executing: {0}", sql);
                    SqlCommand command = new SqlCommand(sql, connection);
                    await connection.OpenAsync();
                    Console.WriteLine("SQL Connection successful.");
                    // The stored builder is replaced only after both the open and SELECT 1
                    // succeed. Any failure leaves the previous value in place.
                    await command.ExecuteScalarAsync();
                    Console.WriteLine("SQL Query execution successful.");

                    _ConnectionString = new SqlConnectionStringBuilder(testString.ConnectionString);
                    return true;
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failure: {0}", ex.Message);
                return false;
            }
        }

        #region Cameras

        public static async Task<List<CameraFeed>> ListCameraFeeds()
        {
            try
            {
                using(var db = new DynamicConciergeSettingsEntities())
                {
                    // Returns null rather than an empty list on any error, so callers can tell a
                    // failure from an empty table.
                    return await db.CameraFeeds.ToListAsync();
                }
            }
            catch(Exception)
            {
                return null;
            }
        }

        public static async Task<bool> AddCameraFeed(CameraFeed feed)
        {
            try
            {
                using(var db = new DynamicConciergeSettingsEntities())
                {
                    db.CameraFeeds.Add(feed);
                    // SaveChangesAsync returns how many entries were written, so a successful add
                    // gives 1 and true.
                    if (await db.SaveChangesAsync() > 0)
                        return true;
                    return false;
                }
            }
            catch(Exception ex)
            {
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
                return false;
            }
        }

        public static async Task<bool> EditCameraFeed(CameraFeed feed)
        {
            try
            {
                using(var db = new DynamicConciergeSettingsEntities())
                {
                    // The lookup loads a tracked entity, so assigning its properties is enough for
                    // SaveChangesAsync to write them. CameraId itself is never changed.
                    var existingCam = await db.CameraFeeds.FirstOrDefaultAsync(x => x.CameraId == feed.CameraId);
                    if (existingCam != null)
                    {
                        existingCam.Description = feed.Description;
                        existingCam.DoorIpAddress = feed.DoorIpAddress;
                        existingCam.DoorNumber = feed.DoorNumber;
                        existingCam.DoorPort = feed.DoorPort;
                        existingCam.isDoor = feed.isDoor;
                        existingCam.Uri = feed.Uri;

                        // An entity whose new values all match the stored ones is not written, so
                        // such an edit saves zero entries and returns false, as does an unknown
                        // id.
                        if (await db.SaveChangesAsync() > 0)
                            return true;
                        return false;
                    }
                    return false;
                }
            }
            catch(Exception ex)
            {
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
                return false;
            }
        }

        public static async Task<bool> RemoveCameraFeed(int cameraId)
        {
            try
            {
                using(var db = new DynamicConciergeSettingsEntities())
                {
                    // An unknown id returns false without saving anything.
                    var existingCam = await db.CameraFeeds.FirstOrDefaultAsync(x => x.CameraId == cameraId);
                    if (existingCam != null)
                    {
                        db.CameraFeeds.Remove(existingCam);
                        if (await db.SaveChangesAsync() > 0)
                            return true;
                        return false;
                    }
                    return false;
                }
            }
            catch(Exception ex)
            {
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
                return false;
            }
        }

        #endregion

        #region Preset Messages

        public static async Task<List<PresetMessage>> ListPresetMessages()
        {
            try
            {
                using(var db = new DynamicConciergeSettingsEntities())
                {
                    return await db.PresetMessages.ToListAsync();
                }
            }
            catch
            {
                // The bare catch maps every failure, of any exception type, to null.
                return null;
            }
        }

        public static async Task<bool> AddPresetMessage(string title, string message)
        {
            try
            {
                using(var db = new DynamicConciergeSettingsEntities())
                {
                    PresetMessage presetMessage = new PresetMessage() { Title = title, MessageContent = message };
                    db.PresetMessages.Add(presetMessage);
                    if (await db.SaveChangesAsync() > 0)
                    {
                        // Runs after the first save, using the PresetMessageId read back from it.
                        // For example, with id 7 the title Lobby becomes Lobby7. A second context
                        // writes the new title, and true is returned whatever that second save
                        // reports.
                        presetMessage.Title += presetMessage.PresetMessageId.ToString();
                        await EditPresetMessage(presetMessage);
                        return true;
                    }
                    return false;
                }
            }
            catch(Exception ex)
            {
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
                return false;
            }
        }

        public static async Task<bool> EditPresetMessage(PresetMessage message)
        {
            try
            {
                using(var db = new DynamicConciergeSettingsEntities())
                {
                    // Matched by PresetMessageId, and only Title and MessageContent are copied
                    // across.
                    var existing = await db.PresetMessages.FirstOrDefaultAsync(x => x.PresetMessageId == message.PresetMessageId);
                    if(existing != null)
                    {
                        existing.Title = message.Title;
                        existing.MessageContent = message.MessageContent;


                        if (await db.SaveChangesAsync() > 0)
                            return true;
                        return false;
                    }
                    return false;
                }
            }
            catch(Exception ex)
            {
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
                return false;
            }
        }

        public static async Task<bool> RemovePresetMessage(int messageId)
        {
            try
            {
                using(var db = new DynamicConciergeSettingsEntities())
                {
                    // An unknown id returns false without saving anything.
                    var existing = await db.PresetMessages.FirstOrDefaultAsync(x => x.PresetMessageId == messageId);
                    if(existing != null)
                    {
                        db.PresetMessages.Remove(existing);
                        if (await db.SaveChangesAsync() > 0)
                            return true;
                        return false;
                    }
                    return false;
                }
            }
            catch(Exception ex)
            {
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Each data method creates and disposes one of these per call, so no context or tracked
        /// entity outlives a call.
        /// </summary>
        private class DynamicConciergeSettingsEntities : ConciergeSettingsEntities
        {
            public DynamicConciergeSettingsEntities()
            {
                // Edits the shared static builder in place. After the first context is made,
                // ConnectionString reports catalog ConciergeSettings and MultipleActiveResultSets
                // on, whatever string was set.
                if (ConnectionString != null && ConnectionString.ConnectionString != null)
                {
                    _ConnectionString.InitialCatalog = "ConciergeSettings";
                    _ConnectionString.MultipleActiveResultSets = true;
                    // Overrides the string taken from the configuration entry named in the base
                    // constructor. That entry must still exist, because the base constructor reads
                    // it before this line runs.
                    this.Database.Connection.ConnectionString = _ConnectionString.ConnectionString;
                }
                else
                    throw new Exception("No ConnectionString for ConciergeSettings Database was provided!");
            }
        }
    }
}

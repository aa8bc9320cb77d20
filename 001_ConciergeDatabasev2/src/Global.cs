/*
 * Holds the shared connection string and coordinates the start-up of the database layer.
 * SetConnectionString tests the string against the directory, events and settings managers in
 * turn, then runs the embedded initialisation script, and maps the first failure to a Status
 * value. Two helpers are also provided. One runs any SQL script through the same GO-splitting
 * executor. The other uses SQL Server Management Objects to script each table of a database as
 * lines of text.
 */
using Microsoft.SqlServer.Management.Smo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace ConciergeDatabase.v2
{
    public static class Global
    {
        /// <summary>
        /// The Description texts are display labels.
        /// </summary>
        public enum Status
        {
            [Description("Error")]
            Error,
            [Description("Connection Error")]
            ConnectionError,
            [Description("Initialisation Error")]
            InitialisationError,
            [Description("Directory Connection Error")]
            DirectoryConnectionError,
            [Description("Settings Connection Error")]
            SettingsConnectionError,
            [Description("Events Connection Error")]
            EventsConnectionError,
            [Description("No Connection String")]
            NoConnectionString,
            [Description("Cancelled")]
            Cancelled,
            [Description("Success")]
            Success,
            /// <summary>
            /// An alias with the same value as Success, so the two compare equal.
            /// </summary>
            Ok = Success
        }

        /// <summary>
        /// Starts as an empty builder and is replaced only by SetConnectionString.
        /// </summary>
        static SqlConnectionStringBuilder _ConnectionString = new SqlConnectionStringBuilder("");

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

        public static async Task<Status> SetConnectionString(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
                return Status.NoConnectionString;
            try
            {
                List<bool> response = new List<bool>();
                // Stored before any test, so it stays set even when a later step fails. A
                // malformed string makes the builder constructor throw, which yields Status.Error.
                _ConnectionString = new SqlConnectionStringBuilder(connectionString);
                // Steps run in order and stop at the first false. For example, a failed events
                // test returns EventsConnectionError before settings is tried or the script runs.
                response.Add(await Directory.DirectoryManager.SetConnectionString(_ConnectionString.ConnectionString));
                if (!response.Last())
                    return Status.DirectoryConnectionError;

                response.Add(await Events.EventLogManager.SetConnectionString(_ConnectionString.ConnectionString));
                if (!response.Last())
                    return Status.EventsConnectionError;

                response.Add(await Settings.SettingsManager.SetConnectionString(_ConnectionString.ConnectionString));
                if (!response.Last())
                    return Status.SettingsConnectionError;

                response.Add(await LoadDefaultsOnStartup.InitDatabaseAndTables(_ConnectionString.ConnectionString));
                if (!response.Last())
                    return Status.InitialisationError;

                // Every false has already returned early, so reaching this line gives Success.
                return response.All(b => b) ? Status.Success : Status.Error;
            }
            catch (Exception ex)
            {
                Console.WriteLine("Failure: {0}", ex.Message);
                return Status.Error;
            }
        }

        public static async Task<bool> ExecuteSqlCommand(string connectionString, string sqlCommand)
        {
            return await Task.Run(() =>
           {
               try
               {
                   // Per-batch SQL errors are printed inside ExecuteBatchNonQuery and still give
                   // true. False means the connection could not be created or opened.
                   LoadDefaultsOnStartup.ExecuteBatchNonQuery(sqlCommand, new SqlConnection(connectionString));
                   return true;
               }
               catch (Exception)
               {
                   return false;
               }
           });
        }

        public static async Task<Dictionary<string, List<string>>> ScriptFromDatabase(string sqlConnectionString, string dbName, bool scriptData = true)
        {
            return await Task.Run(() => 
            {
                SqlConnectionStringBuilder conStr = new SqlConnectionStringBuilder(sqlConnectionString);
                Server smoServer = new Server(new Microsoft.SqlServer.Management.Common.ServerConnection(new SqlConnection(sqlConnectionString)));
                Database db = smoServer.Databases[dbName];

                Scripter scripter = new Scripter(smoServer);
                scripter.Options.FileName = "InsertIntoScript.sql";
                scripter.Options.EnforceScriptingOptions = true;
                scripter.Options.WithDependencies = false;
                scripter.Options.IncludeHeaders = true;
                scripter.Options.ScriptDrops = false;
                scripter.Options.AppendToFile = true;

                // The two flags exclude each other. True scripts only the table rows as data
                // statements; false scripts only the table definitions, without indexes.
                scripter.Options.ScriptSchema = !scriptData;
                scripter.Options.ScriptData = scriptData;
                scripter.Options.Indexes = false;

                Dictionary<string, List<string>> scripts = new Dictionary<string, List<string>>();
                foreach (Table table in db.Tables)
                {
                    // Keys are bare table names, so two tables with the same name in different
                    // schemas would make Add throw and fault the task.
                    scripts.Add(table.Name, new List<string>());
                    foreach (string line in scripter.EnumScript(new Microsoft.SqlServer.Management.Sdk.Sfc.Urn[] { table.Urn }))
                    {
                        scripts[table.Name].Add(line);
                    }
                }

                return scripts;
            });
        }
    }
}

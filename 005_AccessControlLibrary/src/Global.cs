/*
 * Keeps one shared connection-string builder and runs database setup and export tasks against SQL
 * Server. SetConnectionString parses the string, hands it to the access-control and lift-control
 * managers, then runs three embedded SQL scripts in order. It stops at the first failing step and
 * maps that step to a Status value. DeleteDatabase makes the same two manager calls but then runs
 * only a clear-all script. ExecuteSqlCommand runs a caller's batch script through
 * LoadDefaultsOnStartup.ExecuteBatchNonQuery, and ScriptFromDatabase uses SMO to build scripts per
 * table; both do their work on a thread-pool task.
 */
using AccessControlLibrary.Common;
using Microsoft.SqlServer.Management.Common;
using Microsoft.SqlServer.Management.Smo;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.SqlClient;
using System.Linq;
using System.Threading.Tasks;

namespace AccessControlLibrary
{
    public static class Global
    {

        /// <summary>
        /// Holds an empty connection string until SetConnectionString or DeleteDatabase replaces
        /// it, so readers of ConnectionString before either call see no server or database.
        /// </summary>
        private static SqlConnectionStringBuilder _ConnectionString = new SqlConnectionStringBuilder(string.Empty);

        public static SqlConnectionStringBuilder ConnectionString { get => _ConnectionString; private set => _ConnectionString = value; }

        /// <summary>
        /// Description attributes carry display text for each outcome; of these values, only
        /// Success reports a completed operation.
        /// </summary>
        public enum Status
        {
            [Description("Error")]  Error,
            [Description("Connection Error")] ConnectionError,
            [Description("Initialisation Error")] InitialisationError,
            [Description("Access Control Connection Error")] AccessControlConnectionError,
            [Description("Lift Control Connection Error")] LiftControlConnectionError,
            [Description("No Connection String")] NoConnectionString,
            [Description("Cancelled")] Cancelled,
            [Description("Success")] Success
        }

        public static async Task<bool> ExecuteSqlCommand(string connectionString, string sqlCommand)
        {
            return await Task.Run(() =>
            {
                try
                {
                    // A failing batch is caught and logged inside ExecuteBatchNonQuery, so by
                    // itself it does not make this return false; false comes from exceptions
                    // outside batch execution, such as creating or opening the connection.
                    LoadDefaultsOnStartup.ExecuteBatchNonQuery(sqlCommand, new SqlConnection(connectionString));
                    return true;
                }
                catch (Exception)
                {
                    //error records there's been a database error but
                    //doesn't mean there's not been a database entry
                    return false;
                }
            });
        }

        /// <summary>
        /// Returns a dictionary keyed by table name, each list holding the script strings SMO
        /// produced for that table; with scriptData true the scripts carry data and no schema, with
        /// false they carry schema only.
        /// </summary>
        public static async Task<Dictionary<string, List<string>>> ScriptFromDatabase(string sqlConnectionString, string dbName, bool exportEvents, bool scriptData = true) 
        {
            return await Task.Run(() =>
            {
                SqlConnectionStringBuilder sqlConnectionStringBuilder = new SqlConnectionStringBuilder(sqlConnectionString);
                SqlConnection sqlConnection = new SqlConnection(sqlConnectionString);

                ServerConnection connection = new ServerConnection(sqlConnection);
                Server server = new Server(connection);
                Database database = server.Databases[dbName];

                // One Scripter is reused for every table, so these options apply to all of them,
                // and indexes and dependent objects are left out.
                Scripter scripter = new Scripter(server);
                scripter.Options.FileName = "InsertIntoScript.sql";
                scripter.Options.EnforceScriptingOptions = true;
                scripter.Options.WithDependencies = false;
                scripter.Options.IncludeHeaders = true;
                scripter.Options.ScriptDrops = false;
                scripter.Options.AppendToFile = true;
                scripter.Options.ScriptSchema = !scriptData;
                scripter.Options.ScriptData = scriptData;
                scripter.Options.Indexes = false;

                Dictionary<string, List<string>> tableScripts = new Dictionary<string, List<string>>();

                foreach (Table table in database.Tables)
                {
                    // do we skip exporting events?
                    bool isEvent = false;
                    // Only when exportEvents is false are the three event tables skipped, matched
                    // by exact, case-sensitive name.
                    if (exportEvents == false)
                    {
                        if (table.Name.Equals("AlarmEvent") ||
                            table.Name.Equals("CardSwipeEvent") ||
                            table.Name.Equals("EventRecord"))
                        {
                            isEvent = true;
                        }
                    }
                    if (isEvent == false)
                    {
                        // Keys are bare table names without schema, so a name that repeats makes
                        // Add throw.
                        tableScripts.Add(table.Name, new List<string>());
                        // now we get the script for the current table
                        foreach (string script in scripter.EnumScript(new Microsoft.SqlServer.Management.Sdk.Sfc.Urn[] { table.Urn}))
                        {
                            tableScripts[table.Name].Add(script);
                        }
                    }
                }

                return tableScripts;
            });
        }

        /// <summary>
        /// Connects both managers, then initialises databases in a fixed order, stopping at the
        /// first failure; for example, if the lift manager returns false, no script runs and
        /// LiftControlConnectionError is returned.
        /// </summary>
        public static async Task<Status> SetConnectionString(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return Status.NoConnectionString;
            }
            try
            {
                // We know the connection to the databases is valid at this stage
                List<bool> response = new List<bool>();
                // The shared builder is replaced before any check runs, so a later failure still
                // leaves the new string stored; a malformed string throws here and ends in the
                // catch below with Status.Error.
                _ConnectionString = new SqlConnectionStringBuilder(connectionString);
                response.Add(await AccessControlLibrary.AccessController.AccessControlManager.SetConnectionString(_ConnectionString.ConnectionString));
                if (!response.Last())
                {
                    return Status.AccessControlConnectionError;
                }
                response.Add(await AccessControlLibrary.LiftController.LiftControlDatabaseManager.SetConnectionString(_ConnectionString.ConnectionString));
                if (!response.Last())
                {
                    return Status.LiftControlConnectionError;
                }

                // Access Controller Check
                response.Add(await LoadDefaultsOnStartup.InitDatabaseAndTables(_ConnectionString.ConnectionString, "AccessControlLibrary.AccessController.InitialiseAccessControlDatabase.sql"));
                if (!response.Last())
                {
                    return Status.InitialisationError;
                }

                // Lift Controller Check
                response.Add(await LoadDefaultsOnStartup.InitDatabaseAndTables(_ConnectionString.ConnectionString, "AccessControlLibrary.LiftController.InitialiseLiftControlDatabase.sql"));
                if (!response.Last())
                {
                    return Status.InitialisationError;
                }

                // Update Change Gender
                response.Add(await LoadDefaultsOnStartup.InitDatabaseAndTables(_ConnectionString.ConnectionString, "AccessControlLibrary.Common.ChangeGender.sql"));
                if (!response.Last())
                {
                    return Status.InitialisationError;
                }

                // Every false entry has already returned early, so when this line is reached all
                // entries are true and the result is Success.
                return response.TrueForAll(b => b) ? Status.Success : Status.ConnectionError;
            }
            catch (Exception connectError)
            {
                Console.WriteLine("Failure: {0}", connectError.Message);
            }
            return Status.Error;
        }

        /// <summary>
        /// Makes the same manager connection steps as SetConnectionString, also replacing the
        /// shared builder, then runs only the ClearAll script.
        /// </summary>
        public static async Task<Status> DeleteDatabase(string connectionString)
        {
            if (string.IsNullOrEmpty(connectionString))
            {
                return Status.NoConnectionString;
            }
            try
            {
                // We know the connection to the databases is valid at this stage
                List<bool> response = new List<bool>();
                _ConnectionString = new SqlConnectionStringBuilder(connectionString);
                response.Add(await AccessControlLibrary.AccessController.AccessControlManager.SetConnectionString(_ConnectionString.ConnectionString));
                if (!response.Last())
                {
                    return Status.AccessControlConnectionError;
                }
                response.Add(await AccessControlLibrary.LiftController.LiftControlDatabaseManager.SetConnectionString(_ConnectionString.ConnectionString));
                if (!response.Last())
                {
                    return Status.LiftControlConnectionError;
                }

                // Access Controller Check and update
                response.Add(await LoadDefaultsOnStartup.InitDatabaseAndTables(_ConnectionString.ConnectionString, "AccessControlLibrary.Common.ClearAll.sql"));
                if (!response.Last())
                {
                    return Status.InitialisationError;
                }

                return response.TrueForAll(b => b) ? Status.Success : Status.ConnectionError;
            }
            catch (Exception connectError)
            {
                Console.WriteLine("Failure: {0}", connectError.Message);
            }
            return Status.Error;
        }
    }
}

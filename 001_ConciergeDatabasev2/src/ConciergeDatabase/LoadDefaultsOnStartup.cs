/*
 * Makes sure the database is ready for use. On construction it adds any of the four required
 * directory groups that are missing. A static path reads an SQL script embedded in the assembly
 * and runs it batch by batch over one connection. InitDatabaseAndTables hands the script to
 * ExecuteBatchNonQuery, which Global also uses to run other scripts. Errors are caught and then
 * logged or printed, not thrown, and each method reports its own outcome.
 */
using ConciergeDatabase.v2.Directory;
using VelraVia;
using System;
using System.Collections.Generic;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace ConciergeDatabase
{
    public class LoadDefaultsOnStartup
    {
        /// <summary>
        /// A new array is built on every read, so callers cannot alter the list.
        /// </summary>
        public static string[] RequiredGroups
        {
            get
            {
                return new string[]
                {
                    "None",
                    "Residents",
                    "Staff",
                    "Door Entry"
                };
            }
        }
        /// <summary>
        /// LoadDefaultGroups is async void and is not awaited. So the constructor returns before
        /// the groups exist, and any failure is logged instead of reaching the caller.
        /// </summary>
        public LoadDefaultsOnStartup()
        {
            LoadDefaultGroups();
        }

        public async void LoadDefaultGroups()
        {
            try
            {
                List<Group> groups = await DirectoryManager.ListGroups();
                for (int i = 0; i < RequiredGroups.Length; i++)
                {
                    // A required name counts as present only on an exact, case-sensitive match
                    // with a group's Groups value. A missing one is added and awaited before the
                    // next name is checked.
                    if (groups.FirstOrDefault(x => x.Groups == RequiredGroups[i]) == null)
                        await DirectoryManager.AddGroup(RequiredGroups[i]);
                }
            }
            catch(Exception ex)
            {
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
            }
        }

        public static async Task<bool> InitDatabaseAndTables(string connectionString)
        {
            return await Task.Run(() => 
            {
                try
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    string commands;
                    // If no resource is embedded under this name, the stream is null and the
                    // StreamReader constructor throws, so the method returns false.
                    using (System.IO.Stream stream = assembly.GetManifestResourceStream("ConciergeDatabase.InitialiseConciergeDatabase.sql"))
                    using (System.IO.StreamReader reader = new System.IO.StreamReader(stream))
                    {
                        commands = reader.ReadToEnd();
                    }

                    // Returns true even when single batches failed, because ExecuteBatchNonQuery
                    // prints those errors and carries on. False comes only from reading the script
                    // or opening the connection.
                    ExecuteBatchNonQuery(commands, new SqlConnection(connectionString));
                    return true;
                }
                catch(Exception ex)
                {
                    Console.WriteLine(ex.Message);
                    return false;
                }
            });
        }

        /// <summary>
        /// Splits the script at the lines that hold GO alone, the way SQL Server tools do, because
        /// ADO.NET cannot run a script containing batch separators. The caller's connection is
        /// opened here and always closed.
        /// </summary>
        public static void ExecuteBatchNonQuery(string sql, SqlConnection conn)
        {
            SqlCommand cmd = new SqlCommand(string.Empty, conn);
            // Open sits before the try, so a failure to connect reaches the caller and no Close is
            // attempted.
            conn.Open();
            try
            {
                // GO must stand alone on its line and in capitals, so "go" or "GO 2" stays inside
                // a batch. For CREATE, GO, INSERT, GO on separate lines, the split gives two
                // batches plus trailing whitespace, and the Where drops the whitespace.
                foreach (string command in System.Text.RegularExpressions.Regex.Split(sql, @"^\s*GO\s*$", System.Text.RegularExpressions.RegexOptions.Multiline).Where(batch => batch.Trim().Length > 0))
                {
                    try
                    {
                        cmd.CommandText = command;
                        cmd.ExecuteNonQuery();
                    }
                    catch(Exception ex)
                    {
                        // A failing batch is only printed, and the remaining batches still run on
                        // the same command.
                        Console.WriteLine(ex.Message);
                    }
                }
            }
            finally
            {
                conn.Close();
            }
        }
    }
}

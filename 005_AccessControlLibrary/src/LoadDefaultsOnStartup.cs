/*
 * Runs SQL scripts against a database. InitDatabaseAndTables reads a script embedded in this
 * assembly by manifest resource name and passes it to ExecuteBatchNonQuery. That method splits the
 * script at GO lines and runs each batch in turn on one opened connection. Errors are handed to
 * Helpers.DebugErrorsToLogFile instead of being thrown.
 */
using VelraVia;
using System;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using System.Threading.Tasks;

namespace AccessControlLibrary
{
    public class LoadDefaultsOnStartup
    {
        public static async Task<bool> InitDatabaseAndTables(string connectionString, string resource)
        {
            return await Task.Run(() =>
            {
                try
                {
                    Assembly assembly = Assembly.GetExecutingAssembly();
                    string code;
                    // An unknown resource name gives a null stream, which makes StreamReader
                    // throw; the catch below then turns a misspelt name into false.
                    using (Stream scriptStream = assembly.GetManifestResourceStream(resource))
                    {
                        using (StreamReader sr = new StreamReader(scriptStream)) { code = sr.ReadToEnd(); }
                    }
                    ExecuteBatchNonQuery(code, new SqlConnection(connectionString));
                    return true;
                }
                catch (Exception e)
                {
                    Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), e);
                    return false;
                }
            });
        }

        /// <summary>
        /// Runs a SQL script batch by batch, splitting it at the lines that hold the GO separator alone.
        /// </summary>
        /// <param name="sql"></param>
        /// <param name="conn"></param>
        public static void ExecuteBatchNonQuery(string sql, SqlConnection conn)
        {
            SqlCommand cmd = new SqlCommand(string.Empty, conn);
            conn.Open();
            try
            {
                // Multiline lets ^ and $ match at each line, so only a line holding GO alone
                // splits, case-sensitively; "CREATE TABLE A\nGO\nINSERT ..." yields two batches,
                // and blank pieces are dropped.
                string[] commands = Regex.Split(sql, @"^\s*GO\s*$", RegexOptions.Multiline).Where(batch => batch.Trim().Length > 0).ToArray();
                foreach (string command in commands)
                {
                    try
                    {
                        cmd.CommandText = command;
                        cmd.ExecuteNonQuery();
                    }
                    catch (Exception e)
                    {
                        Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), e);
                    }
                }
            }
            finally
            {
                // The connection is closed even when splitting or logging throws.
                conn.Close();
            }
        }
    }
}

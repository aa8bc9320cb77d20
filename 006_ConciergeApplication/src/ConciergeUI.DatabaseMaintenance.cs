/*
 * Provides two destructive maintenance handlers for the main window: restoring the databases from
 * a backup archive, and deleting every row in three databases. Each asks a Yes/No question first,
 * then requires the user to type back a random code before doing anything. Restore opens an .orcdb
 * file as a zip, checks a type marker entry, then for each table entry clears that table and runs
 * the entry's text as SQL, recording per-entry success. Clear lists the tables of three databases
 * and runs one combined delete script. On success, both start an external restart program and shut
 * the application down; a small nested class holds queued message data.
 */
using ConciergeDatabase.v2;
using ConciergeDatabase.v2.Events;
using LiveCharts.Wpf;
using VelraVia.Keyboard;
using VelraVia.MessageBox;
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Media;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Threading;
using static ConciergeApplication.Settings.AppSettings;
using MessageBox = System.Windows.MessageBox;

namespace ConciergeApplication
{
    /// <summary>
    /// Interaction logic for ConciergeUI.xaml
    /// </summary>
    public partial class ConciergeUI: Window
    {
        //Restore Database
        //Use with caution
        public async Task BtnRestoreDatabase_Click(object sender, RoutedEventArgs e)
        {
            // Only an explicit Yes goes on; any other result falls to the else branch, which just
            // returns.
            var checkResult = await windowedMessageBox.ShowDialogMessageBox("Database RESTORE", "Would you like to restore the database?", MessageBoxButton.YesNo);

            if (checkResult == true)
            {
                // Random.Next excludes its upper bound, so the code is "Restore" plus a number
                // from 1000 to 9998, e.g. "Restore4821".
                var confirmationCode = $"Restore{new Random().Next(1000, 9999)}";
                var tb = new SoltedexTextEntryBoxV2("WARNING - DATABASE DELETE", $"Restoring the database will delete and replace all entries! Are you sure that you want to perform this action?\n\rConfirm by entering this code below\n\r{confirmationCode}", true, new string[] { "Confirmation Code" });
                tb.ShowDialog();

                // The match is exact and case-sensitive, so "restore4821" fails; if the dialog is
                // cancelled, DialogResult is not true and the dictionary is never read.
                if (tb.DialogResult == true && tb.ReturnedTextEntryValues["Confirmation Code"] == confirmationCode)
                {
                    // Declared outside the try so the summary after the catch can read it; keys
                    // are archive entry paths, and a value turns true only when that entry is
                    // restored.
                    var entryRestored = new Dictionary<string, bool>();

                    System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog()
                    {
                        Title = "Restore Database from Directory Location",
                        Filter = "Soltedex Database File|*.orcdb",
                    };

                    if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        try
                        {
                            var currentProgress = 0D;

                            windowedLoadingBox.ShowLoading("Restoring Database");

                            using (var zipFile = ZipFile.OpenRead(openFileDialog.FileName))
                            {
                                foreach (var entry in zipFile.Entries)
                                {
                                    // Add throws on a duplicate entry name, which lands in the
                                    // catch below.
                                    entryRestored.Add(entry.FullName, false);
                                }

                                // The checks below return without reaching the summary, so they
                                // close the loading box themselves.
                                if (!entryRestored.ContainsKey(@"database_type.ini"))
                                {
                                    windowedLoadingBox.HideLoading();
                                    windowedMessageBox.ShowMessageBox("Incorrect File", "The selected file cannot be opened with this application.", MessageBoxButton.OK);
                                    return;
                                }

                                // Turns the marker's position in the dictionary into an index into
                                // zipFile.Entries, relying on the dictionary, filled only by Add
                                // in archive order, enumerating in that same order.
                                var databaseIniEntry = entryRestored.ToList().IndexOf(entryRestored.FirstOrDefault(x => x.Key == @"database_type.ini"));
                                using (var reader = new StreamReader(zipFile.Entries[databaseIniEntry].Open()))
                                {
                                    // The whole entry must equal the marker text exactly; any
                                    // extra character, such as a trailing newline, rejects the
                                    // file.
                                    if (await reader.ReadToEndAsync() != "ORC-CON")
                                    {
                                        windowedLoadingBox.HideLoading();
                                        windowedMessageBox.ShowMessageBox("Incorrect File", "The selected file cannot be opened with this application.", MessageBoxButton.OK);
                                        return;
                                    }
                                }
                                // The type marker is no table: it is checked, not restored.
                                entryRestored[@"database_type.ini"] = true;

                                foreach (var entry in zipFile.Entries)
                                {
                                    var deleteCommand = new StringBuilder();
                                    // An entry named "ConciergeDirectory\People.sql" splits into
                                    // ["ConciergeDirectory", "People", "sql"]: the first part is
                                    // the database and the second the table.
                                    var entryList = entry.FullName.Split(new char[] { '\\', '.' },
                                                             StringSplitOptions.RemoveEmptyEntries);

                                    if (entryList != null && entry.FullName != @"database_type.ini")
                                    {
                                        // Each entry counts as two steps, delete and restore, so
                                        // the denominator is Count * 2. With the marker and two
                                        // tables it is 6, and the first table reports 0%, 0%, 17%,
                                        // 17%, since the later updates use the value before
                                        // currentProgress++.
                                        var progressValue = ((currentProgress) / (zipFile.Entries.Count * 2)) * 100;
                                        var progressMessage = $"Removing Previous Data\r\n{Math.Round(progressValue)}%";
                                        windowedLoadingBox.UpdateLoading(progressMessage);

                                        //Delete contents of database
                                        deleteCommand.AppendLine($"USE [{entryList[0]}]");
                                        deleteCommand.AppendLine("GO");
                                        // USE switches the database context so the DELETE clears
                                        // the table of the same name in the database named by the
                                        // entry path.
                                        deleteCommand.AppendLine($"DELETE FROM [dbo].[{entryList[1]}]");
                                        deleteCommand.AppendLine("GO");
                                        var deleteSuccess = await Global.ExecuteSqlCommand(Global.ConnectionString.ConnectionString, deleteCommand.ToString());

                                        progressValue = ((currentProgress++) / (zipFile.Entries.Count * 2)) * 100;
                                        progressMessage = $"Removing Previous Data\r\n{Math.Round(progressValue)}%";
                                        windowedLoadingBox.UpdateLoading(progressMessage);

                                        // If the delete fails, the entry's script is skipped, its
                                        // flag stays false, and progress moves on by only one
                                        // step.
                                        if (deleteSuccess == true)
                                        {
                                            progressValue = ((currentProgress) / (zipFile.Entries.Count * 2)) * 100;
                                            progressMessage = $"Restoring\r\n{Math.Round(progressValue)}%";
                                            windowedLoadingBox.UpdateLoading(progressMessage);

                                            using (var r = new StreamReader(entry.Open()))
                                            {
                                                //Read the file contents and execute the command at the same time
                                                string sqlCommand = await r.ReadToEndAsync();
                                                var sqlSuccess = await Global.ExecuteSqlCommand(Global.ConnectionString.ConnectionString, sqlCommand);
                                                // The flag takes the script's result, so a failed
                                                // script shows up in the failure list.
                                                entryRestored[entry.FullName] = sqlSuccess;
                                            }

                                            progressValue = ((currentProgress++) / (zipFile.Entries.Count * 2)) * 100;
                                            progressMessage = $"Restoring\r\n{Math.Round(progressValue)}%";
                                            windowedLoadingBox.UpdateLoading(progressMessage);
                                        }
                                    }
                                }
                            }
                        }
                        catch (Exception)
                        {
                            // An exception anywhere, such as an unreadable archive, a duplicate
                            // name or a failing command, ends the loop; entries not yet reached
                            // keep false and appear in the failure list.
                            windowedMessageBox.ShowMessageBox("Database Restore Error", "An error occurred with restoring the current database from the selected file.", default);
                        }

                        // Placed after the catch so the loading box closes on both the normal and
                        // the error path.
                        windowedLoadingBox.HideLoading();

                        // An empty log means the file could not be read at all.
                        if (entryRestored.Count == 0 || entryRestored.ContainsValue(false))
                        {
                            //Show which databases failed
                            var failedDatabases = entryRestored.Where(x => x.Value == false);
                            var failedLog = new List<string>();
                            foreach (var database in failedDatabases)
                                failedLog.Add(database.Key);

                            var failedEntries = string.Join("\r\n", failedLog);
                            windowedMessageBox.ShowMessageBox("Database Restore Failed", $"The task was unable to restore the An error occurred with restoring the current database from the selected file.\r\n{failedEntries}", default);
                        }
                        else
                        {
                            //restore
                            var restoreComplete = await windowedMessageBox.ShowDialogMessageBox("Database Restore Complete", $"The restore has completed successfully.\n\rAn appliance restart is required to continue,  this will continue after this window has closed.", MessageBoxButton.OK);

                            // Hands the restart to an external program, passing the application
                            // name and executable, then exits with code 0; the return keeps
                            // anything after it from running.
                            Process proc = Process.Start("SlientAppRestart.exe", "-n Soltedex Concierge -e Soltedex Concierge.exe");
                            Application.Current.Shutdown(0);
                            return;
                        }
                    }

                }
            }
            else
            {
                return;
            }
        }

        //Clear database
        //Use with CAUTION
        public async Task BtnClearDatabase_Click(object sender, RoutedEventArgs e)
        {
            // Same two-step guard as restore: a Yes/No question, then a typed code.
            var checkResult = await windowedMessageBox.ShowDialogMessageBox("Database DELETE", "Would you like to delete the database?", MessageBoxButton.YesNo);

            if (checkResult == true)
            {
                var confirmationCode = $"Delete{new Random().Next(1000, 9999)}";
                var tb = new SoltedexTextEntryBoxV2("WARNING - DATABASE DELETE", $"THIS WILL DELETE ALL DATA! Are you sure that you want to perform this action?\n\rConfirm by entering this code below\n\r{confirmationCode}", true, new string[] { "Confirmation Code" });
                tb.ShowDialog();

                if (tb.DialogResult == true && tb.ReturnedTextEntryValues["Confirmation Code"] == confirmationCode)
                {
                    try
                    {
                        windowedLoadingBox.ShowLoading($"Preparing for Database Deletion");
                        // Each call lists the tables of one database; only each item's Key is used
                        // below, as a table name.
                        var scriptDirectory = await Global.ScriptFromDatabase(Settings.AppSettings.Config.ConnectionStrings.GlobalConnectionString, "ConciergeDirectory", false);
                        var scriptEvents = await Global.ScriptFromDatabase(Settings.AppSettings.Config.ConnectionStrings.GlobalConnectionString, "ConciergeEventLogs", false);
                        var scriptSettings = await Global.ScriptFromDatabase(Settings.AppSettings.Config.ConnectionStrings.GlobalConnectionString, "ConciergeSettings", false);

                        // Deletions for all three databases go into one script, so a single
                        // ExecuteSqlCommand call does the whole clear.
                        StringBuilder deleteScript = new StringBuilder();

                        foreach (var table in scriptDirectory)
                        {
                            deleteScript.AppendLine("USE [ConciergeDirectory]");
                            deleteScript.AppendLine("GO");
                            deleteScript.AppendLine($"DELETE FROM [dbo].[{table.Key}]");
                            deleteScript.AppendLine("GO");
                        }

                        foreach (var table in scriptEvents)
                        {
                            deleteScript.AppendLine("USE [ConciergeEventLogs]");
                            deleteScript.AppendLine("GO");
                            deleteScript.AppendLine($"DELETE FROM [dbo].[{table.Key}]");
                            deleteScript.AppendLine("GO");
                        }

                        foreach (var table in scriptSettings)
                        {
                            deleteScript.AppendLine("USE [ConciergeSettings]");
                            deleteScript.AppendLine("GO");
                            deleteScript.AppendLine($"DELETE FROM [dbo].[{table.Key}]");
                            deleteScript.AppendLine("GO");
                        }

                        // Replaces the loading text before the long-running delete.
                        windowedLoadingBox.ShowLoading($"DELETING DATABASE");
                        // The tables were listed through the configured global connection string,
                        // but the delete runs on Global.ConnectionString.
                        var deleteComplete = await Global.ExecuteSqlCommand(Global.ConnectionString.ConnectionString, deleteScript.ToString());

                        // Only a true result restarts the application; false shows the
                        // "Incomplete" message and the application keeps running.
                        if (deleteComplete)
                        {
                            var clearDatabaseComplete = await windowedMessageBox.ShowDialogMessageBox("Database Deleted", $"All databases have been removed.\n\rAn appliance restart is required to continue,  this will continue after this window has closed.", MessageBoxButton.OK);

                            Process proc = Process.Start("SlientAppRestart.exe", "-n Soltedex Concierge -e Soltedex Concierge.exe");
                            Application.Current.Shutdown(0);
                            return;
                        }
                        else
                        {
                            windowedMessageBox.ShowMessageBox("Database Delete Incomplete", $"There was a problem trying the delete databases.", default);
                        }
                    }
                    catch (Exception)
                    {
                        // An exception from listing the tables or from the delete call ends up
                        // here.
                        windowedMessageBox.ShowMessageBox("Database Delete Error", $"There was a problem trying the delete databases.", default);
                    }
                }
                else
                {
                    // Reached on a wrong code and also when the entry dialog is cancelled, since
                    // both leave the condition false.
                    await windowedMessageBox.ShowDialogMessageBox("Incorrect Verification Code", "You have entered an incorrect code, please try again.", MessageBoxButton.OK);
                }
                return;
            }
            else
            {
                return;
            }
        }

        /// <summary>
        /// An empty handler leaves e.Cancel false, so the list reclaims item containers as usual.
        /// </summary>
        private void LbDirectory_CleanUpVirtualizedItem(object sender, CleanUpVirtualizedItemEventArgs e)
        {

        }

        /// <summary>
        /// Data holder for one message; every property can be set except SentAt, which is fixed
        /// when the object is created.
        /// </summary>
        private class QueuedInstantMessage
        {
            public string UniqueID { get; set; }
            public int LogID { get; set; }
            public bool Received { get; set; }
            public bool Read { get; set; }
            public bool Sent { get; set; }
            public DateTime SentAt { get; }
            public string Sender { get; set; }
            public string Recipient { get; set; }
            public string MessageContent { get; set; }

            public QueuedInstantMessage()
            {
                // Uses local time from DateTime.Now, taken at construction rather than when the
                // message is sent.
                SentAt = DateTime.Now;
            }
        }
    }
}

/*
 * Tests the raw script helpers on Global. ExecuteSqlCommand runs a script split at lines holding
 * only GO, and returns false when the server does not answer. ScriptFromDatabase scripts each
 * table's schema or rows, keyed by table name. The last test empties the buildings table and
 * replays the scripted rows, checking that a building comes back with its original ID and text.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using ConciergeDatabase.v2;
using ConciergeDatabase.v2.Directory;
using ConciergeDatabase.v2.Settings;
using Xunit;

namespace Concierge.Tests.ConciergeDatabase
{
    [Collection("ConciergeDatabase")]
    public class ScriptTests
    {
        public ScriptTests(ServerFixture server)
        {
            Assert.Equal(Global.Status.Success, server.Status);
        }

        [Fact]
        public async Task ExecuteSqlCommand_RunsAScriptBatchByBatch_SplittingOnlyAtGoLines()
        {
            // A row the script must delete, so the single row asserted afterwards proves the
            // batches ran in order.
            Assert.True(await SettingsManager.AddPresetMessage("Parcel", "Parcel at the desk"));

            // As the database clear and restore build it: each statement followed by a line with GO.
            string script = "USE [ConciergeSettings]\r\nGO\r\nDELETE FROM [dbo].[PresetMessages]\r\nGO\r\n"
                + "INSERT [dbo].[PresetMessages] ([Title], [MessageContent]) VALUES (N'MARGOT HOUSE', N'Lift GOES to floor 2')\r\nGO\r\n";
            Assert.True(await Global.ExecuteSqlCommand(Global.ConnectionString.ConnectionString, script));

            PresetMessage stored = Assert.Single(await SettingsManager.ListPresetMessages());
            Assert.Equal("MARGOT HOUSE", stored.Title);
            Assert.Equal("Lift GOES to floor 2", stored.MessageContent);
        }

        [Fact]
        public async Task ExecuteSqlCommand_OnAServerThatDoesNotAnswer_IsFalse()
        {
            // Nothing answers on port 1, and the three-second connect timeout keeps the test
            // short; the failure comes back as false, not as an exception.
            Assert.False(await Global.ExecuteSqlCommand("Data Source=127.0.0.1,1;User ID=sa;Password=concierge;Connect Timeout=3", "SELECT 1"));
        }

        [Fact]
        public async Task ScriptFromDatabase_ScriptsTheTablesAndTheirRows_AsARestoreCanRunThem()
        {
            // The apostrophe checks that scripted string values are quoted with doubled single
            // quotes.
            string street = "O'Neill House " + Guid.NewGuid();
            Assert.True(await DirectoryManager.AddBuilding(new Building { AddressLine1 = street, PostCode = "AB1 2CD" }));
            Building building = (await DirectoryManager.ListBuildings()).Single(b => b.AddressLine1 == street);

            string folder = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString());
            System.IO.Directory.CreateDirectory(folder);
            string current = Environment.CurrentDirectory;
            // ScriptFromDatabase appends to InsertIntoScript.sql in the working folder, so that
            // folder is pointed at a temporary one.
            Environment.CurrentDirectory = folder;
            try
            {
                // Passing false scripts the table definitions; the default scripts the rows as
                // INSERT statements with no CREATE TABLE.
                var schema = await Global.ScriptFromDatabase(ServerFixture.ConnectionString, "ConciergeDirectory", false);
                var data = await Global.ScriptFromDatabase(ServerFixture.ConnectionString, "ConciergeDirectory");

                Assert.Equal(new[] { "Buildings", "Groups", "Networks", "Residents", "Rooms" }, schema.Keys.OrderBy(k => k));
                Assert.Contains(schema["Buildings"], s => s.Contains("CREATE TABLE [dbo].[Buildings]") && s.Contains("[BuildingID] [int] IDENTITY(1,1) NOT NULL"));
                Assert.DoesNotContain(data["Buildings"], s => s.Contains("CREATE TABLE"));
                Assert.Contains(data["Buildings"], s => s.StartsWith("INSERT [dbo].[Buildings]") && s.Contains("N'" + street.Replace("'", "''") + "'"));
                // Both runs were also added to the script file in the working folder.
                string file = File.ReadAllText(Path.Combine(folder, "InsertIntoScript.sql"));
                Assert.Contains("CREATE TABLE [dbo].[Buildings]", file);
                Assert.Contains(street.Replace("'", "''"), file);

                // The restore empties the table and runs the scripted rows, keeping the IDs.
                Assert.True(await Global.ExecuteSqlCommand(Global.ConnectionString.ConnectionString, "USE [ConciergeDirectory]\r\nGO\r\nDELETE FROM [dbo].[Buildings]\r\nGO\r\n"));
                Assert.Empty(await DirectoryManager.ListBuildings());
                // The scripted INSERTs run after a USE batch, joined with CRLF. The check below
                // finds the building by its old BuildingID.
                Assert.True(await Global.ExecuteSqlCommand(Global.ConnectionString.ConnectionString, "USE [ConciergeDirectory]\r\nGO\r\n" + string.Join("\r\n", data["Buildings"])));
                Building restored = (await DirectoryManager.ListBuildings()).Single(b => b.BuildingID == building.BuildingID);
                Assert.Equal(street, restored.AddressLine1);
                Assert.Equal("AB1 2CD", restored.PostCode);
            }
            finally
            {
                // Restores the working folder and deletes the temporary one even when an assertion
                // fails.
                Environment.CurrentDirectory = current;
                System.IO.Directory.Delete(folder, true);
            }
        }
    }
}

/*
 * Checks the library-wide setup calls against the shared test database. SetConnectionString
 * prepares both the AccessController and LiftController databases and keeps existing rows on a
 * second run, and an empty string is refused. ScriptFromDatabase yields data or schema lines per
 * table, and DeleteDatabase empties both databases. As members of the AccessControlDatabase
 * collection, these tests share the fixture's connection and never overlap.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AccessControlLibrary;
using AccessControlLibrary.AccessController;
using AccessControlLibrary.LiftController;
using Xunit;

namespace Concierge.Tests.AccessControlLibrary
{
    [Collection("AccessControlDatabase")]
    public class GlobalTests
    {
        private readonly AccessDatabaseFixture _database;

        public GlobalTests(AccessDatabaseFixture database)
        {
            _database = database;
        }

        [Fact]
        public async Task SetConnectionString_SetsUpBothDatabases_AndARunAgainKeepsTheirRows()
        {
            // Everything below relies on the fixture's one-time setup having succeeded.
            Assert.Equal(Global.Status.Success, _database.Status);
            Area area = AccessControlManager.AddArea("Car park");

            // Setting the same connection again on databases already set up still succeeds, and
            // the area added just before is still listed.
            Assert.Equal(Global.Status.Success, await Global.SetConnectionString(AccessDatabaseFixture.ConnectionString));

            Assert.Contains(AccessControlManager.ListAreas(), a => a.AreaID == area.AreaID);
            Assert.NotNull(await LiftControlDatabaseManager.GetLiftControllersAsync());
            AccessControlManager.DeleteArea(area);
        }

        [Fact]
        public async Task SetConnectionString_WithAnEmptyString_GivesNoConnectionString()
        {
            Assert.Equal(Global.Status.NoConnectionString, await Global.SetConnectionString(""));
        }

        [Fact]
        public async Task ScriptFromDatabase_ScriptsEachTableLeavingOutEventsWhenAsked()
        {
            Area area = AccessControlManager.AddArea("Scripted 'lobby'");
            // Gives AlarmEvent a row, so its absence from the data script cannot come from the
            // table being empty.
            AccessControlManager.InsertAlarmEvent(AccessDatabaseFixture.Unique(), null, 1, System.DateTime.Now);

            // The data call (third argument false) leaves out the event tables. The schema call
            // (true, false) gives CREATE TABLE lines and no INSERTs.
            Dictionary<string, List<string>> data = await Global.ScriptFromDatabase(AccessDatabaseFixture.ConnectionString, "AccessController", false);
            Dictionary<string, List<string>> schema = await Global.ScriptFromDatabase(AccessDatabaseFixture.ConnectionString, "LiftController", true, false);

            Assert.DoesNotContain("AlarmEvent", data.Keys);
            Assert.DoesNotContain("CardSwipeEvent", data.Keys);
            // Text values come out as N'...' literals with each single quote doubled.
            Assert.Contains(data["Area"], line => line.StartsWith("INSERT") && line.Contains("N'Scripted ''lobby'''"));
            Assert.Contains("EventRecord", schema.Keys);
            Assert.Contains(schema["Floor"], line => line.StartsWith("CREATE TABLE") && line.Contains("[FloorNumber]"));
            Assert.DoesNotContain(schema["Floor"], line => line.StartsWith("INSERT"));
            AccessControlManager.DeleteArea(area);
        }

        [Fact]
        public async Task DeleteDatabase_EmptiesBothDatabases()
        {
            AccessControlManager.AddArea("Gone soon");
            await LiftControlDatabaseManager.AddLiftAccessGroup(new LiftAccessGroup { AccessGroupID = 1, Group = "Gone soon" });

            Assert.Equal(Global.Status.Success, await Global.DeleteDatabase(AccessDatabaseFixture.ConnectionString));

            Assert.Empty(AccessControlManager.ListAreas());
            Assert.Empty(await LiftControlDatabaseManager.GetLiftAccessGroups());
            // Both databases are now empty, and the connection is set again before later tests in
            // the collection use the managers.
            Assert.Equal(Global.Status.Success, await Global.SetConnectionString(AccessDatabaseFixture.ConnectionString));
        }
    }
}

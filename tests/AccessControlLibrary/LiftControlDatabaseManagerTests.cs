/*
 * Exercises the async database calls of LiftControlDatabaseManager against the shared database.
 * The tests cover lift controllers with the sixteen time zones and numbered floors created with
 * them, edits of single floors and time zones, lift access groups with one access row per
 * controller, and event records with the static OnRecordEvent. Ids come from
 * AccessDatabaseFixture.Unique or from newly added rows, so rows left by earlier runs do not
 * collide. Each test that adds a controller deletes it at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using AccessControlLibrary.LiftController;
using Xunit;
using LiftTimeZone = AccessControlLibrary.LiftController.TimeZone;

namespace Concierge.Tests.AccessControlLibrary
{
    [Collection("AccessControlDatabase")]
    public class LiftControlDatabaseManagerTests
    {
        public LiftControlDatabaseManagerTests(AccessDatabaseFixture database)
        {
            // xUnit builds a new instance for each test, so every test first checks that the
            // fixture's connection setup succeeded.
            Assert.Equal(global::AccessControlLibrary.Global.Status.Success, database.Status);
        }

        private static Task<LiftController> AddLift(string name, int floors)
        {
            // The IP address is a unique loopback address that is only stored. Group 2 turns up on
            // every time zone made for the controller, and floors sets how many floor rows are
            // added.
            return LiftControlDatabaseManager.AddLiftControllerAsync(new LiftController
            {
                Description = name,
                IpAddress = AccessDatabaseFixture.ControllerAddress().Address.ToString(),
                Port = 4370,
                Enabled = true,
                Group = 2,
                Duress = 1234,
                Direction = new byte[] { 0xFF, 0x00 }
            }, floors);
        }

        [Fact]
        public async Task LiftControllers_AddTheirTimeZonesAndFloors_AndDeleteThemAll()
        {
            LiftController lift = await AddLift("Lift A", 3);

            Assert.False(lift.isConnected);
            List<LiftTimeZone> zones = await LiftControlDatabaseManager.GetTimezonesAsync(lift.LiftControllerID);
            // A new controller gets time zones with indexes 1 to 16, all in group 2, and exactly
            // one of them enabled.
            Assert.Equal(Enumerable.Range(1, 16), zones.Select(z => z.TimeZoneIndex).OrderBy(i => i));
            Assert.All(zones, z => Assert.Equal(2, z.Group));
            Assert.Single(zones, z => z.Enabled);
            // With floors = 3, the controller's floors are numbered 1, 2 and 3.
            Assert.Equal(new[] { 1, 2, 3 }, (await LiftControlDatabaseManager.GetFloorsByLiftController(lift.LiftControllerID)).Select(f => f.FloorNumber).OrderBy(n => n));

            lift.Description = "Lift A, east";
            lift.OpenTime = 7;
            // isConnected is nulled before the update, yet the result reads false, so the update
            // does not hand the null back.
            lift.isConnected = null;
            LiftController updated = await LiftControlDatabaseManager.UpdateLiftControllerAsync(lift);
            Assert.False(updated.isConnected);
            LiftController stored = await LiftControlDatabaseManager.GetLiftControllerAsync(lift.LiftControllerID);
            Assert.Equal("Lift A, east", stored.Description);
            Assert.Equal(7, stored.OpenTime);
            // The two-byte Direction array comes back unchanged after the update.
            Assert.Equal(new byte[] { 0xFF, 0x00 }, stored.Direction);
            Assert.Contains(await LiftControlDatabaseManager.GetLiftControllersAsync(), l => l.LiftControllerID == lift.LiftControllerID);

            // An access row is accepted for a group id from Unique, which gives the delete below
            // an access row to remove.
            Assert.True(await LiftControlDatabaseManager.UpdateLiftAccess(AccessDatabaseFixture.Unique(), lift.LiftControllerID, new byte[] { 1 }));
            // Deleting the controller also removes its time zones, floors and access rows, and a
            // second delete of the same id returns false.
            Assert.True(await LiftControlDatabaseManager.DeleteLiftController(lift.LiftControllerID));
            Assert.Null(await LiftControlDatabaseManager.GetLiftControllerAsync(lift.LiftControllerID));
            Assert.Empty(await LiftControlDatabaseManager.GetTimezonesAsync(lift.LiftControllerID));
            Assert.Empty(await LiftControlDatabaseManager.GetFloorsByLiftController(lift.LiftControllerID));
            Assert.Empty(await LiftControlDatabaseManager.GetLiftAccessByController(lift.LiftControllerID));
            Assert.False(await LiftControlDatabaseManager.DeleteLiftController(lift.LiftControllerID));
        }

        [Fact]
        public async Task FloorsAndTimeZones_AreEditedOnceEach()
        {
            LiftController lift = await AddLift("Lift B", 2);

            // Floor 2 already exists from AddLift, so adding it again returns null and does not
            // add a second row.
            Assert.Null(await LiftControlDatabaseManager.AddFloor(lift.LiftControllerID, 2));
            Floor third = await LiftControlDatabaseManager.AddFloor(lift.LiftControllerID, 3);
            third.Description = "Roof garden";
            third.Active = false;
            await LiftControlDatabaseManager.UpdateFloor(third);
            Floor stored = (await LiftControlDatabaseManager.GetFloors()).Single(f => f.FloorID == third.FloorID);
            Assert.Equal("Roof garden", stored.Description);
            Assert.False(stored.Active);
            // The first delete returns true, and deleting the same FloorID again returns false.
            Assert.True(await LiftControlDatabaseManager.DeleteFloor(third.FloorID));
            Assert.False(await LiftControlDatabaseManager.DeleteFloor(third.FloorID));
            // With floor 3 gone, the controller is back to the two floors AddLift created.
            Assert.Equal(2, (await LiftControlDatabaseManager.GetFloorsByLiftController(lift.LiftControllerID)).Count);

            LiftTimeZone zone = (await LiftControlDatabaseManager.GetTimezonesAsync(lift.LiftControllerID)).Single(z => z.TimeZoneIndex == 3);
            zone.Enabled = true;
            zone.EndTime = new TimeSpan(18, 0, 0);
            zone.Description = "Office hours";
            // UpdateTimeZone finds the row by its TimeZoneID and stores Enabled, EndTime and
            // Description, as the re-read below shows.
            await LiftControlDatabaseManager.UpdateTimeZone(zone);
            LiftTimeZone storedZone = (await LiftControlDatabaseManager.GetTimezonesAsync(lift.LiftControllerID)).Single(z => z.TimeZoneIndex == 3);
            Assert.True(storedZone.Enabled);
            Assert.Equal(new TimeSpan(18, 0, 0), storedZone.EndTime);
            Assert.Equal("Office hours", storedZone.Description);
            Assert.True(await LiftControlDatabaseManager.DeleteTimeZone(zone.TimeZoneID));
            // Deleting one of the sixteen zones leaves fifteen.
            Assert.Equal(15, (await LiftControlDatabaseManager.GetTimezonesAsync(lift.LiftControllerID)).Count);

            await LiftControlDatabaseManager.DeleteLiftController(lift.LiftControllerID);
        }

        [Fact]
        public async Task LiftAccessGroupsAndAccess_KeepOneRowPerGroupAndController()
        {
            int accessGroupId = AccessDatabaseFixture.Unique();
            LiftAccessGroup group = await LiftControlDatabaseManager.AddLiftAccessGroup(new LiftAccessGroup { AccessGroupID = accessGroupId, Group = "Residents" });
            // The update object sets only LiftAccessGroupID and Group. The lookup by the original
            // AccessGroupID still finds the row, so that id is left as it was.
            await LiftControlDatabaseManager.UpdateLiftAccessGroup(new LiftAccessGroup { LiftAccessGroupID = group.LiftAccessGroupID, Group = "All residents" });
            Assert.Equal("All residents", (await LiftControlDatabaseManager.GetLiftAccessGroupsByAccessGroup(accessGroupId)).Single().Group);
            Assert.Contains(await LiftControlDatabaseManager.GetLiftAccessGroups(), g => g.LiftAccessGroupID == group.LiftAccessGroupID);

            LiftController lift = await AddLift("Lift C", 1);
            Assert.True(await LiftControlDatabaseManager.UpdateLiftAccess(group.LiftAccessGroupID, lift.LiftControllerID, new byte[] { 0x01, 0x00 }));
            // A second call for the same group and controller replaces the level, and only one row
            // remains.
            Assert.True(await LiftControlDatabaseManager.UpdateLiftAccess(group.LiftAccessGroupID, lift.LiftControllerID, new byte[] { 0x05, 0x80 }));
            Assert.Equal(new byte[] { 0x05, 0x80 }, (await LiftControlDatabaseManager.GetLiftAccessByGroupAndController(group.LiftAccessGroupID, lift.LiftControllerID)).AccessLevel);
            Assert.Single(await LiftControlDatabaseManager.GetLiftAccessByGroup(group.LiftAccessGroupID));
            Assert.Single(await LiftControlDatabaseManager.GetLiftAccess(), a => a.LiftControllerID == lift.LiftControllerID);

            // Deleting the group also removes its access rows, and the group is no longer found by
            // its AccessGroupID.
            Assert.True(await LiftControlDatabaseManager.DeleteLiftAccessGroup(group.LiftAccessGroupID));
            Assert.Empty(await LiftControlDatabaseManager.GetLiftAccessByGroup(group.LiftAccessGroupID));
            Assert.Empty(await LiftControlDatabaseManager.GetLiftAccessGroupsByAccessGroup(accessGroupId));
            await LiftControlDatabaseManager.DeleteLiftController(lift.LiftControllerID);
        }

        [Fact]
        public async Task EventRecords_AreStoredRaisedAndListedByDay()
        {
            // A unique number used as LiftControllerID with no controller row, so this run's
            // events can be told apart from older ones.
            int liftId = AccessDatabaseFixture.Unique();
            List<object> raised = new List<object>();
            EventHandler record = (sender, e) => raised.Add(sender);
            // OnRecordEvent is static, so the handler is removed in finally to keep later tests
            // from adding to this list.
            LiftControlDatabaseManager.OnRecordEvent += record;
            try
            {
                // A single insert returns the stored record and raises the event with that record
                // as the sender.
                EventRecord single = await LiftControlDatabaseManager.InsertRecordEvent(liftId, 3, 4660, 1, DateTime.Today.AddHours(1));
                Assert.NotNull(single);
                Assert.NotNull(await LiftControlDatabaseManager.InsertRecordEvent(new List<EventRecord>
                {
                    new EventRecord { LiftControllerID = liftId, FloorID = 4, CardNumber = 4661, EventID = 1, Time = DateTime.Today.AddDays(-2) }
                }));
                // An empty list returns null and raises nothing, so the count stays at 2.
                Assert.Null(await LiftControlDatabaseManager.InsertRecordEvent(new List<EventRecord>()));

                Assert.Equal(2, raised.Count);
                Assert.Same(single, raised[0]);
            }
            finally
            {
                LiftControlDatabaseManager.OnRecordEvent -= record;
            }

            Assert.Equal(2, (await LiftControlDatabaseManager.GetRecordEvents()).Count(e => e.LiftControllerID == liftId));
            // GetRecordEventsByDays(0) returns today's record and not the one from two days back,
            // so Single finds card 4660.
            Assert.Equal(4660, (await LiftControlDatabaseManager.GetRecordEventsByDays(0)).Single(e => e.LiftControllerID == liftId).CardNumber);
        }
    }
}

/*
 * Tests for the static AccessControlManager against one shared database: controllers with their
 * doors and schedules, areas, user categories, users and cards, access groups and door access, the
 * list of cards to program, and swipe and alarm events. Each test makes its own rows with unique
 * numbers and addresses from AccessDatabaseFixture, checks them through the manager's list and
 * find methods, and deletes them at the end. Shared listings are filtered by the test's own ids,
 * so rows left by other tests do not change the counts. Static events are subscribed only inside
 * try and removed in finally.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq;
using System.Linq;
using System.Threading.Tasks;
using AccessControlLibrary.AccessController;
using Xunit;
using AccessTimeZone = AccessControlLibrary.AccessController.TimeZone;

namespace Concierge.Tests.AccessControlLibrary
{
    /// <summary>
    /// The named xUnit collection hands every test the one AccessDatabaseFixture and keeps these
    /// tests from running in parallel with others in that collection, which matters because the
    /// manager is static and all tests write to the same database.
    /// </summary>
    [Collection("AccessControlDatabase")]
    public class AccessControlManagerTests
    {
        public AccessControlManagerTests(AccessDatabaseFixture database)
        {
            // The constructor runs before each test, so a failed database setup fails every test
            // here at once.
            Assert.Equal(global::AccessControlLibrary.Global.Status.Success, database.Status);
        }

        [Fact]
        public void Controllers_AddTheirDoorsAndTimeZones_RebuildThemOnANewCount_AndDeleteThemAll()
        {
            var address = AccessDatabaseFixture.ControllerAddress();
            // ControllerAddress gives an address no other controller uses, so this add can
            // succeed.
            Controller controller = AccessControlManager.AddController("Entrance", address, 1, 2, "SN-1", fireTime: 30, interlockingDoors: true);

            Assert.NotNull(controller);
            // A second controller at the same address is refused with null, not an exception.
            Assert.Null(AccessControlManager.AddController("Same IP", address, 2, 1, "SN-2"));
            List<Door> doors = AccessControlManager.ListDoorsByController(controller.ControllerID);
            // Sorted because the order of the listed doors is not relied on.
            Assert.Equal(new[] { 1, 2 }, doors.Select(d => d.DoorNumber).OrderBy(n => n));
            List<AccessTimeZone> zones = AccessControlManager.ListTimeZonesByDoor(doors[0].DoorID);
            // A two-door controller gets sixteen schedules per door, 2 × 16 = 32 rows for the
            // controller.
            Assert.Equal(16, zones.Count);
            Assert.Single(zones, z => z.Enabled && z.TimeZoneIndex == 1 && z.Description == "24/7 Access");

            // Four doors get eight schedules each, and the old doors' schedules go.
            controller = AccessControlManager.FindControllerById(controller.ControllerID);
            Assert.Equal(30, controller.FireTime);
            // The true passed for interlockingDoors is read back as the number 1.
            Assert.Equal(1, controller.InterlockingDoors);
            controller.NumberOfDoors = 4;
            controller.Description = "Entrance, four doors";
            // Raising NumberOfDoors and updating rebuilds the doors, as the counts below show.
            Assert.NotNull(AccessControlManager.UpdateController(controller));
            Assert.Equal("Entrance, four doors", AccessControlManager.ListControllers().Single(c => c.ControllerID == controller.ControllerID).Description);
            doors = AccessControlManager.ListDoorsByController(controller.ControllerID);
            Assert.Equal(4, doors.Count);
            // Four doors with eight schedules each is again 4 × 8 = 32, so the old doors'
            // sixteen-per-door rows must be gone.
            Assert.Equal(32, AccessControlManager.ListTimeZones().Count(z => z.ControllerID == controller.ControllerID));
            Assert.All(doors, d => Assert.Equal(8, AccessControlManager.ListTimeZonesByDoor(d.DoorID).Count));

            // A door access row is added only so the delete below can be shown to remove it too.
            Assert.True(AccessControlManager.InsertDoorAccessByController(controller.ControllerID, new List<DoorAccess>
            {
                new DoorAccess { AccessGroupID = AccessDatabaseFixture.Unique(), AccessLevel = new Binary(new byte[] { 1, 1, 0, 0 }) }
            }));
            // Deleting the controller also removes its doors, door access and schedules, checked
            // one by one next.
            Assert.True(AccessControlManager.DeleteController(controller.ControllerID));
            Assert.Null(AccessControlManager.FindControllerById(controller.ControllerID));
            Assert.Empty(AccessControlManager.ListDoorsByController(controller.ControllerID));
            Assert.Empty(AccessControlManager.ListDoorAccessByController(controller.ControllerID));
            Assert.DoesNotContain(AccessControlManager.ListTimeZones(), z => z.ControllerID == controller.ControllerID);
            // A second delete of the same id reports false.
            Assert.False(AccessControlManager.DeleteController(controller.ControllerID));
        }

        [Fact]
        public void AreasDoorsAndTimeZones_AreEditedAndDeletingAnAreaDetachesItsDoors()
        {
            Area area = AccessControlManager.AddArea("Lobby");
            area.Description = "Main lobby";
            Assert.Equal("Main lobby", AccessControlManager.UpdateArea(area).Description);
            Assert.Contains(AccessControlManager.ListAreas(), a => a.AreaID == area.AreaID && a.Description == "Main lobby");

            Controller controller = AccessControlManager.AddController("Lobby doors", AccessDatabaseFixture.ControllerAddress(), 1, 1, "SN-3");
            // A controller made with one door gives exactly one door, so Single holds.
            Door door = AccessControlManager.ListDoorsByController(controller.ControllerID).Single();
            door.AreaID = area.AreaID;
            door.Description = "Lobby front";
            door.OpenTime = 8;
            Assert.NotNull(AccessControlManager.UpdateDoor(door));
            // The door is read back through the area to show that UpdateDoor stored its new
            // AreaID.
            Door stored = AccessControlManager.ListDoorsByArea(area.AreaID).Single();
            Assert.Equal("Lobby front", stored.Description);
            Assert.Equal(8, stored.OpenTime);

            AccessTimeZone zone = AccessControlManager.ListTimeZonesByDoor(door.DoorID).Single(z => z.TimeZoneIndex == 2);
            zone.Enabled = true;
            zone.StartTime = new TimeSpan(7, 30, 0);
            zone.SelectedDays = 0x3E;
            // The result of UpdateTimeZone is not checked; the schedule is re-read from storage
            // instead.
            AccessControlManager.UpdateTimeZone(zone);
            AccessTimeZone storedZone = AccessControlManager.ListTimeZonesByDoor(door.DoorID).Single(z => z.TimeZoneIndex == 2);
            Assert.True(storedZone.Enabled);
            Assert.Equal(new TimeSpan(7, 30, 0), storedZone.StartTime);
            Assert.Equal(0x3E, storedZone.SelectedDays);
            Assert.True(AccessControlManager.DeleteTimeZone(zone.TimeZoneID));
            // Deleting one schedule leaves 16 − 1 = 15 for the door.
            Assert.Equal(15, AccessControlManager.ListTimeZonesByDoor(door.DoorID).Count);

            Assert.True(AccessControlManager.DeleteArea(area));
            Assert.DoesNotContain(AccessControlManager.ListAreas(), a => a.AreaID == area.AreaID);
            // Deleting the area keeps its door and sets the door's AreaID to null.
            Assert.Null(AccessControlManager.ListDoors().Single(d => d.DoorID == door.DoorID).AreaID);

            Assert.True(AccessControlManager.DeleteDoor(door.DoorID));
            // Deleting a door removes its schedules; the controller is then removed without
            // checking the result.
            Assert.Empty(AccessControlManager.ListTimeZonesByDoor(door.DoorID));
            AccessControlManager.DeleteController(controller.ControllerID);
        }

        [Fact]
        public void UsersCategoriesAndCards_FollowTheirUser()
        {
            UserCategory category = AccessControlManager.AddUserCategory("Residents");
            category.Category = "Residents, east";
            AccessControlManager.UpdateUserCategory(category);
            Assert.Contains(AccessControlManager.ListUserCategory(), c => c.UserCategoryID == category.UserCategoryID && c.Category == "Residents, east");

            UserAccess user = AccessControlManager.AddUserAccess(new UserAccess { Firstname = "Ada", Surname = "Byron", Enabled = true, Gender = 1, PIN = "1234", UserCategoryID = category.UserCategoryID });
            // AddUserAccess stamps DateCreated itself, here with today's date.
            Assert.Equal(DateTime.Today, user.DateCreated.Date);
            int number = AccessDatabaseFixture.Unique();
            Card card = AccessControlManager.AddCard(number, new DateTime(2030, 5, 1, 17, 45, 0), user.UserID, 1);
            Assert.NotNull(card);
            // A second card with the same number is refused with null.
            Assert.Null(AccessControlManager.AddCard(number, new DateTime(2030, 5, 1), user.UserID, 1));
            Assert.Equal(user.UserID, AccessControlManager.UserAccessByCard(number).UserID);
            // The new expiry is given at 09:00 on 1 June 2030 and comes back as midnight of that
            // day, so only the date part is kept.
            Assert.Equal(new DateTime(2030, 6, 1), AccessControlManager.UpdateCard(card.CardID, true, new DateTime(2030, 6, 1, 9, 0, 0)).ExpiryDate);
            // UpdateCardAccess returns the card with its new AccessGroupID.
            Assert.Equal(5, AccessControlManager.UpdateCardAccess(card.CardID, 5).AccessGroupID);
            Assert.Single(AccessControlManager.ListUserAccessByCategory(category.UserCategoryID), u => u.UserID == user.UserID);

            // Disabling the user disables the card.
            user.Enabled = false;
            user.Surname = "Lovelace";
            // Updating the user with Enabled false also disables the user's card, checked on the
            // next line.
            Assert.Equal("Lovelace", AccessControlManager.UpdateUserAccess(user).Surname);
            Assert.False(AccessControlManager.ListCardsByUser(user.UserID).Single().Enabled);

            Assert.True(AccessControlManager.DeleteUserCategory(category));
            // Deleting the category keeps the user and sets its UserCategoryID to null.
            Assert.Null(AccessControlManager.ListUserAccess().Single(u => u.UserID == user.UserID).UserCategoryID);

            AccessControlManager.AddCard(AccessDatabaseFixture.Unique(), new DateTime(2030, 5, 1), user.UserID, 1);
            // The user now has the first card and this second one.
            Assert.Equal(2, AccessControlManager.ListCardsByUser(user.UserID).Count);
            Assert.True(AccessControlManager.DeleteCard(card.CardID));
            Assert.Single(AccessControlManager.ListCards(), c => c.UserID == user.UserID);
            Assert.True(AccessControlManager.DeleteUserAccess(user.UserID));
            // Deleting the user also removes its remaining card.
            Assert.Empty(AccessControlManager.ListCardsByUser(user.UserID));
            Assert.DoesNotContain(AccessControlManager.ListUserAccess(), u => u.UserID == user.UserID);
            // DeleteCardsByUser still reports true when the user has no cards left.
            Assert.True(AccessControlManager.DeleteCardsByUser(user.UserID));
        }

        [Fact]
        public async Task AccessGroupsAndDoorAccess_GiveTheCardsToProgram()
        {
            // A unique number with no category row added for it; the group only stores it.
            int categoryId = AccessDatabaseFixture.Unique();
            AccessGroup group = AccessControlManager.AddAccessGroup(new AccessGroup { Group = "Staff", UserCategoryID = categoryId });
            // The update is passed a new object holding just the group's id and new name.
            AccessControlManager.UpdateAccessGroup(new AccessGroup { AccessGroupID = group.AccessGroupID, Group = "All staff" });
            Assert.Equal("All staff", AccessControlManager.ListAccessGroupsByCategory(categoryId).Single().Group);
            Assert.Contains(AccessControlManager.ListAccessGroups(), g => g.AccessGroupID == group.AccessGroupID);

            Controller first = AccessControlManager.AddController("Staff door", AccessDatabaseFixture.ControllerAddress(), 1, 1, "SN-4");
            Controller second = AccessControlManager.AddController("Store", AccessDatabaseFixture.ControllerAddress(), 1, 2, "SN-5");
            // The access of a group to a controller is one row, replaced on update.
            Assert.True(AccessControlManager.UpdateDoorAccess(group.AccessGroupID, first.ControllerID, new Binary(new byte[] { 1, 0, 0, 0 })));
            // A second update for the same group and controller replaces the first row instead of
            // adding one, so the read-back gives the later bytes.
            Assert.True(AccessControlManager.UpdateDoorAccess(group.AccessGroupID, first.ControllerID, new Binary(new byte[] { 1, 1, 0, 0 })));
            Assert.Equal(new byte[] { 1, 1, 0, 0 }, AccessControlManager.ListDoorAccessByGroupAndController(group.AccessGroupID, first.ControllerID).AccessLevel.ToArray());
            Assert.True(AccessControlManager.InsertDoorAccessByController(second.ControllerID, new List<DoorAccess>
            {
                new DoorAccess { AccessGroupID = group.AccessGroupID, AccessLevel = new Binary(new byte[] { 0, 1, 0, 0 }), Description = "Store" }
            }));
            Assert.Equal("Store", AccessControlManager.ListDoorAccessByController(second.ControllerID).Single().Description);
            // One row per controller: the replaced row on the first and the inserted row on the
            // second.
            Assert.Equal(2, AccessControlManager.ListDoorAccessByGroup(group.AccessGroupID).Count);
            Assert.Equal(2, AccessControlManager.ListDoorAccess().Count(a => a.AccessGroupID == group.AccessGroupID));

            // Only an enabled card that has not expired is programmed, once per controller.
            UserAccess user = AccessControlManager.AddUserAccess(new UserAccess { Firstname = "Grace", Surname = "Hopper", Enabled = true, PIN = "4321" });
            int number = AccessDatabaseFixture.Unique();
            // Three cards for one group: one valid for a year, one that expired yesterday, and one
            // made valid and then disabled on the next lines.
            AccessControlManager.AddCard(number, DateTime.Today.AddYears(1), user.UserID, 1, group.AccessGroupID);
            AccessControlManager.AddCard(AccessDatabaseFixture.Unique(), DateTime.Today.AddDays(-1), user.UserID, 1, group.AccessGroupID);
            Card disabled = AccessControlManager.AddCard(AccessDatabaseFixture.Unique(), DateTime.Today.AddYears(1), user.UserID, 1, group.AccessGroupID);
            AccessControlManager.UpdateCard(disabled.CardID, false, disabled.ExpiryDate);

            // Filtered by the test's own group, since other rows in the shared database may also
            // be programmed.
            List<AccessControlManager.CardsToProgram> program = (await AccessControlManager.CardProgramAsync()).Where(p => p.AccessGroupID == group.AccessGroupID).ToList();
            Assert.Equal(new[] { first.ControllerID, second.ControllerID }, program.Select(p => p.ControllerID).OrderBy(id => id));
            // Only the valid card appears, once for each of the two controllers.
            Assert.All(program, p => Assert.Equal(number, p.CardNumber));
            Assert.All(program, p => Assert.Equal("Grace Hopper", p.Name));
            Assert.All(program, p => Assert.Equal("4321", p.PIN));
            // Each entry carries the access bytes of its own controller's door access row.
            Assert.Equal(new byte[] { 0, 1, 0, 0 }, program.Single(p => p.ControllerID == second.ControllerID).AccessLevel);

            Assert.True(AccessControlManager.DeleteAccessGroup(group.AccessGroupID));
            Assert.Empty(AccessControlManager.ListDoorAccessByGroup(group.AccessGroupID));
            // Deleting the group removes its door access rows, and deleting it again reports
            // false.
            Assert.False(AccessControlManager.DeleteAccessGroup(group.AccessGroupID));
            AccessControlManager.DeleteUserAccess(user.UserID);
            AccessControlManager.DeleteController(first.ControllerID);
            AccessControlManager.DeleteController(second.ControllerID);
        }

        [Fact]
        public void SwipeAndAlarmEvents_AreStoredRaisedAndListedInTimeOrder()
        {
            // A unique number used as the controller id with no controller row; events are stored
            // for it all the same.
            int controllerId = AccessDatabaseFixture.Unique();
            DateTime today = DateTime.Today;
            List<object> raised = new List<object>();
            // The handler records the sender, which is the inserted event, or the list for a list
            // insert.
            EventHandler record = (sender, e) => raised.Add(sender);
            AccessControlManager.OnCardSwipeEvent += record;
            AccessControlManager.OnAlarmEvent += record;
            try
            {
                // Times are chosen out of order: swipe at 03:00, alarm at 02:00, listed swipes at
                // 01:00 and three days ago, and a listed alarm three days ago.
                CardSwipeEvent swipe = AccessControlManager.InsertCardSwipeEvent(controllerId, 1, 4660, 1, today.AddHours(3));
                AlarmEvent alarm = AccessControlManager.InsertAlarmEvent(controllerId, null, 3, today.AddHours(2));
                AccessControlManager.InsertCardSwipeEvent(new List<CardSwipeEvent>
                {
                    new CardSwipeEvent { ControllerID = controllerId, DoorID = 2, CardNumber = 4661, EventID = 1, Time = today.AddHours(1) },
                    new CardSwipeEvent { ControllerID = controllerId, DoorID = 2, CardNumber = 4662, EventID = 1, Time = today.AddDays(-3) }
                });
                AccessControlManager.InsertAlarmEvent(new List<AlarmEvent> { new AlarmEvent { ControllerID = controllerId, DoorID = 1, EventID = 4, Time = today.AddDays(-3) } });

                // Four insert calls raise four events: a list insert raises once for the whole
                // list, not once per item.
                Assert.Equal(4, raised.Count);
                Assert.Same(swipe, raised[0]);
                Assert.Same(alarm, raised[1]);
                // For a list insert the sender is the list itself.
                Assert.IsType<List<CardSwipeEvent>>(raised[2]);
            }
            finally
            {
                // The events are static, so the handler is removed even when an assertion fails,
                // or it would outlive this test.
                AccessControlManager.OnCardSwipeEvent -= record;
                AccessControlManager.OnAlarmEvent -= record;
            }

            Assert.Equal(3, AccessControlManager.ListCardSwipeEvents().Count(e => e.ControllerID == controllerId));
            // With 0 days only today's two swipes, at 01:00 and 03:00, are counted; the one from
            // three days ago is not.
            Assert.Equal(2, AccessControlManager.ListCardSwipeEventsByDays(0).Count(e => e.ControllerID == controllerId));
            Assert.Equal(2, AccessControlManager.ListAlarmEvents().Count(e => e.ControllerID == controllerId));
            // With −1 only today's alarm comes back, the one inserted with a null door.
            Assert.Null(AccessControlManager.ListAlarmEventsByDays(-1).Single(e => e.ControllerID == controllerId).DoorID);

            // Today's events, stored out of time order, come back merged by their time.
            List<AccessControlManager.RecentEvents> recent = AccessControlManager.RetrieveRecentEvents(0)
                .Where(e => (e._AlarmEvent?.ControllerID ?? e._CardSwipeEvent.ControllerID) == controllerId).ToList();
            // Today's events in time order: the 01:00 swipe of card 4661, the 02:00 alarm shown as
            // 0, then the 03:00 swipe of card 4660.
            Assert.Equal(new[] { 4661, 0, 4660 }, recent.Select(e => e._CardSwipeEvent?.CardNumber ?? 0));
            // ListEvents is only checked to return a list.
            Assert.NotNull(AccessControlManager.ListEvents());
        }
    }
}

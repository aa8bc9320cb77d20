/*
 * Runs add, edit, list and remove for buildings, groups and residents through the static
 * DirectoryManager against the shared database. Each test marks its rows with a GUID so that it
 * finds them among rows left behind by other runs. Each remove is repeated to check that a missing
 * ID gives false rather than an exception.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using ConciergeDatabase.v2;
using ConciergeDatabase.v2.Directory;
using Xunit;

namespace Concierge.Tests.ConciergeDatabase
{
    [Collection("ConciergeDatabase")]
    public class DirectoryTests
    {
        /// <summary>
        /// The shared ServerFixture has already tried to set the connection; a failed status stops
        /// each test here before it touches the database.
        /// </summary>
        public DirectoryTests(ServerFixture server)
        {
            Assert.Equal(Global.Status.Success, server.Status);
        }

        [Fact]
        public async Task ABuilding_IsAddedEditedListedAndRemoved()
        {
            string street = "1 Main St " + Guid.NewGuid();
            Assert.True(await DirectoryManager.AddBuilding(new Building { AddressLine1 = street, AddressLine2 = "Flat 2", County = "Kent", PostCode = "AB1 2CD" }));
            Building building = (await DirectoryManager.ListBuildings()).Single(b => b.AddressLine1 == street);

            building.PostCode = "ZZ9 9ZZ";
            Assert.True(await DirectoryManager.EditBuilding(building));
            Building edited = (await DirectoryManager.ListBuildings()).Single(b => b.BuildingID == building.BuildingID);
            Assert.Equal("ZZ9 9ZZ", edited.PostCode);
            Assert.Equal("Flat 2", edited.AddressLine2);

            Assert.True(await DirectoryManager.RemoveBuilding(building.BuildingID));
            // The row is gone, so a second remove and an edit of the same ID both return false.
            Assert.False(await DirectoryManager.RemoveBuilding(building.BuildingID));
            Assert.False(await DirectoryManager.EditBuilding(building));
            Assert.DoesNotContain(await DirectoryManager.ListBuildings(), b => b.BuildingID == building.BuildingID);
        }

        [Fact]
        public async Task AGroup_IsAddedAndRemoved()
        {
            string name = "Visitors " + Guid.NewGuid();
            Assert.True(await DirectoryManager.AddGroup(name));
            // Group.Groups holds the group name.
            Group group = (await DirectoryManager.ListGroups()).Single(g => g.Groups == name);

            Assert.True(await DirectoryManager.RemoveGroup(group.GroupID));
            Assert.False(await DirectoryManager.RemoveGroup(group.GroupID));
            Assert.DoesNotContain(await DirectoryManager.ListGroups(), g => g.GroupID == group.GroupID);
        }

        [Fact]
        public async Task AResident_IsAddedListedWithItsRoomGroupAndNetwork_EditedAndRemoved()
        {
            string name = Guid.NewGuid().ToString();
            string group = "Residents " + name;
            Assert.True(await DirectoryManager.AddGroup(group));
            int groupId = (await DirectoryManager.ListGroups()).Single(g => g.Groups == group).GroupID;
            long plot = new Random().Next(100000, 999999);
            int changes = 0;
            // Counts OnResidentChanged raises. The add, edit and first remove each raise once,
            // giving 3; the failed second remove and the group add do not.
            EventHandler counter = (sender, e) => changes++;
            DirectoryManager.OnResidentChanged += counter;
            try
            {
                // The phone number is derived from the room: site 1, then building, floor and room
                // as two digits each, so 1, 2, 3, 4 give "1020304". The SIP extension is listed
                // back as the string "1020399".
                Assert.True(await DirectoryManager.AddResident(new Resident { Firstname = name, Surname = "Smith", GroupID = groupId },
                    new Room { PlotNumber = plot, IsMaster = true, SiteNumber = 1, BuildingNumber = 2, FloorNumber = 3, RoomNumber = 4 },
                    new Network { IpAddress = "127.0.0.5", SipExtention = 1020399 }));

                ResidentData resident = (await DirectoryManager.ListResidentData()).Single(r => r._resident.Firstname == name);
                Assert.Equal(plot, resident._room.PlotNumber);
                Assert.True(resident._room.IsMaster);
                Assert.Equal(group, resident._group.Groups);
                Assert.Equal("127.0.0.5", resident._network.IpAddress);
                Assert.Equal("127.0.0.5", resident._tele._ipAddress);
                Assert.Equal("1020399", resident._tele._extensionNumbers);
                Assert.Equal("1020304", resident._tele._resNumbers);
                // A new resident has no MonitorLastSeen value.
                Assert.Null(resident._system.MonitorLastSeen);

                // Edited as the basic window does it: with no network entry, which stays as it was.
                resident._resident.Surname = "Jones";
                resident._room.FloorNumber = 5;
                // A null network leaves the stored network as it was, while the number is rebuilt
                // from the room, so floor 5 gives "1020504".
                Assert.True(await DirectoryManager.EditResident(resident._resident, resident._room, null));
                ResidentData edited = (await DirectoryManager.ListResidentData()).Single(r => r._resident.Firstname == name);
                Assert.Equal("Jones", edited._resident.Surname);
                Assert.Equal("1020504", edited._tele._resNumbers);
                Assert.Equal("127.0.0.5", edited._network.IpAddress);

                Assert.True(await DirectoryManager.RemoveResident(resident._resident.ResidentID));
                Assert.False(await DirectoryManager.RemoveResident(resident._resident.ResidentID));
                Assert.DoesNotContain(await DirectoryManager.ListResidentData(), r => r._resident.Firstname == name);
                Assert.Equal(3, changes);
            }
            finally
            {
                // The event is static and outlives the test, so the handler is removed even when
                // an assertion fails.
                DirectoryManager.OnResidentChanged -= counter;
            }
        }
    }
}

using System;
using System.Data.SqlClient;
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
            Assert.False(await DirectoryManager.RemoveBuilding(building.BuildingID));
            Assert.False(await DirectoryManager.EditBuilding(building));
            Assert.DoesNotContain(await DirectoryManager.ListBuildings(), b => b.BuildingID == building.BuildingID);
        }

        [Fact]
        public async Task AGroup_IsAddedAndRemoved()
        {
            string name = "Visitors " + Guid.NewGuid();
            Assert.True(await DirectoryManager.AddGroup(name));
            Group group = (await DirectoryManager.ListGroups()).Single(g => g.Groups == name);

            Assert.True(await DirectoryManager.RemoveGroup(group.GroupID));
            Assert.False(await DirectoryManager.RemoveGroup(group.GroupID));
            Assert.DoesNotContain(await DirectoryManager.ListGroups(), g => g.GroupID == group.GroupID);
        }

        [Fact]
        public async Task Residents_AreListedWithTheirRoomGroupAndNetwork()
        {
            // The resident windows that add residents come later; the rows are made here in SQL.
            string name = Guid.NewGuid().ToString();
            string group = "Residents " + name;
            Assert.True(await DirectoryManager.AddGroup(group));
            int groupId = (await DirectoryManager.ListGroups()).Single(g => g.Groups == group).GroupID;
            long plot = new Random().Next(100000, 999999);
            int roomId = Insert("INSERT INTO [dbo].[Rooms] ([PlotNumber], [BuildingID], [IsMaster], [SiteNumber], [BuildingNumber], [FloorNumber], [RoomNumber]) VALUES (@plot, 0, 1, 1, 2, 3, 4)",
                "SELECT [RoomID] FROM [dbo].[Rooms] WHERE [PlotNumber] = @plot", new SqlParameter("@plot", plot));
            int residentId = Insert("INSERT INTO [dbo].[Residents] ([Firstname], [Surname], [RoomID], [GroupID]) VALUES (@name, N'Smith', @room, @group)",
                "SELECT [ResidentID] FROM [dbo].[Residents] WHERE [Firstname] = @name", new SqlParameter("@name", name), new SqlParameter("@room", roomId), new SqlParameter("@group", groupId));
            Insert("INSERT INTO [dbo].[Networks] ([ResidentID], [IpAddress], [SipExtention]) VALUES (@resident, N'127.0.0.5', 1020304)",
                "SELECT [NetworkID] FROM [dbo].[Networks] WHERE [ResidentID] = @resident", new SqlParameter("@resident", residentId));
            string alone = Guid.NewGuid().ToString();
            Insert("INSERT INTO [dbo].[Residents] ([Firstname], [Surname]) VALUES (@name, N'Jones')",
                "SELECT [ResidentID] FROM [dbo].[Residents] WHERE [Firstname] = @name", new SqlParameter("@name", alone));

            var residents = await DirectoryManager.ListResidentData();

            ResidentData resident = residents.Single(r => r._resident.Firstname == name);
            Assert.Equal(plot, resident._room.PlotNumber);
            Assert.True(resident._room.IsMaster);
            Assert.Equal(group, resident._group.Groups);
            Assert.Equal("127.0.0.5", resident._network.IpAddress);
            Assert.Equal("127.0.0.5", resident._tele._ipAddress);
            Assert.Equal("1020304", resident._tele._extensionNumbers);
            Assert.Equal("1020304", resident._tele._resNumbers);
            Assert.Null(resident._system.MonitorLastSeen);
            // Without a room, group or network the resident keeps the empty entities.
            ResidentData single = residents.Single(r => r._resident.Firstname == alone);
            Assert.Equal(0, single._room.RoomID);
            Assert.Null(single._group.Groups);
            Assert.Null(single._tele._ipAddress);
        }

        /// <summary>
        /// Runs the insert in ConciergeDirectory and gives the ID the select then reads.
        /// </summary>
        private static int Insert(string insert, string select, params SqlParameter[] parameters)
        {
            SqlConnectionStringBuilder builder = new SqlConnectionStringBuilder(ServerFixture.ConnectionString) { InitialCatalog = "ConciergeDirectory" };
            using (SqlConnection connection = new SqlConnection(builder.ConnectionString))
            {
                connection.Open();
                using (SqlCommand command = new SqlCommand(insert, connection))
                {
                    command.Parameters.AddRange(parameters);
                    command.ExecuteNonQuery();
                    command.Parameters.Clear();
                    command.CommandText = select;
                    command.Parameters.AddRange(parameters);
                    return (int)command.ExecuteScalar();
                }
            }
        }
    }
}

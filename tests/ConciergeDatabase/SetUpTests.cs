/*
 * Checks start-up against the shared database server. The fixture must already report success. The
 * defaults loader is run before and after SetConnectionString is called again with the same
 * connection string, and afterwards every name in RequiredGroups must appear exactly once among
 * the listed groups. A second test checks that an empty connection string gives
 * NoConnectionString.
 */
using System.Linq;
using System.Threading.Tasks;
using ConciergeDatabase;
using ConciergeDatabase.v2;
using ConciergeDatabase.v2.Directory;
using Xunit;

namespace Concierge.Tests.ConciergeDatabase
{
    [Collection("ConciergeDatabase")]
    public class SetUpTests
    {
        private readonly ServerFixture _server;

        public SetUpTests(ServerFixture server)
        {
            _server = server;
        }

        [Fact]
        public async Task SetConnectionString_InitialisesTheDatabasesAndStartUpSeedsEachDefaultGroupOnce()
        {
            Assert.Equal(Global.Status.Success, _server.Status);

            // The program builds one at every start; a second start runs the script again and
            // must neither lose the groups nor add them again.
            ServerFixture.RunAsyncVoid(() => new LoadDefaultsOnStartup());
            // SetConnectionString must succeed again on a database that is already set up, so
            // calling it twice is allowed.
            Assert.Equal(Global.Status.Success, await Global.SetConnectionString(ServerFixture.ConnectionString));
            ServerFixture.RunAsyncVoid(() => new LoadDefaultsOnStartup());

            var groups = await DirectoryManager.ListGroups();
            foreach (string name in LoadDefaultsOnStartup.RequiredGroups)
                Assert.Single(groups, g => g.Groups == name);
        }

        [Fact]
        public async Task SetConnectionString_WithAnEmptyString_GivesNoConnectionString()
        {
            Assert.Equal(Global.Status.NoConnectionString, await Global.SetConnectionString(""));
        }
    }
}

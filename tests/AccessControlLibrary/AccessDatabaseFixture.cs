using System;
using System.Threading.Tasks;
using AccessControlLibrary;
using Xunit;

namespace Concierge.Tests.AccessControlLibrary
{
    /// <summary>
    /// Sets the connection once, as a caller of the library does, against the SQL Server stand-in
    /// (started on 127.0.0.1,1433 by test.sh; CONCIERGE_SQL points elsewhere for other runs).
    /// </summary>
    public class AccessDatabaseFixture : IAsyncLifetime
    {
        public static readonly string ConnectionString =
            Environment.GetEnvironmentVariable("CONCIERGE_SQL") ?? "Data Source=127.0.0.1,1433;User ID=sa;Password=concierge";

        private static readonly Random _random = new Random();

        public Global.Status Status { get; private set; }

        public async Task InitializeAsync()
        {
            Status = await Global.SetConnectionString(ConnectionString);
        }

        public Task DisposeAsync()
        {
            return Task.CompletedTask;
        }

        /// <summary>
        /// A number no earlier run has used, so that rows left in the databases do not meet the
        /// unique checks of the managers.
        /// </summary>
        public static int Unique()
        {
            lock (_random)
                return _random.Next(1, 1 << 24);
        }

        /// <summary>
        /// A loopback address that is only stored, never reached, unique in the same way.
        /// </summary>
        public static System.Net.IPEndPoint ControllerAddress()
        {
            int n = Unique();
            return new System.Net.IPEndPoint(new System.Net.IPAddress(new byte[] { 127, (byte)(n >> 16), (byte)(n >> 8), (byte)n }), 4370);
        }
    }

    /// <summary>
    /// The managers hold static connection state and Global.DeleteDatabase empties every table, so
    /// these tests run one at a time.
    /// </summary>
    [CollectionDefinition("AccessControlDatabase")]
    public class AccessDatabaseCollection : ICollectionFixture<AccessDatabaseFixture>
    {
    }
}

using System;
using System.Threading;
using System.Threading.Tasks;
using ConciergeDatabase.v2;
using Xunit;

namespace Concierge.Tests.ConciergeDatabase
{
    /// <summary>
    /// Sets the connection once, as the program does at start, against the SQL Server stand-in
    /// (started on 127.0.0.1,1433 by test.sh; CONCIERGE_SQL points elsewhere for other runs).
    /// </summary>
    public class ServerFixture : IAsyncLifetime
    {
        public static readonly string ConnectionString =
            Environment.GetEnvironmentVariable("CONCIERGE_SQL") ?? "Data Source=127.0.0.1,1433;User ID=sa;Password=concierge";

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
        /// Runs an async void method and waits until it has finished, by counting the operations
        /// it reports to the synchronization context it started on.
        /// </summary>
        public static void RunAsyncVoid(Action start)
        {
            CountingContext context = new CountingContext();
            SynchronizationContext previous = SynchronizationContext.Current;
            SynchronizationContext.SetSynchronizationContext(context);
            try
            {
                start();
            }
            finally
            {
                SynchronizationContext.SetSynchronizationContext(previous);
            }
            Assert.True(context.Done.Wait(TimeSpan.FromSeconds(30)), "the async void method did not finish");
        }

        private class CountingContext : SynchronizationContext
        {
            private int _running;
            public readonly ManualResetEventSlim Done = new ManualResetEventSlim(false);

            public override void OperationStarted()
            {
                Interlocked.Increment(ref _running);
            }

            public override void OperationCompleted()
            {
                if (Interlocked.Decrement(ref _running) == 0)
                    Done.Set();
            }

            public override void Post(SendOrPostCallback d, object state)
            {
                ThreadPool.QueueUserWorkItem(_ => d(state));
            }
        }
    }

    /// <summary>
    /// The managers hold static connection state and some jobs clear whole tables, so these tests
    /// run one at a time.
    /// </summary>
    [CollectionDefinition("ConciergeDatabase")]
    public class ServerCollection : ICollectionFixture<ServerFixture>
    {
    }
}

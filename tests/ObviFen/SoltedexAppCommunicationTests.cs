using System;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ObviFen;
using Xunit;

namespace Concierge.Tests.ObviFen
{
    public class SoltedexAppCommunicationTests
    {
        public SoltedexAppCommunicationTests()
        {
            // SendToApp waits a second on a pool thread for a connection that Mono completes on
            // another pool thread, and Mono adds pool threads only about every half second once
            // its few are busy: the test starts with four idle pool threads.
            using (CountdownEvent started = new CountdownEvent(4))
                Task.WaitAll(Enumerable.Range(0, 4).Select(i => Task.Run(() => { started.Signal(); started.Wait(TimeSpan.FromSeconds(10)); })).ToArray());
        }

        [Fact]
        public void SendToApp_IsReceivedByTheAppListeningOnItsOutgoingPort()
        {
            int deskPort = Peers.FreePort(), otherPort = Peers.FreePort();
            SoltedexAppCommunication desk = new SoltedexAppCommunication(deskPort, otherPort);
            SoltedexAppCommunication other = new SoltedexAppCommunication(otherPort, deskPort);
            TaskCompletionSource<string> received = new TaskCompletionSource<string>();
            other.OnReceived += (sender, e) => received.TrySetResult(sender as string);
            try
            {
                // Sent from a pool thread: the runner's own threads may all be blocked in waits,
                // and the peer waits only a second for the text once it takes the connection.
                Task.Run(() => desk.SendToApp("Update Events"));

                Assert.True(received.Task.Wait(TimeSpan.FromSeconds(10)));
                Assert.Equal("Update Events", received.Task.Result);
            }
            finally
            {
                desk.StopAppCommunication();
                other.StopAppCommunication();
            }

            // Stopped, the desk does not listen again.
            Thread.Sleep(500);
            Assert.Throws<System.Net.Sockets.SocketException>(() => new System.Net.Sockets.TcpClient("127.0.0.1", deskPort));
        }
    }
}

/*
 * Starts MonitorResponse on a free port and writes one newline-ended line holding two log entries,
 * as a monitor would. It then checks that MonitorResponseReceived is raised once per entry, with
 * each field under a capitalized key. The server is stopped in finally, so the port is released
 * even when an assertion fails.
 */
using System;
using System.Collections.Generic;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using ObviFen;
using Xunit;

namespace Concierge.Tests.ObviFen
{
    public class MonitorResponseTests
    {
        [Fact]
        public void MonitorResponse_RaisesTheFieldsOfAMonitorsReplyLine()
        {
            int port = Peers.FreePort();
            MonitorResponse server = new MonitorResponse();
            TaskCompletionSource<Dictionary<string, string>> raised = new TaskCompletionSource<Dictionary<string, string>>();
            TaskCompletionSource<Dictionary<string, string>> second = new TaskCompletionSource<Dictionary<string, string>>();
            // The first event fills raised and any later one fills second, so the two sources tell
            // the entries apart by arrival order.
            server.MonitorResponseReceived += (sender, e) => { if (!raised.TrySetResult(e)) second.TrySetResult(e); };
            server.StartTcpServer(port);
            try
            {
                using (TcpClient monitor = new TcpClient("127.0.0.1", port))
                {
                    byte[] line = Encoding.ASCII.GetBytes("<?xml version=\"1.0\"?><concierge><log><type>message</type><logId>77</logId>"
                        + "<ipAddress>127.0.0.1</ipAddress><state>read</state><content>Parcel at the desk</content></log>"
                        + "<log><type>message</type><logId>78</logId><ipAddress>127.0.0.1</ipAddress><state>received</state><content>Lift out of order</content></log></concierge>\n");
                    monitor.GetStream().Write(line, 0, line.Length);

                    // Both waits are bounded at ten seconds, so a missing event fails the test
                    // instead of hanging it.
                    Assert.True(raised.Task.Wait(TimeSpan.FromSeconds(10)));
                    Assert.True(second.Task.Wait(TimeSpan.FromSeconds(10)));
                    Assert.Equal("78", second.Task.Result["LogId"]);
                }
            }
            finally
            {
                server.StopTcpServer();
            }

            // Reading this result after stopping the server is fine, because the task had already
            // completed when Wait returned true above.
            Dictionary<string, string> reply = raised.Task.Result;
            Assert.Equal("message", reply["Type"]);
            Assert.Equal("77", reply["LogId"]);
            Assert.Equal("127.0.0.1", reply["IpAddress"]);
            Assert.Equal("read", reply["State"]);
            Assert.Equal("Parcel at the desk", reply["Content"]);
        }
    }
}

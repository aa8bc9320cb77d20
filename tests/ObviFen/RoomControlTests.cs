/*
 * Drives RoomControl.SendRoomCommand against a one-shot fake monitor. It checks the XML command
 * RoomControl writes and the dictionary it both returns and raises through RoomResponse. One case
 * has a monitor that answers; the other has a monitor that never answers.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using ObviFen;
using Xunit;

namespace Concierge.Tests.ObviFen
{
    public class RoomControlTests
    {
        /// <summary>
        /// Plays a flat monitor on 127.0.0.1: takes one command line and answers it with
        /// <paramref name="reply"/>, or holds the connection without answering when it is null.
        /// </summary>
        private static (IPEndPoint Monitor, Task<XElement> Command) MonitorPeer(string reply)
        {
            // Port 0 gets a free port; the endpoint returned below is read before any client
            // connects, while the listener is still bound.
            TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            Task<XElement> command = Task.Run(async () =>
            {
                TcpClient client = await listener.AcceptTcpClientAsync();
                // Stopped after the single accept, so each peer takes exactly one connection.
                listener.Stop();
                string line = await new StreamReader(client.GetStream(), Encoding.UTF8).ReadLineAsync();
                // When reply is null, the peer blocks on a one-byte read, so Command completes
                // only once RoomControl closes or writes on the connection.
                if (reply != null)
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(reply + "\n");
                    await client.GetStream().WriteAsync(bytes, 0, bytes.Length);
                }
                else
                    await client.GetStream().ReadAsync(new byte[1], 0, 1);
                // The command is parsed only after the answer is sent, so a malformed command
                // surfaces as a fault when awaiting Command rather than blocking the reply.
                return XElement.Parse(line);
            });
            return ((IPEndPoint)listener.LocalEndpoint, command);
        }

        private static async Task<(Dictionary<string, string> Reply, Dictionary<string, string> Raised)> Send(IPEndPoint monitor, RoomControl.ControlType type, Dictionary<string, string> values)
        {
            RoomControl roomControl = new RoomControl();
            Dictionary<string, string> raised = null;
            // The handler keeps the event's dictionary so the tests can check it is the same
            // instance SendRoomCommand returns.
            roomControl.RoomResponse += (sender, e) => raised = e.Item;
            Dictionary<string, string> reply = await roomControl.SendRoomCommand(monitor, type, values);
            return (reply, raised);
        }

        [Theory]
        [InlineData("OK")]
        [InlineData("ERROR")]
        public async Task SendRoomCommand_SendsTheCommandAndGivesTheMonitorsAnswer(string answer)
        {
            // The answer carries no ipAddress or logId, so the IpAddress and LogId checked below
            // must come from the values passed or from the monitor endpoint.
            var peer = MonitorPeer("<?xml version=\"1.0\"?><concierge><control><type>DndOverride</type><response>" + answer + "</response><state>1</state></control></concierge>");

            // The ampersand must be escaped in the command's XML, or XElement.Parse in the peer
            // throws.
            var (reply, raised) = await Send(peer.Monitor, RoomControl.ControlType.DndOverride,
                new Dictionary<string, string> { { "Name", "Ann & Bo" }, { "LogId", "42" }, { "LocalIpAddress", "127.0.0.1" } });

            XElement command = await peer.Command;
            Assert.Equal("DndOverride", (string)command.Element("control").Element("type"));
            Assert.Equal("Ann & Bo", (string)command.Element("control").Element("name"));
            Assert.Equal("42", (string)command.Element("control").Element("logId"));
            Assert.Equal("127.0.0.1", (string)command.Element("control").Element("localIpAddress"));
            Assert.Equal(answer, reply["RESPONSE"]);
            Assert.Equal("127.0.0.1", reply["IpAddress"]);
            Assert.Equal("42", reply["LogId"]);
            Assert.Equal("1", reply["State"]);
            // Same instance, not just equal contents: the raised dictionary is the returned one.
            Assert.Same(reply, raised);
        }

        [Fact]
        public async Task SendRoomCommand_GivesNoResponseWhenTheMonitorDoesNotAnswer()
        {
            var peer = MonitorPeer(null);

            var (reply, raised) = await Send(peer.Monitor, RoomControl.ControlType.MonitorRestart,
                new Dictionary<string, string> { { "Name", "Ann Bo" }, { "TemperatureValue", "20" }, { "LogId", "43" } });

            Assert.Equal("MonitorRestart", (string)(await peer.Command).Element("control").Element("type"));
            Assert.Equal("NO RESPONSE", reply["RESPONSE"]);
            Assert.Equal("127.0.0.1", reply["IpAddress"]);
            Assert.Equal("43", reply["LogId"]);
            Assert.Same(reply, raised);
        }
    }
}

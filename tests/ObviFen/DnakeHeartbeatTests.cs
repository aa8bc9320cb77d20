/*
 * Feeds hand-made UDP datagrams to DnakeHeartbeat and checks what it raises. ListenForDevices
 * turns a DHCP lease broadcast into BroadcastReceived carrying its XML. The search-reply handler
 * turns discovery replies into Device objects, raised through BroadcastDeviceReceived and stored
 * in DeviceDiscovery. A real search broadcasts, so ReceiveSearchReplies sets the search state by
 * reflection on a loopback socket and arms OnRecvSearch directly. These tests therefore depend on
 * those private member names.
 */
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using ObviFen;
using Xunit;

namespace Concierge.Tests.ObviFen
{
    public class DnakeHeartbeatTests
    {
        [Fact]
        public void ListenForDevices_RaisesADhcpHeartbeat()
        {
            int port = Peers.FreePort();
            DnakeHeartbeat heartbeat = new DnakeHeartbeat();
            TaskCompletionSource<string> raised = new TaskCompletionSource<string>();
            heartbeat.BroadcastReceived += (sender, e) => raised.TrySetResult(e.xml);
            heartbeat.ListenForDevices(port);
            try
            {
                // The declaration and the element come on lines of their own.
                string dhcp = "<?xml version=\"1.0\"?>\n<dhcp><event>lease</event><op>add</op><mac>02:fc:00:00:00:99</mac></dhcp>\n";
                // dhcp.Length counts chars, which equals the UTF-8 byte count here because the
                // text is ASCII.
                using (UdpClient device = new UdpClient())
                    device.Send(Encoding.UTF8.GetBytes(dhcp), dhcp.Length, new IPEndPoint(IPAddress.Loopback, port));

                Assert.True(raised.Task.Wait(TimeSpan.FromSeconds(10)));
                // The raised text is the datagram with every newline removed, so the declaration
                // and the dhcp element are joined on one line.
                Assert.Equal(dhcp.Replace("\n", ""), raised.Task.Result);
            }
            finally
            {
                heartbeat.StopListening();
            }
        }

        /// <summary>
        /// The search itself broadcasts, so its receiving side is set up here the way
        /// SearchForDevices sets it up, on a loopback socket.
        /// </summary>
        private static UdpClient ReceiveSearchReplies(DnakeHeartbeat heartbeat, int searchPort)
        {
            // Port 0 on loopback gives a free port for the test's device sockets to send to.
            UdpClient search = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
            // The handler works with the search port, the two lists and the socket, so each is set
            // before the first receive is armed.
            typeof(DnakeHeartbeat).GetProperty("SearchPort").SetValue(heartbeat, searchPort);
            typeof(DnakeHeartbeat).GetProperty("DeviceDiscovery").SetValue(heartbeat, new List<DnakeHeartbeat.Device>());
            typeof(DnakeHeartbeat).GetProperty("DnakeDevices").SetValue(heartbeat, new List<Dictionary<string, string>>());
            typeof(DnakeHeartbeat).GetField("udpSocketSearch", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(heartbeat, search);
            MethodInfo onReceive = typeof(DnakeHeartbeat).GetMethod("OnRecvSearch", BindingFlags.NonPublic | BindingFlags.Instance);
            // OnRecvSearch is private, so it is bound through reflection into an AsyncCallback on
            // this heartbeat instance.
            search.BeginReceive((AsyncCallback)Delegate.CreateDelegate(typeof(AsyncCallback), heartbeat, onReceive), null);
            return search;
        }

        [Fact]
        public void DiscoveryReplies_BecomeOneDeviceEachWithItsIdDecoded()
        {
            DnakeHeartbeat heartbeat = new DnakeHeartbeat();
            UdpClient search = ReceiveSearchReplies(heartbeat, DnakeHeartbeat.DnakeDiscoveryPort);

            List<DnakeHeartbeat.Device> raised = new List<DnakeHeartbeat.Device>();
            TaskCompletionSource<bool> last = new TaskCompletionSource<bool>();
            // The wait ends once the device from the last reply is raised.
            heartbeat.BroadcastDeviceReceived += (sender, e) => { raised.Add(e.Device); if (e.Device.ID == 1030405) last.TrySetResult(true); };
            try
            {
                using (UdpClient devices = new UdpClient())
                {
                    // The panel answers twice (the search repeats), with its MAC in lower case.
                    foreach (string reply in new[] { "1029901</id><ip>127.0.0.1</ip><mac>0a:0b:0c:0d:0e:0f", "1029901</id><ip>127.0.0.1</ip><mac>0a:0b:0c:0d:0e:0f", "1030405</id><ip>127.0.0.1</ip><mac>0a:0b:0c:0d:0e:10" })
                    {
                        // Each reply string is spliced between <id> and </mac>, so one array item
                        // supplies the id, ip and mac elements.
                        byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" ?>\n<event>\n\t<id>" + reply + "</mac>\n</event>\n");
                        devices.Send(bytes, bytes.Length, (IPEndPoint)search.Client.LocalEndPoint);
                    }
                }

                Assert.True(last.Task.Wait(TimeSpan.FromSeconds(10)));
            }
            finally
            {
                // Because this is in finally, StopSearch runs whether or not the wait succeeded.
                heartbeat.StopSearch();
            }

            // The repeated reply counts once: three datagrams give two stored devices and two
            // events.
            Assert.Equal(2, heartbeat.DeviceDiscovery.Count);
            Assert.Equal(2, raised.Count);
            DnakeHeartbeat.Device panel = raised[0];
            // The MAC comes back in upper case. Site, building and index are decoded from the id,
            // and an entry panel has no floor.
            Assert.Equal("0A:0B:0C:0D:0E:0F", panel.MAC);
            Assert.Equal(IPAddress.Loopback, panel.IP);
            Assert.Equal(DnakeHeartbeat.DeviceType.EntryPanel, panel.Type);
            Assert.Equal(DnakeHeartbeat.PanelType.Building, panel.PanelMode);
            Assert.Equal(1, panel.Site);
            Assert.Equal(2, panel.Building);
            Assert.Equal(1, panel.DeviceIndex);
            Assert.Null(panel.Floor);
            DnakeHeartbeat.Device screen = raised[1];
            Assert.Equal(DnakeHeartbeat.DeviceType.SmartScreen, screen.Type);
            Assert.Equal(new int?[] { 1, 3, 4, 5 }, new[] { screen.Site, screen.Building, screen.Floor, screen.Room });
        }

        [Fact]
        public void SoltedexDiscoveryReply_OfASmartScreenWithoutCodes_BecomesADevice()
        {
            DnakeHeartbeat heartbeat = new DnakeHeartbeat();
            UdpClient search = ReceiveSearchReplies(heartbeat, DnakeHeartbeat.SoltedexDiscoveryPort);
            TaskCompletionSource<DnakeHeartbeat.Device> raised = new TaskCompletionSource<DnakeHeartbeat.Device>();
            heartbeat.BroadcastDeviceReceived += (sender, e) => raised.TrySetResult(e.Device);
            try
            {
                // This reply has a device root with intercom and network elements, and it must
                // come out as a SmartScreen with the given site, building, floor and room.
                byte[] bytes = Encoding.UTF8.GetBytes("<?xml version=\"1.0\" ?>\n<device>\n\t<id>1030405</id><intercom><site>1</site><building>3</building><floor>4</floor><room>5</room></intercom>"
                    + "<network><ip>127.0.0.1</ip><mask>255.0.0.0</mask><gateway>127.0.0.1</gateway><dns>127.0.0.1</dns><dhcp>0</dhcp><mac>0a:0b:0c:0d:0e:11</mac></network><provisioned>0</provisioned>\n</device>\n");
                using (UdpClient device = new UdpClient())
                    device.Send(bytes, bytes.Length, (IPEndPoint)search.Client.LocalEndPoint);

                Assert.True(raised.Task.Wait(TimeSpan.FromSeconds(10)));
            }
            finally
            {
                heartbeat.StopSearch();
            }

            Assert.Equal(DnakeHeartbeat.DeviceType.SmartScreen, raised.Task.Result.Type);
            Assert.Equal(new int?[] { 1, 3, 4, 5 }, new[] { raised.Task.Result.Site, raised.Task.Result.Building, raised.Task.Result.Floor, raised.Task.Result.Room });
        }
    }
}

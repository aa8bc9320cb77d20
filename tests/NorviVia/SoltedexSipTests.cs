/*
 * Exercises the direct-call line of SoltedexSip over UDP on loopback. ConfigureDirectSipCall opens
 * the line on a chosen port. SendDirectMessage sends a SIP MESSAGE whose outcome comes back
 * through InstantMessageResponseReceived, and incoming MESSAGE requests come out through
 * InstantMessageReceived. Plain UdpClient sockets play the flat monitor at the other end, and
 * Answer builds the short reply a peer sends. SipSettings.Parse is checked for keeping defaults
 * when the JSON has values of the wrong type.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using NorviVia;
using ObviFen;
using Ozeki.VoIP;
using Xunit;

namespace Concierge.Tests.NorviVia
{
    public class SoltedexSipTests
    {
        private static readonly TimeSpan Wait = TimeSpan.FromSeconds(10);

        /// <summary>
        /// Binds port 0, reads the assigned port and frees it on dispose, so the number is only
        /// known to be free at that moment.
        /// </summary>
        private static int FreeUdpPort()
        {
            using (var probe = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
            }
        }

        /// <summary>
        /// Fails the test after ten seconds instead of letting a lost packet or event hang it. The
        /// second await returns the finished task's result or rethrows its exception.
        /// </summary>
        private static async Task<T> Within<T>(Task<T> task)
        {
            Assert.True(await Task.WhenAny(task, Task.Delay(Wait)) == task, "timed out");
            return await task;
        }

        /// <summary>
        /// The answer a SIP peer gives to a request: the status line and the request's Via, From,
        /// To, Call-ID and CSeq.
        /// </summary>
        private static byte[] Answer(string request, string status)
        {
            string[] names = { "Via:", "From:", "To:", "Call-ID:", "CSeq:" };
            // Only header lines before the first blank line are looked at. Just those five headers
            // are echoed, matched without regard to case, so the reply belongs to the request's
            // transaction.
            var lines = request.Split(new[] { "\r\n" }, StringSplitOptions.None).TakeWhile(l => l.Length > 0)
                               .Where(l => names.Any(n => l.StartsWith(n, StringComparison.OrdinalIgnoreCase)));
            return Encoding.UTF8.GetBytes("SIP/2.0 " + status + "\r\n" + string.Join("\r\n", lines) + "\r\nContent-Length: 0\r\n\r\n");
        }

        [Fact]
        public async Task SendDirectMessage_FlatMonitorReceivesTheDnakeTextAndItIsReportedDelivered()
        {
            var sip = new SoltedexSip();
            Assert.Equal(SoltedexSip.SetupStatus.Ok, await sip.ConfigureDirectSipCall("127.0.0.1", FreeUdpPort()));
            var result = new TaskCompletionSource<SIPInstantMessageResult>();
            sip.InstantMessageResponseReceived += (s, e) => result.TrySetResult(e);

            using (var monitor = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int monitorPort = ((IPEndPoint)monitor.Client.LocalEndPoint).Port;
                string content = DnakeCommands.DnakeMessageProtocol("<ipAddress>127.0.0.1</ipAddress>Parcel at the desk");
                InstantMessage sent = sip.SendDirectMessage(content, "127.0.0.1:" + monitorPort, "1001");

                UdpReceiveResult received = await Within(monitor.ReceiveAsync());
                string request = Encoding.UTF8.GetString(received.Buffer);
                Assert.StartsWith("MESSAGE sip:1001@127.0.0.1:" + monitorPort + " SIP/2.0\r\n", request);
                // From carries the display name Concierge and the line's own address, and the body
                // after the blank line is the content exactly as passed in.
                Assert.Contains("\"Concierge\" <sip:127.0.0.1:", request);
                Assert.EndsWith("\r\n\r\n" + content, request);
                // Answer is built twice from the same request, so the length matches the bytes
                // sent.
                await monitor.SendAsync(Answer(request, "200 OK"), Answer(request, "200 OK").Length, received.RemoteEndPoint);

                SIPInstantMessageResult response = await Within(result.Task);
                Assert.True(response.Delivered);
                // The result must pair with the message that SendDirectMessage returned, matched
                // by ID.
                Assert.Equal(sent.ID, response.SentMessage.ID);
            }
            await sip.UnregisterPhoneLine();
        }

        [Fact]
        public async Task SendDirectMessage_ToAnAddressWhereNothingListens_IsReportedNotDelivered()
        {
            var sip = new SoltedexSip();
            await sip.ConfigureDirectSipCall("127.0.0.1", FreeUdpPort());
            var result = new TaskCompletionSource<SIPInstantMessageResult>();
            sip.InstantMessageResponseReceived += (s, e) => result.TrySetResult(e);

            // Nothing listens on the target port, so no 200 comes back, yet the response event
            // must still arrive within ten seconds with Delivered false.
            sip.SendDirectMessage("hello", "127.0.0.1:" + FreeUdpPort(), "1001");

            Assert.False((await Within(result.Task)).Delivered);
            await sip.UnregisterPhoneLine();
        }

        [Fact]
        public async Task MessageSentToTheLine_IsAnsweredAndRaisedAsInstantMessageReceived()
        {
            var sip = new SoltedexSip();
            int linePort = FreeUdpPort();
            await sip.ConfigureDirectSipCall("127.0.0.1", linePort);
            var received = new TaskCompletionSource<PhoneLineInstantMessageArgs>();
            sip.InstantMessageReceived += (s, e) => received.TrySetResult(e);

            using (var monitor = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                string body = "<params><event_url>/msg/talk/query</event_url><to>1</to><id>7</id></params>";
                string request = "MESSAGE sip:Concierge@127.0.0.1:" + linePort + " SIP/2.0\r\n" +
                                 "Via: SIP/2.0/UDP 127.0.0.1:" + ((IPEndPoint)monitor.Client.LocalEndPoint).Port + ";branch=z9hG4bK1\r\n" +
                                 "From: <sip:1001@127.0.0.1>;tag=1\r\nTo: <sip:Concierge@127.0.0.1>\r\n" +
                                 "Call-ID: m1@127.0.0.1\r\nCSeq: 1 MESSAGE\r\nContent-Type: text/plain\r\n" +
                                 "Content-Length: " + body.Length + "\r\n\r\n" + body;
                // request.Length serves as the byte count, which equals the UTF-8 length only
                // because the request is all ASCII.
                await monitor.SendAsync(Encoding.UTF8.GetBytes(request), request.Length, new IPEndPoint(IPAddress.Loopback, linePort));

                string answer = Encoding.UTF8.GetString((await Within(monitor.ReceiveAsync())).Buffer);
                Assert.StartsWith("SIP/2.0 200 OK\r\n", answer);
                // The 200 OK must echo the request's Call-ID, which shows the line answered this
                // transaction.
                Assert.Contains("Call-ID: m1@127.0.0.1", answer);

                PhoneLineInstantMessageArgs e = await Within(received.Task);
                // The event names the line that received the message, and Sender is the user part
                // of the From URI.
                Assert.Same(sip.PhoneLine, e.PhoneLine);
                Assert.Equal(body, e.Message.Content);
                Assert.Equal("1001", e.Message.Sender);
            }
            await sip.UnregisterPhoneLine();
        }

        [Fact]
        public async Task ConfigureDirectSipCall_OnAPortAlreadyTaken_ReportsErrorAndNoLine()
        {
            // Holding this socket keeps its port taken for the whole test, so the line cannot bind
            // to it.
            using (var taken = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                var sip = new SoltedexSip();

                var status = await sip.ConfigureDirectSipCall("127.0.0.1", ((IPEndPoint)taken.Client.LocalEndPoint).Port);

                Assert.Equal(SoltedexSip.SetupStatus.Error, status);
                // After a failed setup, PhoneLine stays null.
                Assert.Null(sip.PhoneLine);
            }
        }

        [Fact]
        public void SipSettingsParse_KeepsTheDefaultForAValueOfTheWrongType()
        {
            // DomainPort and IsDirectCalling arrive as strings and UserName as null. Each keeps
            // its default (15060, true, an empty string) instead of being converted.
            SipSettings read = SipSettings.Parse("{\"SipPhoneSettings\":{\"DomainPort\":\"5070\",\"IsDirectCalling\":\"false\",\"UserName\":null}}");

            Assert.Equal(15060, read.DomainPort);
            Assert.True(read.IsDirectCalling);
            Assert.Equal(string.Empty, read.UserName);
        }
    }
}

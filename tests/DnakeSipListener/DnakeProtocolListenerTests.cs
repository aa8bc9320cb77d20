/*
 * Sends SIP MESSAGE datagrams shaped like a panel's to one listener shared by every test in the
 * class, then inspects the dictionaries its DnakePacket_Received event produces. Every event from
 * every test lands in one queue, so each test puts a fresh Guid in a field and WaitFor skips
 * events whose raw text lacks it. The cases cover alarm, call-log and heartbeat bodies. A last
 * case sends a body with no event_url, which must raise nothing and add exactly one matching entry
 * to the error log.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows.Threading;
using DnakeSipListener;
using Xunit;

namespace Concierge.Tests.DnakeSipListener
{
    /// <summary>
    /// Runs one listener on its fixed SIP port 9060, made and started on a thread with a running
    /// dispatcher loop as on the program's UI thread, and keeps every event it raises. The loop is
    /// a frame of its own: Mono's Dispatcher.Run shares one frame in the whole process.
    /// </summary>
    public class ListenerFixture : IDisposable
    {
        /// <summary>
        /// The listener's event fills this collection on the dispatcher thread and the tests drain
        /// it. BlockingCollection makes the hand-over thread-safe and lets TryTake wait with a
        /// timeout.
        /// </summary>
        public readonly BlockingCollection<Dictionary<string, string>> Received = new BlockingCollection<Dictionary<string, string>>();
        private readonly Thread _thread;
        private readonly DispatcherFrame _frame = new DispatcherFrame();
        private DnakeProtocolListener _listener;
        private Dispatcher _dispatcher;

        public ListenerFixture()
        {
            var started = new ManualResetEventSlim();
            _thread = new Thread(() =>
            {
                // CurrentDispatcher creates the dispatcher for this new thread. Keeping it lets
                // Dispose post the call that ends the frame onto this thread.
                _dispatcher = Dispatcher.CurrentDispatcher;
                _listener = new DnakeProtocolListener();
                _listener.DnakePacket_Received += (sender, e) => Received.Add(e);
                // The started flag is set once the task from StartListener ends, whether it
                // succeeded or failed, so the constructor's wait cannot hang. IsRunning then tells
                // which happened.
                _listener.StartListener().ContinueWith(t => started.Set());
                // Blocks this thread running the dispatcher loop until _frame.Continue is set to
                // false.
                Dispatcher.PushFrame(_frame);
            }) { IsBackground = true };
            _thread.Start();
            Assert.True(started.Wait(TimeSpan.FromSeconds(10)));
            Assert.True(_listener.IsRunning);
        }

        public void Dispose()
        {
            // The listener is stopped while its dispatcher still runs. Continue=false is then
            // posted through that dispatcher, so the frame ends on its own thread and the thread
            // can be joined.
            _listener.StopListener().Wait(TimeSpan.FromSeconds(10));
            _dispatcher.BeginInvoke(DispatcherPriority.Normal, new Action(() => _frame.Continue = false));
            _thread.Join(TimeSpan.FromSeconds(10));
        }
    }

    public class DnakeProtocolListenerTests : IClassFixture<ListenerFixture>
    {
        private readonly ListenerFixture _fixture;

        public DnakeProtocolListenerTests(ListenerFixture fixture)
        {
            _fixture = fixture;
        }

        /// <summary>
        /// Sends one SIP MESSAGE from a loopback socket as a panel does, with the body in the
        /// panels' layout: a declaration line, then the params element over several lines.
        /// </summary>
        private static void SendMessage(params string[] fields)
        {
            // For the field "<id>1</id>" the body is: the declaration, CRLF, <params>, CRLF, a
            // TAB, <id>1</id>, CRLF, </params>, CRLF.
            string body = "<?xml version=\"1.0\" encoding=\"UTF-8\" ?>\r\n<params>\r\n"
                + string.Concat(fields.Select(field => "\t" + field + "\r\n")) + "</params>\r\n";
            // Port 0 gives the sender a free source port, which the Via header then names.
            using (var panel = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0)))
            {
                int port = ((IPEndPoint)panel.Client.LocalEndPoint).Port;
                string request = "MESSAGE sip:concierge@127.0.0.1:9060 SIP/2.0\r\n"
                    + $"Via: SIP/2.0/UDP 127.0.0.1:{port};branch=z9hG4bK{Guid.NewGuid():N}\r\n"
                    + "From: <sip:1001@127.0.0.1>;tag=panel\r\n"
                    + "To: <sip:concierge@127.0.0.1:9060>\r\n"
                    + $"Call-ID: {Guid.NewGuid():N}@127.0.0.1\r\n"
                    + "CSeq: 1 MESSAGE\r\n"
                    + "Content-Type: text/plain\r\n"
                    + $"Content-Length: {Encoding.UTF8.GetByteCount(body)}\r\n\r\n" + body;
                byte[] datagram = Encoding.UTF8.GetBytes(request);
                panel.Send(datagram, datagram.Length, new IPEndPoint(IPAddress.Loopback, 9060));
            }
        }

        /// <summary>
        /// The first event raised whose raw text holds the marker, waiting at most ten seconds.
        /// </summary>
        private Dictionary<string, string> WaitFor(string marker)
        {
            DateTime end = DateTime.UtcNow.AddSeconds(10);
            while (DateTime.UtcNow < end)
            {
                // Events without the marker are taken and discarded. Polling in 200 ms steps lets
                // the loop recheck the ten-second deadline.
                if (_fixture.Received.TryTake(out var e, TimeSpan.FromMilliseconds(200)) && e["Raw"].Contains(marker))
                    return e;
            }
            throw new TimeoutException("no event with " + marker);
        }

        [Fact]
        public void AlarmTrigger_IsRaisedWithItsAddressZoneSensorAndState()
        {
            string marker = Guid.NewGuid().ToString("N");
            SendMessage("<event_url>/msg/alarm/trigger</event_url>", "<id>1203</id>", "<zone>2</zone>",
                "<sensor>5</sensor>", $"<description>Smoke {marker}</description>", "<triggered>1</triggered>");

            Dictionary<string, string> e = WaitFor(marker);

            // Keys are renamed from the XML: id becomes Address and sensor becomes SensorEnum.
            Assert.Equal("/msg/alarm/trigger", e["Event"]);
            Assert.Equal("1203", e["Address"]);
            Assert.Equal("2", e["Zone"]);
            Assert.Equal("5", e["SensorEnum"]);
            Assert.Equal("Smoke " + marker, e["Description"]);
            Assert.Equal("1", e["Triggered"]);
        }

        [Fact]
        public void TalkLogger_GivesTheCallModeByNameAndLeavesOutAbsentFromAndIsSlave()
        {
            string marker = Guid.NewGuid().ToString("N");
            SendMessage("<event_url>/msg/talk/logger</event_url>", $"<to>{marker}</to>", "<mode>3</mode>",
                "<id>1001</id>", "<ip>127.0.0.1</ip>");

            Dictionary<string, string> e = WaitFor(marker);

            // Mode 3 comes back as the enum name of DnakeCallMode.Ringing, not as the number. The
            // from and isSlave elements were not sent, and their keys are left out entirely.
            Assert.Equal(DnakeCallMode.Ringing.ToString(), e["Mode"]);
            Assert.Equal(marker, e["To"]);
            Assert.Equal("1001", e["ID"]);
            Assert.Equal("127.0.0.1", e["IpAddress"]);
            Assert.False(e.ContainsKey("From"));
            Assert.False(e.ContainsKey("IsSlave"));
        }

        [Fact]
        public void Heartbeat_GivesMissingFieldsAsEmptyStrings()
        {
            string marker = Guid.NewGuid().ToString("N");
            SendMessage("<event_url>/msg/hearbeat</event_url>", "<id>1203</id>", $"<version>{marker}</version>");

            Dictionary<string, string> e = WaitFor(marker);

            // For a heartbeat, every expected key is present even when the body lacks the element,
            // holding an empty string.
            Assert.Equal("/msg/hearbeat", e["Event"]);
            Assert.Equal("1203", e["Address"]);
            Assert.Equal(marker, e["Version"]);
            Assert.Equal(string.Empty, e["IDX"]);
            Assert.Equal(string.Empty, e["ProxyUrl"]);
            Assert.Equal(string.Empty, e["ProxyStatus"]);
            Assert.Equal(string.Empty, e["PushId"]);
        }

        [Fact]
        public void BodyWithoutEventUrl_RaisesNothingAndIsLogged()
        {
            string log = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "ErrorLog.txt");
            // Counts log entries where NullReferenceException is followed, across line breaks and
            // as briefly as possible, by a frame in On_RecvMessageText. Taking the count before
            // sending lets the test look for exactly one new entry.
            int Logged() => File.Exists(log)
                ? Regex.Matches(File.ReadAllText(log), @"NullReferenceException[\s\S]*?DnakeProtocolListener\.On_RecvMessageText").Count
                : 0;
            int before = Logged();
            string marker = Guid.NewGuid().ToString("N");

            SendMessage("<id>1203</id>", $"<version>{marker}</version>");

            DateTime end = DateTime.UtcNow.AddSeconds(10);
            // Polls every 200 ms until the count changes or ten seconds pass.
            while (Logged() == before && DateTime.UtcNow < end)
                Thread.Sleep(200);
            Assert.Equal(before + 1, Logged());
            // ToArray takes a snapshot without removing items, and no event in it may carry the
            // marker.
            Assert.DoesNotContain(_fixture.Received.ToArray(), e => e.TryGetValue("Raw", out string raw) && raw.Contains(marker));
        }
    }
}

/*
 * Drives the exchange from a raw TCP socket that plays a desk handset. For each test, the
 * constructor picks a free loopback port, starts the exchange on it and connects. Send builds a
 * complete SIP request with a fresh Via branch and a rising CSeq, then returns the next reply read
 * by Receive. Register layers a two-step digest login on Send. The tests check a good login
 * followed by an INVITE that raises CallMade, and a login that is refused.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading.Tasks;
using TransportType = Ozeki.Network.TransportType;
using Xunit;
using Pbx = ConciergePbx.ConciergePbx;

namespace Concierge.Tests.ConciergePbx
{
    /// <summary>
    /// A desk handset on loopback talking SIP over TCP to the exchange, as the main window starts
    /// it.
    /// </summary>
    public class ConciergePbxTests : IDisposable
    {
        /// <summary>
        /// This is the password the exchange must accept for the Concierge account. Register sends
        /// it only inside a digest hash.
        /// </summary>
        private const string Password = "YOUR_PASSWORD_HERE";
        private readonly Pbx _pbx = new Pbx();
        private readonly int _port;
        private readonly TcpClient _handset = new TcpClient();
        private readonly NetworkStream _stream;
        private int _cseq;

        public ConciergePbxTests()
        {
            // Port 0 lets the OS choose a free port, which is read back and released so the
            // exchange can bind it.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            _port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            _pbx.Start("127.0.0.1", _port, TransportType.Tcp);
            _handset.Connect(IPAddress.Loopback, _port);
            _stream = _handset.GetStream();
            // Receive reads one byte at a time, so this timeout makes a silent exchange fail the
            // test with an IOException after ten seconds instead of hanging.
            _stream.ReadTimeout = 10000;
        }

        public void Dispose()
        {
            _handset.Close();
            _pbx.Stop();
        }

        /// <summary>
        /// Returns the MD5 of the UTF-8 text as lower-case hex without separators, the form digest
        /// values are compared in.
        /// </summary>
        private static string Md5(string text)
        {
            using (var md5 = MD5.Create())
            {
                return BitConverter.ToString(md5.ComputeHash(Encoding.UTF8.GetBytes(text))).Replace("-", "").ToLowerInvariant();
            }
        }

        /// <summary>
        /// Call-ID is fixed per method, so both REGISTER attempts share one id while ++_cseq
        /// numbers them 1 and 2. The To user is 1001 only for INVITE. Content-Length counts the
        /// UTF-8 bytes of the body.
        /// </summary>
        private string Send(string method, string uri, string extraHeaders = "", string body = "")
        {
            string local = ((IPEndPoint)_handset.Client.LocalEndPoint).ToString();
            string request = method + " " + uri + " SIP/2.0\r\n" +
                             "Via: SIP/2.0/TCP " + local + ";branch=z9hG4bK" + Guid.NewGuid().ToString("N") + "\r\n" +
                             "From: \"Desk\" <sip:Concierge@127.0.0.1>;tag=desk1\r\n" +
                             "To: <sip:" + (method == "INVITE" ? "1001" : "Concierge") + "@127.0.0.1>\r\n" +
                             "Call-ID: " + method + "-desk@127.0.0.1\r\nCSeq: " + (++_cseq) + " " + method + "\r\n" +
                             "Contact: <sip:Concierge@" + local + ";transport=tcp>\r\n" + extraHeaders +
                             "Content-Length: " + Encoding.UTF8.GetByteCount(body) + "\r\n\r\n" + body;
            byte[] bytes = Encoding.UTF8.GetBytes(request);
            _stream.Write(bytes, 0, bytes.Length);
            return Receive();
        }

        private string Receive()
        {
            var text = new StringBuilder();
            // Stops at the first blank line, so a reply's status line and headers are read but any
            // body stays in the stream for the next read. Each byte is cast straight to char,
            // which suits ASCII headers.
            while (!text.ToString().EndsWith("\r\n\r\n"))
            {
                int b = _stream.ReadByte();
                Assert.True(b >= 0, "the exchange closed the connection");
                text.Append((char)b);
            }
            return text.ToString();
        }

        /// <summary>
        /// Registers as Concierge: the first REGISTER is challenged, the second answers the digest
        /// challenge with the password given, as a Yealink handset does (qop auth).
        /// </summary>
        private string Register(string password)
        {
            string challenge = Send("REGISTER", "sip:127.0.0.1", "Expires: 3600\r\n");
            Assert.StartsWith("SIP/2.0 401 Unauthorized\r\n", challenge);
            string realm = Regex.Match(challenge, "realm=\"([^\"]*)\"").Groups[1].Value;
            string nonce = Regex.Match(challenge, "nonce=\"([^\"]*)\"").Groups[1].Value;

            // Digest with qop=auth: response = MD5(HA1:nonce:nc:cnonce:qop:HA2), where HA1 hashes
            // user:realm:password and HA2 hashes method:uri. The nc 00000001 and cnonce c0ffee are
            // fixed and must match the values sent in the header below.
            string ha1 = Md5("Concierge:" + realm + ":" + password);
            string ha2 = Md5("REGISTER:sip:127.0.0.1");
            string response = Md5(ha1 + ":" + nonce + ":00000001:c0ffee:auth:" + ha2);
            return Send("REGISTER", "sip:127.0.0.1", "Expires: 3600\r\nAuthorization: Digest username=\"Concierge\", realm=\"" + realm +
                        "\", nonce=\"" + nonce + "\", uri=\"sip:127.0.0.1\", response=\"" + response +
                        "\", algorithm=MD5, cnonce=\"c0ffee\", qop=auth, nc=00000001\r\n");
        }

        [Fact]
        public async Task RegisteredHandsetDials_CallMadeReportsTheNumber()
        {
            var callMade = new TaskCompletionSource<string>();
            // TrySetResult keeps only the first number if the event is raised more than once.
            _pbx.CallMade += (s, number) => callMade.TrySetResult(number);

            Assert.StartsWith("SIP/2.0 200 OK\r\n", Register(Password));

            string sdp = "v=0\r\no=- 1 1 IN IP4 127.0.0.1\r\ns=-\r\nc=IN IP4 127.0.0.1\r\nt=0 0\r\nm=audio 11800 RTP/AVP 0\r\n";
            Assert.StartsWith("SIP/2.0 100 Trying\r\n", Send("INVITE", "sip:1001@127.0.0.1", "Content-Type: application/sdp\r\n", sdp));

            // Waits at most ten seconds for CallMade. No handset is registered as 1001 here, so
            // after CallMade the exchange's next reply must be a 480.
            Assert.True(await Task.WhenAny(callMade.Task, Task.Delay(10000)) == callMade.Task, "CallMade was not raised");
            Assert.Equal("1001", callMade.Task.Result);
            Assert.StartsWith("SIP/2.0 480 ", Receive());
        }

        [Fact]
        public void Register_WithAWrongPassword_IsRefused()
        {
            Assert.StartsWith("SIP/2.0 403 Forbidden\r\n", Register("wrong"));
        }
    }
}

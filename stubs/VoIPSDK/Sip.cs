// Stand-in for the Ozeki VoIP SDK, which is not served: the SIP messages, listeners and the
// non-INVITE client transaction (RFC 3261) that the stand-in's lines and PBX signal with.
using TransportType = Ozeki.Network.TransportType;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;

namespace Ozeki.VoIP
{
    /// <summary>
    /// One SIP request or response: start line, headers in order, and a UTF-8 body.
    /// </summary>
    internal class SipMessage
    {
        private static readonly Dictionary<string, string> CompactNames = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase)
        {
            { "i", "Call-ID" }, { "m", "Contact" }, { "l", "Content-Length" }, { "c", "Content-Type" },
            { "f", "From" }, { "t", "To" }, { "v", "Via" },
        };

        public string StartLine { get; set; }
        public List<KeyValuePair<string, string>> Headers { get; } = new List<KeyValuePair<string, string>>();
        public string Body { get; set; } = string.Empty;

        public bool IsResponse { get { return StartLine.StartsWith("SIP/", StringComparison.Ordinal); } }
        public string Method { get { return IsResponse ? null : StartLine.Split(' ')[0]; } }
        public string RequestUri { get { return IsResponse ? null : StartLine.Split(' ')[1]; } }
        public int StatusCode { get { return IsResponse ? int.Parse(StartLine.Split(' ')[1]) : 0; } }

        /// <summary>
        /// The first value of the header, or null when it is absent.
        /// </summary>
        public string this[string name]
        {
            get { return Headers.Where(h => string.Equals(h.Key, name, StringComparison.OrdinalIgnoreCase)).Select(h => h.Value).FirstOrDefault(); }
        }

        public void Add(string name, string value)
        {
            Headers.Add(new KeyValuePair<string, string>(name, value));
        }

        /// <summary>
        /// Reads a message from its text. Returns null for text that is no SIP message.
        /// </summary>
        public static SipMessage Parse(string text)
        {
            int end = text.IndexOf("\r\n\r\n", StringComparison.Ordinal);
            string head = end < 0 ? text : text.Substring(0, end);
            string[] lines = head.TrimStart('\r', '\n').Split(new[] { "\r\n" }, StringSplitOptions.None);
            if (!lines[0].Contains("SIP/2.0")) { return null; }

            var message = new SipMessage { StartLine = lines[0] };
            foreach (string line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon <= 0) { continue; }
                string name = line.Substring(0, colon).Trim();
                string fullName;
                message.Add(CompactNames.TryGetValue(name, out fullName) ? fullName : name, line.Substring(colon + 1).Trim());
            }
            message.Body = end < 0 ? string.Empty : text.Substring(end + 4);
            return message;
        }

        /// <summary>
        /// Reads one message from a stream transport, framed by its Content-Length. Returns null
        /// at the end of the stream.
        /// </summary>
        public static SipMessage Read(Stream stream)
        {
            var head = new StringBuilder();
            while (!head.ToString().EndsWith("\r\n\r\n", StringComparison.Ordinal))
            {
                int b = stream.ReadByte();
                if (b < 0) { return null; }
                // Blank lines between messages are keep-alives.
                if (head.Length == 0 && (b == '\r' || b == '\n')) { continue; }
                head.Append((char)b);
            }

            SipMessage message = Parse(head.ToString());
            if (message == null) { return null; }
            byte[] body = new byte[int.Parse(message["Content-Length"] ?? "0")];
            int read = 0;
            while (read < body.Length)
            {
                int n = stream.Read(body, read, body.Length - read);
                if (n <= 0) { return null; }
                read += n;
            }
            message.Body = Encoding.UTF8.GetString(body);
            return message;
        }

        public byte[] ToBytes()
        {
            byte[] body = Encoding.UTF8.GetBytes(Body);
            var text = new StringBuilder(StartLine + "\r\n");
            foreach (var header in Headers.Where(h => !string.Equals(h.Key, "Content-Length", StringComparison.OrdinalIgnoreCase)))
            {
                text.Append(header.Key + ": " + header.Value + "\r\n");
            }
            text.Append("Content-Length: " + body.Length + "\r\n\r\n");
            return Encoding.UTF8.GetBytes(text.ToString()).Concat(body).ToArray();
        }

        /// <summary>
        /// A response to this request, with its Via, From, To, Call-ID and CSeq. A final response
        /// tags the To header when the request had no tag there.
        /// </summary>
        public SipMessage CreateResponse(int statusCode, string reason)
        {
            var response = new SipMessage { StartLine = "SIP/2.0 " + statusCode + " " + reason };
            foreach (var header in Headers.Where(h => h.Key == "Via" || h.Key == "From" || h.Key == "To" || h.Key == "Call-ID" || h.Key == "CSeq"))
            {
                string value = header.Value;
                if (header.Key == "To" && statusCode > 100 && !value.Contains(";tag="))
                {
                    value += ";tag=" + NewToken();
                }
                response.Add(header.Key, value);
            }
            return response;
        }

        public static string NewToken()
        {
            return Guid.NewGuid().ToString("N").Substring(0, 16);
        }
    }

    /// <summary>
    /// Reads the user and host out of a SIP address such as
    /// <c>"Name" &lt;sip:user@host:5060;transport=udp&gt;;tag=1</c> or <c>sip:user@host</c>.
    /// </summary>
    internal static class SipUri
    {
        public static SIPAddress Parse(string value)
        {
            Match nameAddr = Regex.Match(value ?? string.Empty, @"^\s*(?:""[^""]*""|[^<""]*?)\s*<(?<u>[^>]*)>");
            string uri = nameAddr.Success ? nameAddr.Groups["u"].Value : (value ?? string.Empty).Split(';')[0].Trim();

            Match parts = Regex.Match(uri, @"^sips?:(?:(?<user>[^@;]*)@)?(?<host>\[[^\]]+\]|[^:;?>]+)", RegexOptions.IgnoreCase);
            return new SIPAddress(parts.Groups["user"].Value, parts.Groups["host"].Value);
        }
    }

    /// <summary>
    /// Listens for SIP messages on one address, port and transport, and hands each request with a
    /// way to answer it to the handler. Binding happens in the constructor, so a port in use
    /// throws there.
    /// </summary>
    internal class SipListener : IDisposable
    {
        private readonly Action<SipMessage, Action<SipMessage>> _handler;
        private readonly Socket _udp;
        private readonly TcpListener _tcp;
        private readonly List<TcpClient> _clients = new List<TcpClient>();
        private volatile bool _closed;

        public SipListener(IPEndPoint endPoint, TransportType transport, Action<SipMessage, Action<SipMessage>> handler)
        {
            _handler = handler;
            if (transport == TransportType.Tcp)
            {
                _tcp = new TcpListener(endPoint);
                _tcp.Start();
                Run(AcceptTcp);
            }
            else
            {
                _udp = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp);
                // The port is the listener's alone (Mono would otherwise share it).
                _udp.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.ReuseAddress, false);
                _udp.Bind(endPoint);
                Run(ReceiveUdp);
            }
        }

        public IPEndPoint LocalEndPoint { get { return (IPEndPoint)(_udp != null ? _udp.LocalEndPoint : _tcp.LocalEndpoint); } }

        private static void Run(ThreadStart loop)
        {
            new Thread(loop) { IsBackground = true }.Start();
        }

        private void ReceiveUdp()
        {
            var buffer = new byte[65535];
            while (!_closed)
            {
                try
                {
                    EndPoint from = new IPEndPoint(IPAddress.Any, 0);
                    int count = _udp.ReceiveFrom(buffer, ref from);
                    SipMessage request = SipMessage.Parse(Encoding.UTF8.GetString(buffer, 0, count));
                    if (request == null || request.IsResponse) { continue; }
                    // Responses go back to the address and port the request came from.
                    _handler(request, response => _udp.SendTo(response.ToBytes(), from));
                }
                catch (Exception) { }
            }
        }

        private void AcceptTcp()
        {
            while (!_closed)
            {
                TcpClient client;
                try { client = _tcp.AcceptTcpClient(); }
                catch (Exception) { continue; }
                lock (_clients) { _clients.Add(client); }
                Run(() => ReceiveTcp(client));
            }
        }

        private void ReceiveTcp(TcpClient client)
        {
            try
            {
                NetworkStream stream = client.GetStream();
                var input = new BufferedStream(stream);
                SipMessage request;
                while ((request = SipMessage.Read(input)) != null)
                {
                    if (request.IsResponse) { continue; }
                    _handler(request, response =>
                    {
                        byte[] bytes = response.ToBytes();
                        lock (stream) { stream.Write(bytes, 0, bytes.Length); }
                    });
                }
            }
            catch (Exception) { }
            finally
            {
                lock (_clients) { _clients.Remove(client); }
                client.Close();
            }
        }

        public void Dispose()
        {
            _closed = true;
            if (_udp != null) { _udp.Close(); }
            if (_tcp != null) { _tcp.Stop(); }
            lock (_clients) { _clients.ForEach(c => c.Close()); }
        }
    }

    /// <summary>
    /// The non-INVITE client transaction over UDP (RFC 3261 17.1.2): the request is sent from a
    /// port of its own, retransmitted from 500 ms doubling up to 4 s, and given up after 32 s.
    /// </summary>
    internal static class SipClientTransaction
    {
        private const int T1 = 500, T2 = 4000, TimerF = 64 * T1;

        /// <summary>
        /// Sends the request that build makes for the local end point it is sent from, and returns
        /// the final response's status code, or 408 when none came in time. An unreachable peer
        /// throws a SocketException.
        /// </summary>
        public static int Send(IPAddress localAddress, IPEndPoint remote, Func<IPEndPoint, SipMessage> build)
        {
            using (var socket = new Socket(AddressFamily.InterNetwork, SocketType.Dgram, ProtocolType.Udp))
            {
                socket.Bind(new IPEndPoint(localAddress, 0));
                socket.Connect(remote);
                SipMessage request = build((IPEndPoint)socket.LocalEndPoint);
                byte[] bytes = request.ToBytes();
                socket.Send(bytes);

                var clock = Stopwatch.StartNew();
                var buffer = new byte[65535];
                int interval = T1;
                long resendAt = interval;
                while (clock.ElapsedMilliseconds < TimerF)
                {
                    socket.ReceiveTimeout = (int)Math.Max(1, Math.Min(resendAt, TimerF) - clock.ElapsedMilliseconds);
                    try
                    {
                        SipMessage response = SipMessage.Parse(Encoding.UTF8.GetString(buffer, 0, socket.Receive(buffer)));
                        if (response == null || !response.IsResponse || response["Call-ID"] != request["Call-ID"] || response["CSeq"] != request["CSeq"]) { continue; }
                        if (response.StatusCode >= 200) { return response.StatusCode; }
                        // After a provisional response the request is repeated every T2.
                        interval = T2;
                        resendAt = clock.ElapsedMilliseconds + T2;
                    }
                    catch (SocketException ex) when (ex.SocketErrorCode == SocketError.TimedOut || ex.SocketErrorCode == SocketError.WouldBlock)
                    {
                        if (clock.ElapsedMilliseconds < resendAt) { continue; }
                        socket.Send(bytes);
                        interval = Math.Min(interval * 2, T2);
                        resendAt = clock.ElapsedMilliseconds + interval;
                    }
                }
                return 408;
            }
        }
    }
}

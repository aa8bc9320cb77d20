// Stand-in for the GTAPI SIP SDK, which is not served: a SIP server over UDP that takes MESSAGE
// requests on the configured gtsrv.sip.ip.port, answers each with 200 OK and hands it to
// On_RecvMessageText when ProcessGTAPIEvent is called. It keeps no registrations: asked for the
// registration state, it reports "not registered".
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace GTAPIASM
{
    /// <summary>
    /// One SIP environment: its settings, its UDP socket and the events waiting to be processed.
    /// </summary>
    public class GTAPIEnv
    {
        private readonly Dictionary<string, string> _config = new Dictionary<string, string>();
        private readonly ConcurrentQueue<Action> _events = new ConcurrentQueue<Action>();
        private UdpClient _socket;
        private Thread _receiver;
        private string _appName = string.Empty;

        /// <summary>
        /// Makes the environment ready for settings.
        /// </summary>
        public bool CreateEnv()
        {
            _config.Clear();
            return true;
        }

        public void CFG_SetValue(string key, string value)
        {
            _config[key] = value;
        }

        public string CFG_GetValue(string key, string defaultValue)
        {
            return _config.TryGetValue(key, out string value) ? value : defaultValue;
        }

        /// <summary>
        /// The name given in the User-Agent header of each answer.
        /// </summary>
        public void SetAppName(string name)
        {
            _appName = name;
        }

        /// <summary>
        /// Binds the UDP port in gtsrv.sip.ip.port on every address and starts receiving. False
        /// when the port is not a number or cannot be bound.
        /// </summary>
        public bool StartServer()
        {
            if (!int.TryParse(CFG_GetValue("gtsrv.sip.ip.port", "5060"), out int port))
                return false;
            try
            {
                _socket = new UdpClient(new IPEndPoint(IPAddress.Any, port));
            }
            catch (SocketException)
            {
                return false;
            }
            UdpClient socket = _socket;
            _receiver = new Thread(() => Receive(socket)) { IsBackground = true, Name = "GTAPI SIP" };
            _receiver.Start();
            return true;
        }

        /// <summary>
        /// Asks for the registration state of a user; the answer comes through On_RecvRegStatus.
        /// No registration is kept, so the status is 0 (not registered) with no time.
        /// </summary>
        public void Send_GetRegStatus(int user_id)
        {
            _events.Enqueue(() => On_RecvRegStatus(user_id, 0, 0));
        }

        /// <summary>
        /// Hands every event received since the last call to its handler, in order.
        /// </summary>
        public void ProcessGTAPIEvent()
        {
            while (_events.TryDequeue(out Action handler))
                handler();
        }

        public void StopServer()
        {
            _socket?.Close();
            _receiver?.Join(1000);
            _socket = null;
            _receiver = null;
        }

        public void DestroyEnv()
        {
            StopServer();
            _config.Clear();
            while (_events.TryDequeue(out _))
            {
            }
        }

        public virtual void On_RecvRegStatus(int user_id, int status, int regtime)
        {
        }

        public virtual void On_RecvMessageText(int ch, string sFrom, string To, string sDestAddr, string sViaAddr,
            string sContent)
        {
        }

        private void Receive(UdpClient socket)
        {
            while (true)
            {
                IPEndPoint source = new IPEndPoint(IPAddress.Any, 0);
                byte[] datagram;
                try
                {
                    datagram = socket.Receive(ref source);
                }
                catch (SocketException)
                {
                    return;
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
                HandleRequest(socket, source, datagram);
            }
        }

        /// <summary>
        /// Reads one SIP request. A MESSAGE is answered with 200 OK and queued for
        /// On_RecvMessageText; anything else is left unanswered.
        /// </summary>
        private void HandleRequest(UdpClient socket, IPEndPoint source, byte[] datagram)
        {
            int headerEnd = IndexOf(datagram, Encoding.ASCII.GetBytes("\r\n\r\n"));
            if (headerEnd < 0)
                return;
            string[] lines = Encoding.UTF8.GetString(datagram, 0, headerEnd).Split(new[] { "\r\n" }, StringSplitOptions.None);
            string[] requestLine = lines[0].Split(' ');
            if (requestLine.Length != 3 || requestLine[0] != "MESSAGE" || requestLine[2] != "SIP/2.0")
                return;

            var headers = new List<KeyValuePair<string, string>>();
            foreach (string line in lines.Skip(1))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    headers.Add(new KeyValuePair<string, string>(FullName(line.Substring(0, colon).Trim()), line.Substring(colon + 1).Trim()));
            }
            string Header(string name) => headers.FirstOrDefault(h => h.Key == name).Value ?? string.Empty;

            int bodyStart = headerEnd + 4;
            int bodyLength = datagram.Length - bodyStart;
            if (int.TryParse(Header("content-length"), out int contentLength) && contentLength < bodyLength)
                bodyLength = contentLength;
            string body = Encoding.UTF8.GetString(datagram, bodyStart, bodyLength);

            var answer = new StringBuilder("SIP/2.0 200 OK\r\n");
            foreach (var via in headers.Where(h => h.Key == "via"))
                answer.Append("Via: ").Append(via.Value).Append("\r\n");
            string to = Header("to");
            answer.Append("From: ").Append(Header("from")).Append("\r\n")
                .Append("To: ").Append(to.Contains(";tag=") ? to : to + ";tag=" + Guid.NewGuid().ToString("N").Substring(0, 10)).Append("\r\n")
                .Append("Call-ID: ").Append(Header("call-id")).Append("\r\n")
                .Append("CSeq: ").Append(Header("cseq")).Append("\r\n")
                .Append("User-Agent: ").Append(_appName).Append("\r\n")
                .Append("Content-Length: 0\r\n\r\n");
            byte[] reply = Encoding.UTF8.GetBytes(answer.ToString());
            try
            {
                socket.Send(reply, reply.Length, source);
            }
            catch (SocketException)
            {
            }
            catch (ObjectDisposedException)
            {
            }

            string from = Header("from");
            string uri = requestLine[1];
            string topVia = Header("via");
            _events.Enqueue(() => On_RecvMessageText(0, from, to, uri, topVia, body));
        }

        /// <summary>
        /// The lower-case full name of a header, expanding the compact forms of RFC 3261.
        /// </summary>
        private static string FullName(string name)
        {
            switch (name.ToLowerInvariant())
            {
                case "f": return "from";
                case "t": return "to";
                case "v": return "via";
                case "i": return "call-id";
                case "l": return "content-length";
                default: return name.ToLowerInvariant();
            }
        }

        private static int IndexOf(byte[] data, byte[] pattern)
        {
            for (int i = 0; i + pattern.Length <= data.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j])
                    j++;
                if (j == pattern.Length)
                    return i;
            }
            return -1;
        }
    }
}

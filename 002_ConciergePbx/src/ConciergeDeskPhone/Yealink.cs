using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using VelraVia;

namespace ConciergeDeskPhone
{
    /// <summary>
    /// Drives a Yealink handset through its HTTP action URIs
    /// (http://handset/servlet?key=...) and serves it the directory as its remote phonebook on
    /// the given address and port, at /phonebook.xml.
    /// </summary>
    public class Yealink
    {
        /// <summary>
        /// Action URI keys, sent as they are spelled here.
        /// </summary>
        public enum ActionUri
        {
            /// <summary>End the current call.</summary>
            CallEnd,
            /// <summary>Run auto provisioning: fetch the configuration again.</summary>
            AutoP
        }

        public const string PhoneBookPath = "/phonebook.xml";

        private readonly TcpListener _listener;
        private volatile bool _running;

        public Yealink(string localIp, int port)
        {
            _listener = new TcpListener(IPAddress.Parse(localIp), port);
        }

        #region phonebook server
        public void Start()
        {
            _listener.Start();
            _running = true;
            new Thread(Serve) { IsBackground = true }.Start();
        }

        public void Stop()
        {
            _running = false;
            _listener.Stop();
        }

        private void Serve()
        {
            while (_running)
            {
                TcpClient client;
                try { client = _listener.AcceptTcpClient(); }
                catch (Exception) { continue; }
                ThreadPool.QueueUserWorkItem(o => Answer(client));
            }
        }

        /// <summary>
        /// GET /phonebook.xml gets the phonebook Directory last built; anything else gets 404.
        /// </summary>
        private static void Answer(TcpClient client)
        {
            try
            {
                using (client)
                {
                    NetworkStream stream = client.GetStream();
                    var reader = new StreamReader(stream, Encoding.ASCII);
                    string[] request = (reader.ReadLine() ?? string.Empty).Split(' ');
                    while (!string.IsNullOrEmpty(reader.ReadLine())) { }

                    bool found = request.Length > 1 && request[0] == "GET" && request[1] == PhoneBookPath;
                    byte[] body = Encoding.UTF8.GetBytes(found ? Directory.PhoneBook : string.Empty);
                    string head = (found ? "HTTP/1.1 200 OK\r\nContent-Type: text/xml; charset=utf-8\r\n" : "HTTP/1.1 404 Not Found\r\n") +
                                  "Content-Length: " + body.Length + "\r\nConnection: close\r\n\r\n";
                    byte[] headBytes = Encoding.ASCII.GetBytes(head);
                    stream.Write(headBytes, 0, headBytes.Length);
                    stream.Write(body, 0, body.Length);
                }
            }
            catch (Exception ex) { Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex); }
        }
        #endregion

        #region action URIs
        /// <summary>
        /// True when the handset accepted the command. Failures are logged, not thrown.
        /// </summary>
        public bool SendActionUriCommand(ActionUri action, string phoneIp, NetworkCredential credential)
        {
            return Send(phoneIp, "key=" + action, credential);
        }

        /// <summary>
        /// Has the handset dial the number (for example "1001@192.168.1.20") from its account
        /// outgoingUri (for example "1000@192.168.1.10").
        /// </summary>
        public bool CallViaPhone(string phoneIp, string number, string outgoingUri, NetworkCredential credential)
        {
            return Send(phoneIp, "key=number=" + number + "&outgoing_uri=" + outgoingUri, credential);
        }

        /// <summary>
        /// Has the video handset dial the resident's monitor by its IP address.
        /// </summary>
        public bool CallViaVideoPhone(string phoneIp, string residentIp, NetworkCredential credential)
        {
            return Send(phoneIp, "key=number=" + residentIp, credential);
        }

        /// <summary>
        /// Has the handset run auto provisioning, which loads its remote phonebook again. The T4x
        /// and T19 take the same command.
        /// </summary>
        public bool ForceUpdatePhoneBook(DeskPhoneType handsetType, string phoneIp, NetworkCredential credential)
        {
            return SendActionUriCommand(ActionUri.AutoP, phoneIp, credential);
        }

        private static bool Send(string phoneIp, string query, NetworkCredential credential)
        {
            try
            {
                var request = (HttpWebRequest)WebRequest.Create("http://" + phoneIp + "/servlet?" + query);
                request.Credentials = credential;
                request.Timeout = 5000;
                using (var response = (HttpWebResponse)request.GetResponse())
                {
                    return response.StatusCode == HttpStatusCode.OK;
                }
            }
            catch (Exception ex)
            {
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
                return false;
            }
        }
        #endregion
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using static VelraVia.Helpers;

namespace ObviFen
{
    public class DnakeCommands
    {
        public static readonly string DnakeDiscoveryCommand = "<?xml version=\"1.0\" ?><event><active>search</active><type>req</type></event>";
        public static string DnakeMessageProtocol(string message)
        {
            // The message is inserted without escaping, so it must already be valid XML text.
            return "<params><event_url>/msg/push/text</event_url><seq>47</seq><type>0</type><utf8>1</utf8><data>" + message + "</data></params>";
        }

        /// <summary>
        /// The caller gets no outcome: the response text is read and dropped, and every exception
        /// is swallowed.
        /// </summary>
        public void Open700FrontPanel(string ipAddress)
        {
            try
            {
                string responseFromServer = "";
                string cgi = "http://" + ipAddress + "/cgi-bin/ext/unlock.cgi";
                WebRequest request = WebRequest.Create(cgi);
                // Get the response.
                request.Credentials = CredentialCache.DefaultCredentials;
                WebResponse response = request.GetResponse();
                // Get the stream containing content returned by the server.
                StreamReader reader = new StreamReader(response.GetResponseStream());
                responseFromServer = reader.ReadToEnd();
                // Clean up the streams.
                reader.Close();
                response.Close();
            }
            catch (Exception ex)
            {
            }

        }

        /// <summary>
        /// Same pattern as the 700 panel: the reply is discarded and failures are swallowed.
        /// </summary>
        public void Open900FrontPanel(string ipAddress, string panelId)
        {

            try
            {
                string responseFromServer = "";
                string cgi = "http://" + ipAddress + ":8088/http2sip.cgi?id=" + panelId + "&event_url=/talk/unlock ";
                WebRequest request = WebRequest.Create(cgi);
                // Get the response.
                request.Credentials = CredentialCache.DefaultCredentials;
                WebResponse response = request.GetResponse();
                // Get the stream containing content returned by the server.
                StreamReader reader = new StreamReader(response.GetResponseStream());
                responseFromServer = reader.ReadToEnd();
                // Clean up the streams.
                reader.Close();
                response.Close();
            }
            catch (Exception ex)
            {

            }
        }
        /// <summary>
        /// Returns "OK" on the expected reply, an empty string on any other reply, or a message for
        /// missing credentials or an error.
        /// </summary>
        public async Task<string> OpenV972FrontPanel(string ipAddress, NetworkCredential cred)
        {
            try
            {
                // A null cred throws here and is reported through the catch as an "Error - ..."
                // string.
                if (String.IsNullOrEmpty(cred.UserName) || String.IsNullOrEmpty(cred.Password))
                {
                    return ("Network Credential missing");
                }
                // GetResponse blocks, so the request runs on a pool thread; anything thrown inside
                // is rethrown by the await and turned into an "Error - ..." string below.
                return await Task.Run(() =>
                {
                    string responseFromServer = "";
                    string cgi = "http://" + ipAddress + "/cgi-bin/ext/control.cgi?op=unlock";
                    WebRequest request = WebRequest.Create(cgi);
                    request.Credentials = cred;
                    WebResponse response = request.GetResponse();
                    StreamReader reader = new StreamReader(response.GetResponseStream());
                    responseFromServer = reader.ReadToEnd();
                    reader.Close();
                    response.Close();
                    // Only this exact text counts as success, including its newlines and tabs; any
                    // other formatting of the same result comes back as an empty string.
                    if (responseFromServer == "<sys>\n\t<result>0</result>\n\t<err>OK</err>\n</sys>\n")
                    {
                        return "OK";
                    }
                    return "";
                });
            }
            catch (Exception ex)
            {
                return ($"Error - {ex.Message}");


            }
        }

    }

    public class GenericTcpConnection
    {

        // State object for Socket Connection
        public class StateObject
        {
            // Client socket.  
            public Socket workSocket = null;
            // Size of receive buffer.  
            public const int BufferSize = 256;
            // Receive buffer.  
            public byte[] buffer = new byte[BufferSize];
            // Received data string.  
            public StringBuilder sb = new StringBuilder();
        }

        private Socket _socket;
        private bool isConnected;

        public async Task<bool> ConnectAsync(EndPoint remoteEP, Socket client)
        {
            // BeginConnect returns at once; the wait below only watches the flag set by
            // ConnectCallback.
            Connect(remoteEP, client);
            return await Task.Run(() =>
           {
               bool timerRunning = true;
               int timeout = 0;
               while (timerRunning)
               {
                   if (isConnected)
                   {
                       timerRunning = false;
                       return true;
                   }
                   // Checks once a second: with timeout counting 0 to 6 the loop runs seven times,
                   // so a connection that never completes gives false after about seven seconds.
                   if (timeout > 5)
                   {
                       timerRunning = false;
                   }

                   timeout++;
                   Thread.Sleep(1000);
               }
               return false;
           });
        }

        private void Connect(EndPoint remoteEP, Socket client)
        {
            // Reset first so that an earlier connection cannot satisfy the next wait.
            isConnected = false;
            Console.WriteLine("Socket is connecting to {0}", remoteEP.ToString());
            // Connect to the remote endpoint.  
            client.BeginConnect(remoteEP, new AsyncCallback(ConnectCallback), client);
        }

        public void Disconnect()
        {
            if (_socket == null || !_socket.Connected)
                return;
            _socket.Close();
        }

        private void ConnectCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.  
                Socket client = (Socket)ar.AsyncState;
                // Complete the connection.  
                client.EndConnect(ar);
                // Set only after EndConnect succeeds; a failed connect leaves it false and
                // ConnectAsync waits out its limit.
                isConnected = true;
                Console.WriteLine("Socket connected to {0}",
                    client.RemoteEndPoint.ToString());
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        private void Send(Socket client, byte[] byteData)
        {
            // Begin sending the data to the remote device.  
            client.BeginSend(byteData, 0, byteData.Length, 0,
                new AsyncCallback(SendCallback), client);
        }

        private void SendCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the socket from the state object.  
                Socket client = (Socket)ar.AsyncState;

                // Complete sending the data to the remote device.  
                int bytesSent = client.EndSend(ar);
                Console.WriteLine("Sent {0} bytes.\n", bytesSent);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        private void Receive(Socket client)
        {
            try
            {
                // Create the state object.  
                StateObject state = new StateObject();
                state.workSocket = client;

                // Begin receiving the data from the remote device.  
                client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                    new AsyncCallback(ReceiveCallback), state);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }

        private void ReceiveCallback(IAsyncResult ar)
        {
            try
            {
                // Retrieve the state object and the client socket   
                // from the asynchronous state object.  
                StateObject state = (StateObject)ar.AsyncState;
                Socket client = state.workSocket;

                // Read data from the remote device.  
                int bytesRead = client.EndReceive(ar);

                if (bytesRead > 0)
                {
                    // There might be more data, so store the data received so far.  

                    Console.WriteLine("Received {0} bytes.\n", bytesRead);
                    // Each chunk is decoded as ASCII and added to the same builder, because the
                    // same state object is passed to every receive.
                    state.sb.Append(Encoding.ASCII.GetString(state.buffer,
                                                  0, bytesRead));
                }
                // Get the rest of the data.  
                client.BeginReceive(state.buffer, 0, StateObject.BufferSize, 0,
                    new AsyncCallback(ReceiveCallback), state);
            }
            catch (Exception e)
            {
                Console.WriteLine(e.ToString());
            }
        }
    }

    public sealed class GEventArgs<T> : EventArgs
    {
        public T Item { get; private set; }
        public GEventArgs(T item)
        {
            this.Item = item;
        }
    }



    /// <summary>
    /// Listens on all interfaces for concierge XML and raises one event per message log entry or
    /// dnd monitor entry.
    /// </summary>
    public class MonitorResponse
    {
        private TcpListener listener;
        private Thread conciergeListeningThread;
        public event EventHandler<Dictionary<string, string>> MonitorResponseReceived;
        protected virtual void OnMonitorResponseReceived(Dictionary<string, string> e)
        {
            // Handlers get a copy because the loop clears and refills the same dictionary for the
            // next node.
            MonitorResponseReceived?.Invoke(this, new Dictionary<string, string>(e));
        }

        public bool IsRunning { get; private set; } = false;
        public int Port { get; private set; }

        public void StartTcpServer(int port)
        {
            Port = port;
            listener = new TcpListener(IPAddress.Any, Port);
            listener.Start();

            IsRunning = true;
            Task.Run(() => ListeningThread());
        }

        /// <summary>
        /// The listening loop stops the listener once it sees IsRunning cleared, so a stop never
        /// lands between its Pending and Accept calls.
        /// </summary>
        public void StopTcpServer()
        {
            IsRunning = false;
        }

        /// <summary>
        /// Polling Pending instead of blocking in Accept lets the loop see IsRunning cleared within
        /// about 1.1 s.
        /// </summary>
        private async void ListeningThread()
        {
            while (IsRunning)
            {
                string responseStr = null;
                byte[] bytes = new byte[2048];

                if (!listener.Pending())
                {
                    await Task.Delay(1000);
                }
                else
                {
                    TcpClient tcp = listener.AcceptTcpClient();

                    // The sender writes after it connects: wait up to a second for its data.
                    if (tcp.Client.Poll(1000000, SelectMode.SelectRead))
                    {

                        // One read of at most 2048 bytes is all that gets parsed from a client.
                        int length = tcp.GetStream().Read(bytes, 0, bytes.Length);
                        responseStr = Encoding.ASCII.GetString(bytes, 0, length);
                        // A framed message splits into exactly three non-empty pieces, e.g. "<?xml
                        // ...?><concierge>BODY</concierge>\n" gives the prolog, "BODY" and "\n";
                        // any other shape is ignored.
                        if (responseStr.Split(new string[] { "<concierge>", "</concierge>" }, StringSplitOptions.RemoveEmptyEntries).Length == 3)
                        {
                            // Only the first line is loaded as XML, so the whole document must
                            // arrive on one line.
                            XmlReader reader = XmlReader.Create(new StringReader(responseStr.Split(new string[] { "\n" }, StringSplitOptions.RemoveEmptyEntries)[0]));
                            try
                            {
                                XmlDocument xmlDocument = new XmlDocument();
                                xmlDocument.Load(reader);

                                XmlNodeList logNodeList = xmlDocument.GetElementsByTagName("log");
                                XmlNodeList controlNodeList = xmlDocument.GetElementsByTagName("control");

                                Dictionary<string, string> fields = new Dictionary<string, string>();
                                // When both log and control elements are present, only the log
                                // entries are raised.
                                if (logNodeList.Count > 0) //message
                                {
                                    foreach (XmlNode node in logNodeList)
                                    {
                                        fields.Clear();
                                        // A missing child element makes SelectSingleNode return
                                        // null and throws here; the catch logs it and the
                                        // remaining nodes of that message are skipped.
                                        fields.Add("Type", node.SelectSingleNode("type").InnerText);
                                        if (fields["Type"] == "message")
                                        {
                                            fields.Add("LogId", node.SelectSingleNode("logId").InnerText);
                                            fields.Add("IpAddress", node.SelectSingleNode("ipAddress").InnerText);
                                            fields.Add("State", node.SelectSingleNode("state").InnerText);
                                            fields.Add("Content", node.SelectSingleNode("content").InnerText);

                                            OnMonitorResponseReceived(fields);
                                        }
                                    }
                                }
                                else if (controlNodeList.Count > 0) //dnd
                                {
                                    // Monitor elements are looked up in the whole document, not
                                    // only under control.
                                    XmlNodeList monitorNodeList = xmlDocument.GetElementsByTagName("monitor");
                                    if (monitorNodeList.Count > 0)
                                    {
                                        foreach (XmlNode node in monitorNodeList)
                                        {
                                            fields.Clear();
                                            fields.Add("Type", node.SelectSingleNode("type").InnerText);
                                            if (fields["Type"] == "dnd")
                                            {
                                                fields.Add("IpAddress", node.SelectSingleNode("ipAddress").InnerText);
                                                fields.Add("State", node.SelectSingleNode("state").InnerText);

                                                OnMonitorResponseReceived(fields);
                                            }
                                        }
                                    }
                                }
                            }
                            catch (Exception e)
                            {
                                DebugErrorsToLogFile(MethodBase.GetCurrentMethod().Module.Assembly, e);
                            }
                            reader.Close();
                        }
                    }
                    // The client is closed whether or not data arrived or parsed.
                    tcp.Close();
                }
                await Task.Delay(100);
            }
            // The listener is stopped only here, after the loop has seen IsRunning cleared.
            listener.Stop();
        }
    }




    public class SoltedexAppCommunication
    {
        TcpListener listener;
        Thread listeningThread;
        public int IncomingPort { get; private set; }
        public int OutgoingPort { get; private set; }

        /// <summary>
        /// Both ports are on loopback, so only processes on this machine take part.
        /// </summary>
        IPAddress localHost = new IPAddress(new byte[] { 127, 0, 0, 1 });
        public event EventHandler OnReceived;

        public SoltedexAppCommunication(int incomingPort, int outgoingPort)
        {
            IncomingPort = incomingPort;
            OutgoingPort = outgoingPort;
            // Listening starts as soon as the object is built; a start failure is only logged.
            StartAppCommunication();

        }
        public void StartAppCommunication()
        {
            try
            {
                listener = new TcpListener(localHost, IncomingPort);
                listener.Start();
                listeningThread = new Thread(TcpListeningThread);
                listeningThread.IsBackground = true;
                listeningThread.Start();
            }
            catch (Exception ex)
            {
                DebugErrorsToLogFile(MethodBase.GetCurrentMethod().Module.Assembly, ex);
            }


        }

        public void StopAppCommunication()
        {
            // The listener is cleared so that the listening thread, stopped here, does not start
            // communication again.
            if (listener != null)
            {
                listener.Stop();
                listener = null;
            }
            if (listeningThread != null)
            {
                listeningThread.Abort();
            }
        }

        private void TcpListeningThread()
        {
            try
            {
                string responseStr = null;
                while (true)
                {
                    byte[] bytes = new byte[2048];
                    if (!listener.Pending())
                    {
                        // A connection that is already pending can wait up to about 3.1 s before
                        // it is accepted.
                        Thread.Sleep(3000);
                    }
                    else
                    {
                        try
                        {
                            TcpClient client = listener.AcceptTcpClient();
                            // The sender writes after it connects: wait up to a second for its data.
                            if (client.Client.Poll(1000000, SelectMode.SelectRead))
                            {
                                int length = client.GetStream().Read(bytes, 0, bytes.Length);
                                responseStr = Encoding.ASCII.GetString(bytes, 0, length);
                                // The received text is passed as the sender argument, so
                                // subscribers must cast sender to string.
                                OnReceived(responseStr, new EventArgs());
                            }
                            client.Close();

                        }
                        catch (Exception ex)
                        {

                            DebugErrorsToLogFile(MethodBase.GetCurrentMethod().Module.Assembly, ex);

                        }
                    }

                    Thread.Sleep(100);
                }

            }
            catch (Exception ex)
            {
                DebugErrorsToLogFile(MethodBase.GetCurrentMethod().Module.Assembly, ex);
                // After an unexpected failure, a new listener and thread are started unless
                // StopAppCommunication has cleared the listener; this thread then ends.
                if (listener != null)
                {
                    StartAppCommunication();
                }
            }
        }

        /// <summary>
        /// Callers cannot await this; every error is logged inside.
        /// </summary>
        public async void SendToApp(string msg)
        {
            // Each send has its own client, closed once the text is written or the connect fails.
            TcpClient tcp = null;
            bool success;
            try
            {

                // Outgoing text is UTF-8 encoded, while incoming text is decoded as ASCII.
                byte[] bytes = Encoding.UTF8.GetBytes(msg);
                success = false;
                await Task.Run(() =>
                {
                    tcp = new TcpClient();
                    var result = tcp.BeginConnect(localHost, OutgoingPort, null, null);
                    // success is false when nothing accepts within one second, and then nothing is
                    // written.
                    success = result.AsyncWaitHandle.WaitOne(TimeSpan.FromSeconds(1));
                });

                if (success)
                {
                    var stream = tcp.GetStream();
                    await stream.WriteAsync(bytes, 0, bytes.Length);
                    stream.Flush();
                }
                tcp.Close();


            }
            catch (Exception ex)
            {
                DebugErrorsToLogFile(MethodBase.GetCurrentMethod().Module.Assembly, ex);
            }

        }

    }



}

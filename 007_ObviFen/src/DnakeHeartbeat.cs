/*
 * Finds intercom devices on the local network by UDP broadcast, and separately listens for DHCP
 * heartbeat datagrams. A public SearchForDevices call opens a receive socket on the discovery port
 * and broadcasts a command to that same port. It then starts a one-shot timer that ends the search
 * and, optionally, a one-second resend timer. Each datagram goes through OnRecvSearch to one of
 * two parsers, chosen by port, which build Device objects, drop repeats by MAC, fill the public
 * lists and raise events. ListenForDevices and StopListening run a second receive loop on its own
 * socket. Both loops share the stop flags, the sockets and the BroadcastReceived event.
 */
using VelraVia;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Timers;
using System.Reflection;
using System.Text;
using System.Xml;
using System.IO;
using System.Xml.Linq;
using System.ComponentModel;
using System.Linq;

namespace ObviFen
{
    public class DnakeHeartbeat
    {
        /// <summary>
        /// Default port for searching for Soltedex devices.
        /// </summary>
        public const int SoltedexDiscoveryPort = 19899;

        /// <summary>
        /// Default port for searching for Dnake devices.
        /// </summary>
        public const int DnakeDiscoveryPort = 8400;


        /// <summary>
        /// Broadcast message to search for devices 
        /// </summary>
        public const string SoltedexDiscoveryCommand = "<provisioning><command>discover</command></provisioning>";

        /// <summary>
        /// Xml for soltedex command
        /// </summary>
        private readonly XElement _soltedexDiscoveryCommandXml = new XElement("provisioning", new XElement("command", "discover"));




        /// <summary>
        /// UDP search string to broadcast
        /// </summary>
        private string searchString;

        /// <summary>
        /// UDP client to search for devices
        /// </summary>
        private UdpClient broadcastClient;

        /// <summary>
        /// IP end point
        /// </summary>
        private IPEndPoint broadcastEndPoint;

        /// <summary>
        /// Socket for the heartbeat loop. ListenForDevices creates it on ListenPort and
        /// StopListening closes it; being separate from the search socket, both loops can run at
        /// once.
        /// </summary>
        internal UdpClient udpSocketHeartbeat;

        /// <summary>
        /// UDP Client to receive search replies
        /// </summary>
        internal UdpClient udpSocketSearch;
        /// <summary>
        /// Cleared when a search starts and set by StopSearch. OnRecvSearch checks it first, so the
        /// callback raised by closing the socket returns without calling EndReceive or re-arming.
        /// </summary>
        protected bool stopSearch;

        /// <summary>
        /// Plays the same role for the heartbeat loop: StopListening sets it before closing, and
        /// OnRecvHeartbeat returns early when it is set.
        /// </summary>
        protected bool stopListening;

        /// <summary>
        /// Backing field for CurrentBroadcastState; assign through the property so
        /// BroadcastStateChanged subscribers are told.
        /// </summary>
        protected BroadcastState _broadcastState;

        /// <summary>
        /// Event handler for returning received UDP search result
        /// </summary>
        public event EventHandler<BroadcastReceivedEventArgs> BroadcastReceived;


        /// <summary>
        /// Event handler for returning received UDP search result Devices
        /// </summary>
        public event EventHandler<BroadcastDeviceReceivedEventArgs> BroadcastDeviceReceived;


        /// <summary>
        /// Event handler for returning broadcast state changes
        /// </summary>
        public event EventHandler<BroadcastStateEventArgs> BroadcastStateChanged;

        /// <summary>
        /// event for BroadcastReceived
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnBroadcastReceived(BroadcastReceivedEventArgs e)
        {
            // Raised by both search parsers for each new device and by OnRecvHeartbeat for each
            // parsed heartbeat. It therefore runs on socket callback threads, not on the thread
            // that started the search.
            BroadcastReceived?.Invoke(this, e);
        }

        /// <summary>
        /// event for BroadcastDeviceReceived
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnBroadcastDeviceReceived(BroadcastDeviceReceivedEventArgs e)
        {
            // Raised only by the two search parsers, once per MAC not yet in DeviceDiscovery,
            // right after BroadcastReceived.
            BroadcastDeviceReceived?.Invoke(this, e);
        }


        /// <summary>
        /// event for BroadcastStateChanged
        /// </summary>
        /// <param name="e"></param>
        protected virtual void OnBroadcastStateChanged(BroadcastStateEventArgs e)
        {
            // Runs on every assignment to CurrentBroadcastState, even when the new value equals
            // the old one.
            BroadcastStateChanged?.Invoke(this, e);
        }


        /// <summary>
        /// List of dictionary objects for returned devices.
        /// </summary>
        public List<Dictionary<string, string>> DnakeDevices { get; private set; }

        /// <summary>
        /// List of device objects discovered.
        /// </summary>
        public List<Device> DeviceDiscovery { get; private set; }

        /// <summary>
        /// Search Port
        /// </summary>
        public int SearchPort { get; private set; }

        /// <summary>
        /// UDPSearch for devices
        /// </summary>
        /// <param name="port"></param>
        /// <param name="searchString"></param>
        private void SearchForDevices(int port = DnakeDiscoveryPort, string searchString = null)
        {
            // Set first because OnRecvSearch reads it both to pick the parser and to build the
            // remote endpoint.
            SearchPort = port;

            try
            {
                // Both lists are replaced on every search, so a caller still holding the previous
                // lists keeps the old results.
                DeviceDiscovery = new List<Device>();

                DnakeDevices = new List<Dictionary<string, string>>();

                // Cleared so that this search's receive callbacks are processed rather than
                // dropped.
                stopSearch = false;

                // Binds the local port equal to the discovery port. If that port is still bound,
                // for example by an earlier search whose timer has not fired, this throws and the
                // state becomes Failed.
                udpSocketSearch = new UdpClient(SearchPort);

                // The receive is armed before the broadcast goes out, so a reply that comes back
                // at once already has a pending receive.
                udpSocketSearch.BeginReceive(OnRecvSearch, null);

                broadcastClient = new UdpClient();



                // The destination is the limited broadcast address at the same port the search
                // socket listens on.
                broadcastEndPoint = new IPEndPoint(IPAddress.Broadcast, SearchPort);
                // Kept so that OnRepeatSend resends exactly the same payload.
                this.searchString = searchString;
                // A null or empty payload falls back to the Dnake discovery command, whatever port
                // was chosen.
                if (string.IsNullOrEmpty(searchString))
                {

                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(DnakeCommands.DnakeDiscoveryCommand);
         
                    // The send is not awaited, so this method goes on before the datagram has
                    // left.
                    broadcastClient.SendAsync(bytes, bytes.Length, broadcastEndPoint);
                }
                else
                {
                    byte[] bytes = System.Text.Encoding.UTF8.GetBytes(searchString);

                    

                    broadcastClient.SendAsync(bytes, bytes.Length, broadcastEndPoint);
                }

                // Started is set only after both sockets exist and the first send was issued; the
                // first received datagram moves it to Searching.
                CurrentBroadcastState = BroadcastState.Started;

            }
            catch (Exception )
            {
                // Any setup exception lands here. No timer is created in this method, so the
                // public overloads still start theirs afterwards.
                CurrentBroadcastState = BroadcastState.Failed;
            }
        }


        /// <summary>
        /// Search with set timeout
        /// </summary>
        /// <param name="timeout"></param>
        /// <param name="discover"></param>
        /// <param name="repeatBroadcast"></param>
        public void SearchForDevices(TimeSpan timeout, DiscoveryType discover, bool repeatBroadcast = true)
        {
            // Cleared before the sockets open; the real count is computed from the timeout further
            // down.
            this.repeatSearch = 0;

            // Dnake uses port 8400 with DnakeCommands.DnakeDiscoveryCommand, and Soltedex uses
            // port 19899 with the provisioning discover XML. Any other value opens no socket and
            // sends nothing, but the timers below still start.
            switch (discover)
            {
                case DiscoveryType.Dnake:
                    SearchForDevices(DnakeDiscoveryPort, DnakeCommands.DnakeDiscoveryCommand);
                    break;
                case DiscoveryType.Soltedex:
                    SearchForDevices(SoltedexDiscoveryPort, SoltedexDiscoveryCommand);
                    break;
                default:
                    break;
            }

            // One-shot timer for the whole search; when it fires, OnSearchTimeout ends the search.
            searchTimer = new System.Timers.Timer()
            {
                Interval = timeout.TotalMilliseconds
            };
            // Resends are counted as whole seconds of the timeout minus one, with the fraction
            // dropped. For example, 5 s gives 4 resends at about 1, 2, 3 and 4 s before the
            // timeout at 5 s; 2.9 s gives 1.
            repeatSearch = repeatBroadcast == true ? (int)timeout.TotalSeconds - 1 : 0;

            searchTimer.Elapsed += new ElapsedEventHandler(OnSearchTimeout);
            searchTimer.AutoReset = false;
            searchTimer.Start();

            // Repeating starts only when more than one resend is due. A timeout under 3 s
            // therefore sends the single initial broadcast.
            if (repeatSearch > 1) BeginRepeat();
        }

        /// <summary>
        /// Lets the caller choose the port and payload. The port still picks the parser in
        /// OnRecvSearch, so on a port other than 8400 or 19899 datagrams are received but none are
        /// parsed.
        /// </summary>
        public void SearchForDevices(TimeSpan timeout, int port = DnakeDiscoveryPort, string searchString = null, bool repeatBroadcast = true)
        {
            this.repeatSearch = 0;
            // With a null searchString the Dnake discovery command is broadcast, even on another
            // port.
            SearchForDevices(port, searchString);
         
            searchTimer = new System.Timers.Timer()
            {
                Interval = timeout.TotalMilliseconds
            };
            // Same resend rule as the other overload: e.g. 4 s gives 3 resends, while false gives
            // none.
            repeatSearch = repeatBroadcast == true ? (int)timeout.TotalSeconds - 1 : 0;


            searchTimer.Elapsed += new ElapsedEventHandler(OnSearchTimeout);
            searchTimer.AutoReset = false;
            searchTimer.Start();

            if (repeatSearch > 1) BeginRepeat();
        }





        /// <summary>
        /// Creates the resend timer only if the search socket is still open, resends remain, the
        /// search timer is running, and no resend timer is running. A repeated call therefore
        /// cannot stack two resend timers.
        /// </summary>
        private void BeginRepeat()
        {
            if (udpSocketSearch?.Client != null)
                if (repeatSearch > 0)
                    if (searchTimer != null && searchTimer.Enabled != false)
                        if (resendTimer == null || resendTimer.Enabled != true)
                        {
                            resendTimer = new Timer()
                            {
                                Interval = 1000
                            };
                            // AutoReset keeps OnRepeatSend firing every second until it stops the
                            // timer itself.
                            resendTimer.Elapsed += new ElapsedEventHandler(OnRepeatSend);
                            resendTimer.AutoReset = true;
                            resendTimer.Start();
                        }
        }


        /// <summary>
        /// Replaced by each public SearchForDevices call; OnSearchTimeout stops and disposes it.
        /// </summary>
        System.Timers.Timer searchTimer;
        /// <summary>
        /// Repeats every second while resends remain; OnRepeatSend disposes it when the count runs
        /// out.
        /// </summary>
        System.Timers.Timer resendTimer;


        /// <summary>
        /// OnDeviceSearchEnd
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnSearchTimeout(object sender, ElapsedEventArgs e)
        {
            // StopSearch runs first, so the flag is set and the socket is closed before the timer
            // is torn down. The resend timer is not touched here, because its count of whole
            // seconds minus one has already run out by the timeout.
            StopSearch();

            searchTimer.Stop();
            // Disposed here, and the next search creates a new one.
            searchTimer.Dispose();
        }



        /// <summary>
        /// Resends still due. Set by the public SearchForDevices, read by BeginRepeat, counted down
        /// by OnRepeatSend.
        /// </summary>
        int repeatSearch = 0;
        private void OnRepeatSend(object sender, ElapsedEventArgs e)
        {
            // Decremented before sending, so a count of N gives exactly N sends. Trace for 4: it
            // goes 3, 2, 1, 0, each step sends, and the timer stops at 0.
            repeatSearch--;

            // Picks the payload the same way as the first send, using the stored searchString and
            // broadcastEndPoint.
            if (string.IsNullOrEmpty(searchString))
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(DnakeCommands.DnakeDiscoveryCommand);

                broadcastClient.SendAsync(bytes, bytes.Length, broadcastEndPoint);

            }
            else
            {
                byte[] bytes = System.Text.Encoding.UTF8.GetBytes(searchString);

                broadcastClient.SendAsync(bytes, bytes.Length, broadcastEndPoint);
            }


            // Stops after the last resend, once the counter has dropped below one.
            if (repeatSearch < 1)
            {
                resendTimer.Stop();
                resendTimer.Dispose();
            }
        }




        /// <summary>
        /// Callers may use it to end a search early. Timers are not stopped here, so the search
        /// timer still fires later and calls it again, raising Stopped a second time.
        /// </summary>
        public void StopSearch()
        {
            // The state event is raised before the socket is closed.
            CurrentBroadcastState = BroadcastState.Stopped;
            // Read by OnRecvSearch, so the callback that Close triggers exits before calling
            // EndReceive.
            stopSearch = true;

            if (udpSocketSearch != null)
                udpSocketSearch.Close();
 

        }


        /// <summary>
        /// Completion callback for each search datagram; it arms the next receive at the end. Any
        /// exception returns without re-arming, which ends the receive loop for this search.
        /// </summary>
        private void OnRecvSearch(IAsyncResult res)
        {
            try
            {
                // Once StopSearch has run the socket is closed, so returning here avoids both
                // EndReceive and re-arming.
                if (stopSearch) return;


                // Guarded so the state event fires once per search, not once per datagram.
                if (CurrentBroadcastState != BroadcastState.Searching)
                {
                    CurrentBroadcastState = BroadcastState.Searching;
                }

                // EndReceive overwrites this with the sender's address; the value is not used
                // after that.
                IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, SearchPort);
 
                byte[] receiveBytes = udpSocketSearch.EndReceive(res, ref remoteEndPoint);
  
                string returnData = Encoding.UTF8.GetString(receiveBytes);

                // The parser is chosen by the port, not by the content: 8400 means the event
                // format and 19899 means the device format. On any other port nothing is parsed,
                // but the loop goes on.
                if (SearchPort == DnakeDiscoveryPort)
                {
                    ParseDnakeSearchReply(returnData);
                }
                else if (SearchPort == SoltedexDiscoveryPort)
                {
                    ParseSoltedexSearchReply(returnData);
                }



                // Re-arms only while the client still has an underlying socket.
                if (udpSocketSearch.Client != null)
                    udpSocketSearch.BeginReceive(OnRecvSearch, null);

            }
            catch (Exception )
            {
                // Swallows the exception, which also ends this search's receive loop.
                return;
            }


        }

        /// <summary>
        /// Turns a reply made of device elements, with id, intercom, network and build children,
        /// into a string dictionary and a Device, and adds new devices to both lists.
        /// </summary>
        private void ParseSoltedexSearchReply(string stringToParse)
        {
            // A cheap check for device tags. Splitting on the tags gives more than one piece only
            // when a tag sits among other text, so replies without one are ignored without being
            // parsed.
            string[] strTemp = stringToParse.Split(new string[] { "<device>", "</device>" }, StringSplitOptions.RemoveEmptyEntries);

            if (strTemp.Length > 1)
            {

                // Splitting on newlines and tabs and joining again removes indentation, so
                // InnerText values such as an IP carry no surrounding whitespace into the
                // conversions below.
                strTemp = stringToParse.Split(new string[] { "\n", "\t" }, StringSplitOptions.RemoveEmptyEntries);


                // When the cleaned text equals exactly this literal, DnakeDevices is replaced by
                // an empty list; DeviceDiscovery is not reset.
                if (string.Join("", strTemp) == "<?xml version=\"1.0\" ?>discovery")
                    DnakeDevices = new List<Dictionary<string, string>>();

                // Created outside the try, but the parse itself happens in Load, inside it.
                XmlReader reader = XmlReader.Create(new StringReader(String.Join("", strTemp)));


                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(reader);

                    var deviceNodes = doc.GetElementsByTagName("device");
                    // Every key below is always added, with String.Empty when the element is
                    // missing, so later lookups by key never miss.
                    Dictionary<string, string> response = new Dictionary<string, string>();

                    if (deviceNodes.Count > 0)
                    {
                        //For Smart View always 1 row.
                        foreach (XmlNode node in deviceNodes)
                        {

                            response.Add("ID", node.SelectSingleNode("id") != null ? node.SelectSingleNode("id").InnerText : String.Empty);


                            //Intercom Settings.
                            response.Add("Site", node.SelectSingleNode("intercom/site") != null ? node.SelectSingleNode("intercom/site").InnerText : String.Empty);
                            response.Add("Building", node.SelectSingleNode("intercom/building") != null ? node.SelectSingleNode("intercom/building").InnerText : String.Empty);
                            response.Add("Floor", node.SelectSingleNode("intercom/floor") != null ? node.SelectSingleNode("intercom/floor").InnerText : String.Empty);
                            response.Add("Room", node.SelectSingleNode("intercom/room") != null ? node.SelectSingleNode("intercom/room").InnerText : String.Empty);
                            response.Add("DeviceCode", node.SelectSingleNode("intercom/device_code") != null ? node.SelectSingleNode("intercom/device_code").InnerText : String.Empty);
                            response.Add("PanelIndex", node.SelectSingleNode("intercom/panel_index") != null ? node.SelectSingleNode("intercom/panel_index").InnerText : String.Empty);
                            response.Add("SyncCode", node.SelectSingleNode("intercom/sync") != null ? node.SelectSingleNode("intercom/sync").InnerText : String.Empty);

                            //Network
                            response.Add("IP", node.SelectSingleNode("network/ip") != null ? node.SelectSingleNode("network/ip").InnerText : String.Empty);
                            response.Add("Mask", node.SelectSingleNode("network/mask") != null ? node.SelectSingleNode("network/mask").InnerText : String.Empty);
                            response.Add("Gateway", node.SelectSingleNode("network/gateway") != null ? node.SelectSingleNode("network/gateway").InnerText : String.Empty);
                            response.Add("DNS", node.SelectSingleNode("network/dns") != null ? node.SelectSingleNode("network/dns").InnerText : String.Empty);
                            response.Add("DHCP", node.SelectSingleNode("network/dhcp") != null ? node.SelectSingleNode("network/dhcp").InnerText : String.Empty);
                            response.Add("MAC", node.SelectSingleNode("network/mac") != null ? node.SelectSingleNode("network/mac").InnerText : String.Empty);

                            //Device
                            response.Add("Type", node.SelectSingleNode("type") != null ? node.SelectSingleNode("type").InnerText : String.Empty);
                            response.Add("Model", node.SelectSingleNode("model") != null ? node.SelectSingleNode("model").InnerText : String.Empty);
                            response.Add("Firmware", node.SelectSingleNode("firmware") != null ? node.SelectSingleNode("firmware").InnerText : String.Empty);
                            response.Add("BuildDate", node.SelectSingleNode("build_date") != null ? node.SelectSingleNode("build_date").InnerText : String.Empty);
                            response.Add("BuildMode", node.SelectSingleNode("build_mode") != null ? node.SelectSingleNode("build_mode").InnerText : String.Empty);

                            response.Add("Provisioned", node.SelectSingleNode("provisioned") != null ? node.SelectSingleNode("provisioned").InnerText : String.Empty);
                            response.Add("Provisioning_ID", node.SelectSingleNode("provisioning_id") != null ? node.SelectSingleNode("provisioning_id").InnerText : String.Empty);

                            // A device without a MAC is skipped, because the MAC is the key used
                            // to drop repeats.
                            if (string.IsNullOrEmpty(response["MAC"]))
                                continue;

                            string[] strIP = response["IP"].Split('.');
                            string[] strMask = response["Mask"].Split('.');
                            string[] strDNS = response["DNS"].Split('.');
                            string[] strGateway = response["Gateway"].Split('.');

                            // ID is assigned first, and its setter derives Type, PanelMode and
                            // location fields that the code below reads. ID and Provisioned must
                            // be numeric or the conversion throws. DHCP is true only for exactly
                            // "1".
                            var device = new Device()
                            {
                                ID = Convert.ToInt64(response["ID"]),
                                DHCP = response["DHCP"] == "1",
                                IP = new IPAddress(new byte[] { Convert.ToByte(strIP[0]), Convert.ToByte(strIP[1]), Convert.ToByte(strIP[2]), Convert.ToByte(strIP[3]) }),
                                Mask = new IPAddress(new byte[] { Convert.ToByte(strMask[0]), Convert.ToByte(strMask[1]), Convert.ToByte(strMask[2]), Convert.ToByte(strMask[3]) }),
                                Gateway = new IPAddress(new byte[] { Convert.ToByte(strGateway[0]), Convert.ToByte(strGateway[1]), Convert.ToByte(strGateway[2]), Convert.ToByte(strGateway[3]) }),
                                DNS = new IPAddress(new byte[] { Convert.ToByte(strDNS[0]), Convert.ToByte(strDNS[1]), Convert.ToByte(strDNS[2]), Convert.ToByte(strDNS[3]) }),
                                MAC = response["MAC"].ToUpper(),
                                Firmware = response["Firmware"],
                                Modules = response["Type"],
                                Model = response["Model"],
                                ProvisionState = (ProvisionState)Convert.ToInt32(response["Provisioned"]),
                                ProvisionID = response["Provisioning_ID"].ToUpper(),
                                BuildMode = response["BuildMode"]
                            };

                            // BuildDate stays null when the text is empty or not a date.
                            if (DateTime.TryParse(response["BuildDate"], out DateTime buildDate))
                                device.BuildDate = buildDate;



                            // Type and PanelMode come from the ID setter. Reply fields then
                            // override the derived location values only when they are non-empty;
                            // for an Unknown type nothing more is set.
                            if (device.Type == DeviceType.EntryPanel)
                            {
                                //If master panel, dont fill rest.
                                if (device.PanelMode != null && device.PanelMode == PanelType.Building)
                                {
                                    // A building panel takes only Site and Building from the
                                    // reply, and a global panel only Site, so the other fields
                                    // keep what the ID gave.
                                    if (!string.IsNullOrEmpty(response["Site"]))
                                        device.Site = Convert.ToInt32(response["Site"]);
                                    if (!string.IsNullOrEmpty(response["Building"]))
                                        device.Building = Convert.ToInt32(response["Building"]);
                                }
                                else if (device.PanelMode != null && device.PanelMode == PanelType.Global)
                                {
                                    if (!string.IsNullOrEmpty(response["Site"]))
                                        device.Site = Convert.ToInt32(response["Site"]);
                                }
                                else if (device.PanelMode != null && device.PanelMode == PanelType.Local)
                                {
                                    if (!string.IsNullOrEmpty(response["Site"]))
                                        device.Site = Convert.ToInt32(response["Site"]);
                                    if (!string.IsNullOrEmpty(response["Building"]))
                                        device.Building = Convert.ToInt32(response["Building"]);
                                    if (!string.IsNullOrEmpty(response["Floor"]))
                                        device.Floor = Convert.ToInt32(response["Floor"]);
                                    if (!string.IsNullOrEmpty(response["Room"]))
                                        device.Room = Convert.ToInt32(response["Room"]);
                                }

                                // For every entry panel, PanelIndex replaces the DeviceIndex
                                // derived from the ID.
                                if (!string.IsNullOrEmpty(response["PanelIndex"]))
                                    device.DeviceIndex = Convert.ToInt32(response["PanelIndex"]);
                            }

                            else if (device.Type == DeviceType.SmartScreen)
                            {

                                if (!string.IsNullOrEmpty(response["Site"]))
                                    device.Site = Convert.ToInt32(response["Site"]);
                                if (!string.IsNullOrEmpty(response["Building"]))
                                    device.Building = Convert.ToInt32(response["Building"]);
                                if (!string.IsNullOrEmpty(response["Floor"]))
                                    device.Floor = Convert.ToInt32(response["Floor"]);
                                if (!string.IsNullOrEmpty(response["Room"]))
                                    device.Room = Convert.ToInt32(response["Room"]);

                                // On a smart screen, device_code fills DeviceIndex and sync fills
                                // SyncCode.
                                if (!string.IsNullOrEmpty(response["DeviceCode"]))
                                    device.DeviceIndex = Convert.ToInt32(response["DeviceCode"]);

                                if (!string.IsNullOrEmpty(response["SyncCode"]))
                                    device.SyncCode = Convert.ToInt32(response["SyncCode"]);
                            }


                            // Compared by uppercase MAC against this search's list, so the first
                            // reply wins and the copies that resends bring back are dropped.
                            if (DeviceDiscovery.Where(d => d.MAC == response["MAC"].ToUpper()).FirstOrDefault() == null)
                            {
                                DeviceDiscovery.Add(device);
                                DnakeDevices.Add(response);
                                // Both events carry the cleaned text of the whole reply, not only
                                // this device's element.
                                OnBroadcastReceived(new BroadcastReceivedEventArgs(string.Join("", strTemp)));
                                OnBroadcastDeviceReceived(new BroadcastDeviceReceivedEventArgs(string.Join("", strTemp), device));
                            }
                        }


                        return;
                    }
                }
                catch (Exception ex)
                {
                    // Parse and conversion errors are logged and the rest of this reply is
                    // dropped; the receive loop itself goes on.
                    Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
                }
            }
        }

        /// <summary>
        /// Parses a reply of event elements carrying only id, ip and mac. Firmware and Model are
        /// set empty, and every other Device field comes from the ID setter alone.
        /// </summary>
        private void ParseDnakeSearchReply(string stringToParse)
        {
            //For device search.
            string[] strTemp = stringToParse.Split(new string[] { "<event>", "</event>" }, StringSplitOptions.RemoveEmptyEntries);
  
            if (strTemp.Length > 1)
            {
   
                strTemp = stringToParse.Split(new string[] { "\n", "\t" }, StringSplitOptions.RemoveEmptyEntries);



                // A datagram whose cleaned text equals the discovery command replaces DnakeDevices
                // with an empty list.
                if (string.Join("", strTemp) == DnakeCommands.DnakeDiscoveryCommand)
                    DnakeDevices = new List<Dictionary<string, string>>();

                XmlReader reader = XmlReader.Create(new StringReader(String.Join("", strTemp)));


                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(reader);

                    var eventNodes = doc.GetElementsByTagName("event");
                    Dictionary<string, string> response = new Dictionary<string, string>();

                    if (eventNodes.Count > 0)
                    {
                        //For Smart View always 1 row.
                        foreach (XmlNode node in eventNodes)
                        {
                            // Missing elements become String.Empty; the MAC check and the
                            // conversions below then apply to these three keys.
                            response.Add("ID", node.SelectSingleNode("id") != null ? node.SelectSingleNode("id").InnerText : String.Empty);
                            response.Add("IP", node.SelectSingleNode("ip") != null ? node.SelectSingleNode("ip").InnerText : String.Empty);
                            response.Add("MAC", node.SelectSingleNode("mac") != null ? node.SelectSingleNode("mac").InnerText : String.Empty);

                            if (string.IsNullOrEmpty(response["MAC"]))
                                continue;

                            // Same dotted-quad rule as the Soltedex parser: a malformed IP throws
                            // and is logged.
                            string[] strIP = response["IP"].Split('.');

                            // The ID setter decides Type and location here; an empty or
                            // non-numeric id throws and is logged.
                            var device = new Device()
                            {
                                ID = Convert.ToInt64(response["ID"]),
                                IP = new IPAddress(new byte[] { Convert.ToByte(strIP[0]), Convert.ToByte(strIP[1]), Convert.ToByte(strIP[2]), Convert.ToByte(strIP[3]) }),
                                MAC = response["MAC"].ToUpper(),
                                Firmware = String.Empty,
                                Model = string.Empty
                            };

                            // Drops repeats by uppercase MAC, as the Soltedex parser does.
                            if (DeviceDiscovery.Where(d => d.MAC == response["MAC"].ToUpper()).FirstOrDefault() == null)
                            {
                                DeviceDiscovery.Add(device);
                                DnakeDevices.Add(response);
                                OnBroadcastReceived(new BroadcastReceivedEventArgs(string.Join("", strTemp)));
                                OnBroadcastDeviceReceived(new BroadcastDeviceReceivedEventArgs(string.Join("", strTemp), device));
                            }
                        }


                        return;
                    }
                }
                catch (Exception ex)
                {
                    Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
                }
            }
        }
    



        /// <summary>
        /// BroadcastReceivedEventArgs
        /// </summary>
        public class BroadcastReceivedEventArgs : EventArgs
        {
            /// <summary>
            /// Time is the local clock when the args are built, which is after parsing rather than
            /// when the datagram arrived.
            /// </summary>
            public BroadcastReceivedEventArgs(string xml)
            {
                this.xml = xml;
                Time = DateTime.Now;
            }
            public DateTime Time { get; set; }
            /// <summary>
            /// Holds the reply text with line breaks removed, as the sender joined it.
            /// </summary>
            public string xml { get; set; }
        }

        public class BroadcastDeviceReceivedEventArgs : BroadcastReceivedEventArgs
        {
            /// <summary>
            /// Passes the text to the base class, so Time is stamped the same way.
            /// </summary>
            public BroadcastDeviceReceivedEventArgs(string xml, Device device) : base(xml)
            {
                this.Device = device;
            }

            public Device Device { get; set; }
        }



        /// <summary>
        /// BroadcastState
        /// </summary>
        public enum BroadcastState
        {
            /// <summary>
            /// Failed and Started come from the private SearchForDevices, Searching from
            /// OnRecvSearch, and Stopped from StopSearch.
            /// </summary>
            Stopped = 0,
            Failed = 1,
            Started = 2,
            Searching = 3
        }

        public class BroadcastStateEventArgs : EventArgs
        {
            public BroadcastState BroadcastState { get; set; }
        }

        /// <summary>
        /// The setter has no equality check, so callers that want one event per change must guard,
        /// as OnRecvSearch does.
        /// </summary>
        public BroadcastState CurrentBroadcastState
        {
            get { return _broadcastState; }
            set
            {
                _broadcastState = value;
                OnBroadcastStateChanged(new BroadcastStateEventArgs() { BroadcastState = value });
            }
        }



        /// <summary>
        /// ProvisionState
        /// </summary>
        public enum ProvisionState
        {
            /// <summary>
            /// The parser casts the numeric provisioned text to this enum; e.g. "2" gives
            /// ProvisionedWithChanges.
            /// </summary>
            NotProvisioned = 0,
            Provisioned = 1,
            ProvisionedWithChanges = 2,
            Unknown = 3
        }

        /// <summary>
        /// Building/Global/Local
        /// </summary>
        public enum PanelType
        {
            /// <summary>
            /// The Description texts give display names; the parsers compare the values.
            /// </summary>
            [Description("Building")]
            Building = 0,
            [Description("Global")]
            Global = 1,
            [Description("Local")]
            Local = 2
        }

        /// <summary>
        /// Panel type
        /// </summary>
        public enum DeviceType
        {
            [Description("Smart Screen")]
            SmartScreen = 0,
            [Description("Entry Panel")]
            EntryPanel = 1,
            /// <summary>
            /// An alias sharing value 1 with EntryPanel, so a test against either name matches the
            /// same devices.
            /// </summary>
            CallMaster = EntryPanel,
            [Description("Unknown")]
            Unknown = 2
        }

        /// <summary>
        /// Discovery to search Soltedex or Dnake
        /// </summary>
        public enum DiscoveryType
        {
            /// <summary>
            /// Picks both the port and the command in SearchForDevices.
            /// </summary>
            Dnake = 0,
            Soltedex = 1
        }

        /// <summary>
        /// One discovered unit. Setting ID decodes its digits into Type, PanelMode and the location
        /// fields, and the parsers may then override those fields.
        /// </summary>
        public class Device
        {
            public Device()
            {
            }

            /// <summary>
            /// Backing field for ID.
            /// </summary>
            private long _id;
            /// <summary>
            /// Dont use for Database (BIGINT)
            /// </summary>
            public long ID
            {
                get { return _id; }
                set
                {
                    // The ID is stored first, then a branch is chosen by its count of decimal
                    // digits. Fields a branch does not assign keep whatever they held before.
                    _id = value;
                    //IX-85 + Floor Panel
                      
                    //66000, 66001, 66002, 66003 for Panels.
                    if (value.ToString().Length == 5)//Panel (66000)
                    {
                        string strDeviceId = value.ToString();
                        // Five digits: the last four become DeviceIndex and the first becomes
                        // Site. For example 66001 gives DeviceIndex 6001 and Site 6.
                        DeviceIndex = Convert.ToInt32(strDeviceId.Substring(1, 4));
                        strDeviceId = strDeviceId.Remove(1, 4);
                        Site = Convert.ToInt32(strDeviceId);
                        Type = DeviceType.EntryPanel;
                        PanelMode = PanelType.Global;
                        
                    }
                    else if (value.ToString().Length >= 7 && value.ToString().Length <= 9)
                    {
                        // Seven to nine digits are read from the right in pairs: 1020304 gives
                        // Room 4, Floor 3, Building 2, and the leading 1 to 3 digits give Site 1.
                        string strDeviceId = value.ToString();
                        Room = Convert.ToInt32(strDeviceId.Substring(strDeviceId.Length - 2, 2));
                        strDeviceId = strDeviceId.Remove(strDeviceId.Length - 2, 2);
                        Floor = Convert.ToInt32(strDeviceId.Substring(strDeviceId.Length - 2, 2));
                        strDeviceId = strDeviceId.Remove(strDeviceId.Length - 2, 2);
                        Building = Convert.ToInt32(strDeviceId.Substring(strDeviceId.Length - 2, 2));
                        strDeviceId = strDeviceId.Remove(strDeviceId.Length - 2, 2);
                        Site = Convert.ToInt32(strDeviceId);

                       
                        // Floor 99 marks a building panel. For 1029901 the result is an EntryPanel
                        // with DeviceIndex 1, Floor and Room null, Building 2 and Site 1.
                        if(Floor == 99)//Building Panel
                        {
                            Type = DeviceType.EntryPanel;
                            Floor = null;
                            DeviceIndex = Room;
                            Room = null;
                            PanelMode = PanelType.Building; 
                        }
                        else
                            Type = DeviceType.SmartScreen;
                         
                    }
                    else if(value.ToString().Length >= 10)
                    {
                        // Ten or more digits give pairs from the right, then four digits of Site,
                        // and the rest is DeviceIndex. For 31234020305 that is Room 5, Floor 3,
                        // Building 2, Site 1234 and DeviceIndex 3.
                        Type = DeviceType.EntryPanel;
                            
                        string strDeviceId = value.ToString();
                        Room = Convert.ToInt32(strDeviceId.Substring(strDeviceId.Length - 2, 2));
                        strDeviceId = strDeviceId.Remove(strDeviceId.Length - 2, 2);
                        Floor = Convert.ToInt32(strDeviceId.Substring(strDeviceId.Length - 2, 2));
                        strDeviceId = strDeviceId.Remove(strDeviceId.Length - 2, 2);
                        Building = Convert.ToInt32(strDeviceId.Substring(strDeviceId.Length - 2, 2));
                        strDeviceId = strDeviceId.Remove(strDeviceId.Length - 2, 2);
                        Site = Convert.ToInt32(strDeviceId.Substring(strDeviceId.Length-4,4));
                        strDeviceId = strDeviceId.Remove(strDeviceId.Length - 4, 4);
                        DeviceIndex = Convert.ToInt32(strDeviceId);
                           
                        PanelMode = PanelType.Local;
                        
                    }
                    else
                    {
                        // One to four digits, or exactly six, give Unknown and set no location
                        // fields.
                        Type = DeviceType.Unknown;
                    }
                }
            }

            public bool DHCP { get; set; }
            public IPAddress IP { get; set; }
            public IPAddress Mask { get; set; }
            public IPAddress Gateway { get; set; }
            public IPAddress DNS { get; set; }
            public string MAC { get; set; }
            public DeviceType Type { get; set; }

            /// <summary>
            /// Nullable, and set only by the ID setter for entry panels; the Soltedex parser reads
            /// it to decide which reply fields to take.
            /// </summary>
            public PanelType? PanelMode { get; set; }
            public string Model { get; set; }
            public string Firmware { get; set; }
            public DateTime? BuildDate { get; set; }
            public string BuildMode { get; set; }
            public string Modules { get; set; }
            public ProvisionState ProvisionState { get; set; }
            public string ProvisionID { get; set; }


            //First 2 digits of the Panel or Smart View ID. Index 6 xxxxxxxxxx
            public int? Site { get; set; }

            //Second 2 digits of the Panel or Smart View ID. Index 4 xxxxxxxxxx
            public int? Building { get; set; }

            //third 2 digits of the Panel or Smart View ID
            public int? Floor { get; set; }

            //Fourth 2 digits of the Panel or Smart View ID
            public int? Room { get; set; }

            //Dnake doesnt know what this is.
            public int? SyncCode { get; set; }

            //PanelIndex, can be 0-9 (Flat Panels) or 1-9 (Street Panels)
            public int? DeviceIndex { get; set; }
        }


        /// <summary>
        /// Listen Port
        /// </summary>
        public int ListenPort { get; private set; }


        /// <summary>
        /// The port defaults to 8420. The client is created outside the try, so a bind failure
        /// reaches the caller, while a failure to start receiving is swallowed.
        /// </summary>
        public void ListenForDevices(int port = 8420)
        {
 
            ListenPort = port;
 
            udpSocketHeartbeat = new UdpClient(ListenPort);
            try
            {

                stopListening = false;

                udpSocketHeartbeat.BeginReceive(OnRecvHeartbeat, null);
            }
            catch (Exception)
            {
            }

           
 

        }

        /// <summary>
        /// The flag is set before the socket closes, so the callback raised by Close returns at
        /// once.
        /// </summary>
        public void StopListening()
        {
 
                stopListening = true;
 
            

            udpSocketHeartbeat.Close();
        }

        /// <summary>
        /// Completion callback for each heartbeat datagram; it parses any dhcp elements and then
        /// arms the next receive.
        /// </summary>
        private void OnRecvHeartbeat(IAsyncResult res)
        {
            if (stopListening) return;

            IPEndPoint remoteEndPoint = new IPEndPoint(IPAddress.Any, ListenPort);
 
            byte[] receiveBytes = udpSocketHeartbeat.EndReceive(res, ref remoteEndPoint);
 

            string returnData = Encoding.UTF8.GetString(receiveBytes); 

            // Any non-empty text gives at least one piece and passes this check. Text that is not
            // XML then fails in Load and is ignored.
            string[] strTemp = returnData.Split(new string[] { "<dhcp>", "</dhcp>" }, StringSplitOptions.RemoveEmptyEntries);

            if (strTemp.Length>0)
            {

                // Strips line feeds and carriage returns, whereas the search parsers strip line
                // feeds and tabs.
                strTemp = returnData.Split(new string[] { "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);




                 
                XmlReader reader = XmlReader.Create(new StringReader(String.Join("", strTemp)));
            

                try
                {
                    XmlDocument doc = new XmlDocument();
                    doc.Load(reader);

                    var dhcpNodes = doc.GetElementsByTagName("dhcp");
                    Dictionary <string, string> response = new Dictionary<string, string>();

                    if (dhcpNodes.Count > 0)
                    {
                        //For Smart View always 1 row.
                        foreach (XmlNode node in dhcpNodes)
                        {
                            // Fills the Event, Operation and MAC keys from the event, op and mac
                            // children, with String.Empty when one is missing.
                            response.Add("Event", node.SelectSingleNode("event") != null ? node.SelectSingleNode("event").InnerText : String.Empty);
                            response.Add("Operation", node.SelectSingleNode("op") != null ? node.SelectSingleNode("op").InnerText : String.Empty);
                            response.Add("MAC", node.SelectSingleNode("mac") != null ? node.SelectSingleNode("mac").InnerText : String.Empty);
                        }

                        // Heartbeats raise only BroadcastReceived, so subscribers to it get both
                        // search replies and heartbeats.
                        OnBroadcastReceived(new BroadcastReceivedEventArgs(string.Join("", strTemp)));

                        // Hands the MAC, which may be empty, to IPInfo.GetIPInfo; any exception
                        // from that call is swallowed by the catch below.
                        IPInfo.GetIPInfo(response["MAC"]);

                    }
                }
                catch (Exception)
                {
                 }

                 


                
            }

            // Re-arms while the socket is still open, so the loop runs until StopListening.
            if(udpSocketHeartbeat.Client != null)
                udpSocketHeartbeat.BeginReceive(OnRecvHeartbeat, null);
        }
    }
}

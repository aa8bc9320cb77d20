using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Xml;
using System.Xml.Linq;
using static VelraVia.Helpers;

namespace ObviFen
{
    /// <summary>
    /// Room commands to the flat monitors and the concierge's arrival notice, in the
    /// &lt;concierge&gt; XML line the monitors exchange with MonitorResponse.
    /// </summary>
    public class RoomControl
    {
        /// <summary>
        /// Port the flat monitors listen on for room commands and the arrival notice.
        /// </summary>
        public const int MonitorPort = 9840;

        /// <summary>
        /// Milliseconds a room command waits for the monitor's reply.
        /// </summary>
        private const int ResponseTimeout = 5000;

        /// <summary>
        /// The commands a flat monitor carries out; the room-control toggles' Tags name them.
        /// </summary>
        public enum ControlType
        {
            CallElevator,
            DndOverride,
            SendMonitorGreeting,
            MonitorRestart,
            MonitorReset,
            TempReset,
            TempAdjust
        }

        /// <summary>
        /// Raised with the reply that SendRoomCommand returns.
        /// </summary>
        public event EventHandler<GEventArgs<Dictionary<string, string>>> RoomResponse;

        /// <summary>
        /// Sends the command and its values (each as an element, "LogId" as &lt;logId&gt;) to the monitor,
        /// and returns its reply: RESPONSE (OK, ERROR, or NO RESPONSE when none comes in time),
        /// IpAddress, LogId and any other field of the reply's &lt;control&gt;.
        /// </summary>
        /// <param name="monitor">The flat monitor's address and port.</param>
        /// <param name="controlType">The command.</param>
        /// <param name="values">Name, TemperatureValue, LogId, LocalIpAddress, as the command needs.</param>
        /// <param name="sender">Sender of RoomResponse; this object when null.</param>
        public async Task<Dictionary<string, string>> SendRoomCommand(IPEndPoint monitor, ControlType controlType, Dictionary<string, string> values, object sender = null)
        {
            Dictionary<string, string> reply = new Dictionary<string, string>
            {
                { "RESPONSE", "NO RESPONSE" },
                { "IpAddress", monitor.Address.ToString() },
                { "LogId", values.TryGetValue("LogId", out string logId) ? logId : String.Empty }
            };

            XElement control = new XElement("control", new XElement("type", controlType));
            foreach (KeyValuePair<string, string> value in values)
                control.Add(new XElement(Char.ToLower(value.Key[0]) + value.Key.Substring(1), value.Value));

            try
            {
                using (TcpClient tcp = new TcpClient())
                {
                    Task<string> exchange = Task.Run(async () =>
                    {
                        await tcp.ConnectAsync(monitor.Address, monitor.Port);
                        byte[] bytes = Encoding.UTF8.GetBytes(ConciergeLine(control));
                        await tcp.GetStream().WriteAsync(bytes, 0, bytes.Length);
                        return await new StreamReader(tcp.GetStream(), Encoding.UTF8).ReadLineAsync();
                    });

                    if (await Task.WhenAny(exchange, Task.Delay(ResponseTimeout)) == exchange && exchange.Result != null)
                    {
                        XmlDocument xmlDocument = new XmlDocument();
                        xmlDocument.LoadXml(exchange.Result);
                        foreach (XmlNode node in xmlDocument.SelectSingleNode("concierge/control").ChildNodes)
                            reply[node.Name == "response" ? "RESPONSE" : Char.ToUpper(node.Name[0]) + node.Name.Substring(1)] = node.InnerText;
                    }
                }
            }
            catch (Exception ex)
            {
                DebugErrorsToLogFile(MethodBase.GetCurrentMethod().Module.Assembly, ex);
            }

            RoomResponse?.Invoke(sender ?? this, new GEventArgs<Dictionary<string, string>>(reply));
            return reply;
        }

        /// <summary>
        /// Tells the monitors the concierge is at the desk: broadcasts the notice with the desk's
        /// address on the monitor port, <paramref name="repeat"/> times, <paramref name="interval"/>
        /// milliseconds apart.
        /// </summary>
        public async Task TheConciergeHasArrived(IPAddress local, uint repeat, uint interval)
        {
            try
            {
                byte[] bytes = Encoding.UTF8.GetBytes(ConciergeLine(new XElement("control", new XElement("type", "ConciergeArrived"), new XElement("ipAddress", local))));
                using (UdpClient udp = new UdpClient { EnableBroadcast = true })
                {
                    for (uint i = 0; i < repeat; i++)
                    {
                        if (i > 0)
                            await Task.Delay((int)interval);
                        await udp.SendAsync(bytes, bytes.Length, new IPEndPoint(IPAddress.Broadcast, MonitorPort));
                    }
                }
            }
            catch (Exception ex)
            {
                DebugErrorsToLogFile(MethodBase.GetCurrentMethod().Module.Assembly, ex);
            }
        }

        /// <summary>
        /// The one-line message: declaration, &lt;concierge&gt; around the content, newline.
        /// </summary>
        private static string ConciergeLine(XElement content)
        {
            return "<?xml version=\"1.0\"?>" + new XElement("concierge", content).ToString(SaveOptions.DisableFormatting) + "\n";
        }
    }
}

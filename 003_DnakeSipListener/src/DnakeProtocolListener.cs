/*
 * Hosts a SIP endpoint through a GTAPIEnv subclass and turns the XML text messages it receives
 * into string dictionaries, which it raises through DnakePacket_Received. StartListener stops any
 * running instance and then calls InitSIPServer. That method creates the environment, writes its
 * configuration keys, starts the server and then starts a one-second DispatcherTimer. Each tick
 * pumps the environment through ProcessGTAPIEvent and counts toward a periodic full restart.
 * Incoming messages reach the listener through ListenerEnv's overridden callbacks. The env field
 * is shared by the timer, the callbacks and StopListener, which nulls it after teardown.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Threading;
using System.Xml;
using GTAPIASM;
using VelraVia;

namespace DnakeSipListener
{
    /// <summary>
    /// Member order matters: the integer mode of a talk logger message is cast straight to this
    /// enum, so 0 is Answered and 6 is DoorMonitoringEnded, and reordering or inserting members
    /// changes the strings handlers receive.
    /// </summary>
    public enum DnakeCallMode
    {
        Answered,
        Cancelled,
        UnlockCommand,
        Ringing,
        CallEnded,
        DoorMonitoringStarted,
        DoorMonitoringEnded
    }


    public enum DnakeMessage
    {
        Hearbeat,
        Talk
    }


    public class DnakeProtocolListener
    {
        /// <summary>
        /// Drives event processing and the restart countdown; it runs only while InitSIPServer has
        /// started the server successfully.
        /// </summary>
        private readonly DispatcherTimer eventTimer;

        /// <summary>
        /// SipConfig fields are readonly and set in its constructor, so every start of this
        /// instance uses the same values.
        /// </summary>
        private readonly SipConfig settings;
        /// <summary>
        /// Environment for the current run; it is null before the first start and after
        /// StopListener, and the tick handler checks for that before using it.
        /// </summary>
        private ListenerEnv env;

        public DnakeProtocolListener()
        {
            eventTimer = new DispatcherTimer
            {
                Interval = new TimeSpan(0, 0, 0, 1)
            };
            eventTimer.Tick += EventTimer_Tick;

            settings = new SipConfig();
            IsRunning = false;
            env = null;
            TimeForReset = 120;
        }

        /// <summary>
        /// Ticks counted since the last restart; it goes up once per tick and goes back to zero
        /// when it passes TimeForReset.
        /// </summary>
        public int TimeToReset { get; set; }


        /// <summary>
        /// Restart threshold in ticks. With the default of 120, the counter reaches 121 on the
        /// 121st tick after a reset and triggers StartListener, so a restart comes about every two
        /// minutes.
        /// </summary>
        public int TimeForReset { get; set; }


        public bool IsRunning { get; private set; }


        /// <summary>
        /// Raised once per accepted text message. The keys depend on event_url, and every
        /// dictionary built from a params element holds Raw and Event.
        /// </summary>
        public event EventHandler<Dictionary<string, string>> DnakePacket_Received;


        protected virtual void OnDnakePacket_Received(Dictionary<string, string> e)
        {
            DnakePacket_Received?.Invoke(this, e);
        }


        /// <summary>
        /// Teardown and setup run on the thread pool, so the caller is not blocked. The bool from
        /// InitSIPServer is dropped, so callers learn of a failed start only through IsRunning.
        /// </summary>
        public async Task StartListener()
        {
            await Task.Run(async () =>
            {
                if (IsRunning)
                    await StopListener();

                InitSIPServer();
            });
        }


        private void EventTimer_Tick(object sender, EventArgs e)
        {
            // The increment, the event processing and the restart run on the thread pool, not on
            // the dispatcher thread.
            Task.Run(async () =>
            {
                TimeToReset++;

                // Skipped after StopListener, since it clears IsRunning and nulls env.
                if (IsRunning && env != null) env.ProcessGTAPIEvent();

                // Full restart: StartListener stops the server, which also stops this timer.
                // InitSIPServer then builds a fresh environment and restarts the timer on success.
                if (TimeToReset > TimeForReset)
                {
                    TimeToReset = 0;
                    await StartListener();
                }
            });
        }


        /// <summary>
        /// Called from ListenerEnv when registration status arrives; the username value read here
        /// is neither stored nor returned.
        /// </summary>
        private void On_RecvRegStatus(int user_id, int status, int regtime)
        {
            env.CFG_GetValue("gtsrv.sip.reg1.username", "");
        }


        private void On_RecvMessageText(int ch, string sFrom, string To, string sDestAddr, string sViaAddr,
            string sContent)
        {
            try
            {
                sContent.Replace("\r\n\t", "");
                string[] format_content = sContent.Split(new []{ "<params>", "</params>", "<?xml version=\"1.0\" encoding=\"UTF - 8\" ?>" }, StringSplitOptions.RemoveEmptyEntries);
                // The first split only gates the message: it needs at least two non-empty pieces
                // around the params tags or the declaration string. A body that is exactly one
                // params element, with nothing before or after it, gives a single piece and is
                // ignored.
                if (format_content.Length >= 2)
                {
                    // Drops newline, carriage return and tab characters so the joined text parses
                    // as one compact XML string and Raw carries no line breaks.
                    format_content = sContent.Split(new []{ '\n', '\r', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                    XmlReader reader = XmlReader.Create(new StringReader(string.Join("", format_content)));
                    var response = new Dictionary<string, string>();
                    XmlDocument doc = new XmlDocument();
                    doc.Load(reader);
                    // With no params element the loop does not run, and an empty dictionary is
                    // still raised. A second params element repeats keys in Add, which throws, so
                    // the message is logged instead of raised.
                    foreach (XmlNode node in doc.GetElementsByTagName("params"))
                    {
                        List<string> lines = format_content.ToList();
                        // Removes a leading declaration piece from the Raw value only; parsing
                        // already used the full content.
                        if (lines[0] == "<?xml version=\"1.0\" encoding=\"UTF - 8\" ?>")
                        {
                            lines.RemoveAt(0);
                            format_content = lines.ToArray();
                        }
                        response.Add("Raw", string.Join("", format_content));
                        // A missing event_url throws, so the message is logged and nothing is
                        // raised. An event path not listed below still raises a dictionary holding
                        // only Raw and Event.
                        response.Add("Event", node.SelectSingleNode("event_url").InnerText);
                        switch (response["Event"])
                        {
                            case "/msg/hearbeat":
                                // Every heartbeat element is optional; a missing one becomes an
                                // empty string instead of failing the message.
                                response.Add("Address", node.SelectSingleNode("id")==null?string.Empty: node.SelectSingleNode("id").InnerText);
                                response.Add("IDX", node.SelectSingleNode("idx")==null? string.Empty: node.SelectSingleNode("idx").InnerText);
                                response.Add("ProxyUrl", node.SelectSingleNode("proxy_url")==null? string.Empty: node.SelectSingleNode("proxy_url").InnerText);
                                response.Add("ProxyStatus", node.SelectSingleNode("proxy_ok") == null ? string.Empty : node.SelectSingleNode("proxy_ok").InnerText);
                                response.Add("Version", node.SelectSingleNode("version") == null ? string.Empty : node.SelectSingleNode("version").InnerText);
                                response.Add("PushId", node.SelectSingleNode("push_id") == null ? string.Empty : node.SelectSingleNode("push_id").InnerText);
                                break;
                            case "/msg/talk/logger":
                                // The to, mode and id elements are required, and a missing one
                                // sends the whole message to the log. A missing ip becomes an
                                // empty string, while is_slave and from are added only when
                                // present.
                                response.Add("To", node.SelectSingleNode("to").InnerText);
                                // Mode text "4" becomes "CallEnded". Non-numeric text throws
                                // FormatException, and a number outside the enum ends up as its
                                // own digits.
                                response.Add("Mode", ((DnakeCallMode)Convert.ToInt32(node.SelectSingleNode("mode").InnerText)).ToString());
                                response.Add("ID", node.SelectSingleNode("id").InnerText);
                                response.Add("IpAddress", node.SelectSingleNode("ip") == null ? string.Empty : node.SelectSingleNode("ip").InnerText);
                                if (node.SelectSingleNode("is_slave") != null) response.Add("IsSlave", node.SelectSingleNode("is_slave").InnerText);
                                if (node.SelectSingleNode("from") != null) response.Add("From", node.SelectSingleNode("from").InnerText);
                                break;
                            // Query and push messages have no empty-string fallback; every element
                            // they read must be present.
                            case "/msg/talk/query":
                                response.Add("To", node.SelectSingleNode("to").InnerText);
                                response.Add("ID", node.SelectSingleNode("id").InnerText);
                                break;
                            case "/msg/talk/push":
                                response.Add("To", node.SelectSingleNode("to").InnerText);
                                response.Add("From", node.SelectSingleNode("from").InnerText);
                                break;
                            // Alarm messages treat every field as optional and fill in empty
                            // strings.
                            case "/msg/alarm/trigger":
                                response.Add("Address", node.SelectSingleNode("id") == null ? string.Empty : node.SelectSingleNode("id").InnerText);
                                response.Add("Zone", node.SelectSingleNode("zone") == null ? string.Empty : node.SelectSingleNode("zone").InnerText);
                                response.Add("SensorEnum", node.SelectSingleNode("sensor") == null ? string.Empty : node.SelectSingleNode("sensor").InnerText);
                                response.Add("Description", node.SelectSingleNode("description")==null? string.Empty: node.SelectSingleNode("description").InnerText);
                                response.Add("Triggered", node.SelectSingleNode("triggered")==null? string.Empty: node.SelectSingleNode("triggered").InnerText);
                                break;
                            case "/msg/alarm/gateway":
                                response.Add("ZoneID", node.SelectSingleNode("zone_id") == null ? string.Empty : node.SelectSingleNode("zone_id").InnerText);
                                response.Add("SensorEnum", node.SelectSingleNode("sensor") == null ? string.Empty : node.SelectSingleNode("sensor").InnerText);
                                response.Add("DeviceID", node.SelectSingleNode("device_id") == null ? string.Empty : node.SelectSingleNode("device_id").InnerText);
                                response.Add("Description", node.SelectSingleNode("description") == null ? string.Empty : node.SelectSingleNode("description").InnerText);
                                response.Add("Address", node.SelectSingleNode("id") == null ? string.Empty : node.SelectSingleNode("id").InnerText);
                                response.Add("IpAddress", node.SelectSingleNode("ip") == null ? string.Empty : node.SelectSingleNode("ip").InnerText);
                                break;
                            default:
                                break;
                        }
                    }
                    // Handlers run synchronously inside the environment callback, so an exception
                    // they throw is caught and logged below.
                    OnDnakePacket_Received(response);
                    reader.Close();
                }
            }
            catch (Exception ex)
            {
                // Parse and handler failures are logged and swallowed so the exception does not
                // leave the environment callback.
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
            }
        }


        /// <summary>
        /// Returns true at once if already running. All configuration keys are written before
        /// StartServer is called.
        /// </summary>
        public bool InitSIPServer()
        {
            if (IsRunning)
                return true;

            try
            {
                // The back-reference is set in the initializer, before CreateEnv, so callbacks can
                // forward to this instance.
                env = new ListenerEnv {listener = this};

                env.CreateEnv();

                env.CFG_SetValue("gtsrv.sip.server.model", "0");
                // Protocol 1 changes this transport key and the registration protocol key below;
                // the default of 0 writes neither.
                if (settings.Protocol == 1) env.CFG_SetValue("gtsrv.sip.protocol", "2");

                env.CFG_SetValue("gtsrv.sip.ip.port", settings.SIPPort.ToString());
                env.CFG_SetValue("gtsrv.sip.rtpstartrange", settings.RTPPort.ToString());
                // A STUN server replaces the NAT address option. With the default empty server,
                // use.nat.addr is written as "0".
                if (settings.StunServer.Length > 0)
                    env.CFG_SetValue("gtsrv.sip.stun.server", settings.StunServer);
                else
                    env.CFG_SetValue("gtsrv.sip.use.nat.addr", settings.UseNATAddr ? "1" : "0");
                // One board, one span and one channel per server, so the environment is set up for
                // a single channel.
                env.CFG_SetValue("gtsrv.sip.boardnum.per.server", "1");
                env.CFG_SetValue("gtsrv.sip.spannum.per.board", "1");
                env.CFG_SetValue("gtsrv.sip.channum.per.span", "1");

                env.CFG_SetValue("gtsrv.net.port", "9712");
                env.SetAppName("CSSIPPhone");
                env.CFG_SetValue("gtsrv.licence.key", "");
                // Registration is set up only when all four credentials are non-empty. With the
                // default SipConfig all four are empty, so the server only listens on SIPPort.
                if ((settings.DisplayName.Length > 0) && (settings.UserName.Length > 0) &&
                    (settings.Domain.Length > 0) && (settings.Password.Length > 0))
                {
                    env.CFG_SetValue("gtsrv.sip.reg.client.num", "1");
                    env.CFG_SetValue("gtsrv.sip.reg1.displayname", settings.DisplayName);
                    env.CFG_SetValue("gtsrv.sip.reg1.username", settings.UserName);
                    env.CFG_SetValue("gtsrv.sip.reg1.domain", settings.Domain);
                    env.CFG_SetValue("gtsrv.sip.reg1.proxy", settings.Domain);
                    env.CFG_SetValue("gtsrv.sip.reg1.authorization", settings.UserName);
                    env.CFG_SetValue("gtsrv.sip.reg1.password", settings.Password);
                    env.CFG_SetValue("gtsrv.sip.reg1.expire", "3600");
                    if (settings.RegisterDomain)
                        env.CFG_SetValue("gtsrv.sip.reg1.register", "1");
                    else
                        env.CFG_SetValue("gtsrv.sip.reg1.register", "0");
                    if (settings.Protocol == 1) env.CFG_SetValue("gtsrv.sip.reg1.prot", "1");
                }
            }
            catch (Exception e)
            {
                // If configuration throws, env still holds the partly set up environment, but
                // IsRunning stays false and the timer is not started.
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), e);
                return false;
            }

            try
            {
                // On success it sends a status query for registration user 0, sets IsRunning, then
                // starts the timer. A false result stops the timer, so no timed restart follows
                // until StartListener is called again.
                if (env.StartServer())
                {
                    env.Send_GetRegStatus(0);
                    IsRunning = true;
                    eventTimer.Start();
                    return true;
                }

                IsRunning = false;
                eventTimer.Stop();
                return false;
            }
            catch (Exception e)
            {
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), e);
                return false;
            }
        }


        /// <summary>
        /// Always returns true because teardown errors are swallowed. The timer is stopped first so
        /// no new tick uses env while it is destroyed, and IsRunning is cleared so a later
        /// InitSIPServer does not return early.
        /// </summary>
        public async Task<bool> StopListener()
        {
            await Task.Run(() =>
            {
                try
                {
                    if (IsRunning)
                    {
                        eventTimer.Stop();
                        IsRunning = false;
                        env.StopServer();
                        env.DestroyEnv();
                        env = null;
                    }
                }
                catch (Exception)
                {
                    // ignored
                }
            });
            return true;
        }

        /// <summary>
        /// Defaults are SIP port 9060 and RTP ports starting at 12400, with registration enabled
        /// only once all credentials are present.
        /// </summary>
        private class SipConfig
        {
            public readonly string AudioCodecs;
            public readonly string DisplayName;
            public readonly string Domain;
            public readonly string Microphone;
            public readonly string Password;
            public readonly int Protocol;
            public readonly bool RecordCalls;
            public readonly string RecordRoot;
            public readonly bool RegisterDomain;
            public readonly ushort RTPPort;
            public readonly ushort SIPPort;
            public readonly string Speaker;
            public readonly string StunServer;
            public readonly bool UseNATAddr;
            public readonly string UserName;

            public SipConfig()
            {
                DisplayName = "";
                UserName = "";
                Password = "";
                Domain = "";
                RegisterDomain = true;
                SIPPort = 9060;
                RTPPort = 12400;
                StunServer = "";
                UseNATAddr = false;
                AudioCodecs = "0,8,3";
                Speaker = "";
                Microphone = "";
                RecordCalls = false;
                RecordRoot = "";
                Protocol = 0;
            }
        }

        /// <summary>
        /// Each override runs the base handler first, then forwards the same arguments to the outer
        /// listener. The listener field must be set before any callback arrives.
        /// </summary>
        private class ListenerEnv : GTAPIEnv
        {
            public DnakeProtocolListener listener;

            public override void On_RecvRegStatus(int user_id, int status, int regtime)
            {
                base.On_RecvRegStatus(user_id, status, regtime);
                listener.On_RecvRegStatus(user_id, status, regtime);
            }

            public override void On_RecvMessageText(int ch, string sFrom, string To, string sDestAddr, string sViaAddr,
                string sContent)
            {
                base.On_RecvMessageText(ch, sFrom, To, sDestAddr, sViaAddr, sContent);
                listener.On_RecvMessageText(ch, sFrom, To, sDestAddr, sViaAddr, sContent);
            }
        }
    }
}

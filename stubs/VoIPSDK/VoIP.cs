// Stand-in for the Ozeki VoIP SDK, which is not served: the softphone with its lines, calls and
// SIP text messages. A call changes state only when its owner acts on it, as no call signalling
// or media goes on the wire; registration reports what the line was given. SIP MESSAGE is sent
// and received for real over UDP.
using Ozeki.Common;
using Ozeki.Media;
using TransportType = Ozeki.Network.TransportType;
using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Threading.Tasks;

namespace Ozeki.VoIP
{
    #region enums

    public enum RegState
    {
        NotRegistered,
        RegistrationSucceeded,
        RegistrationFailed,
    }

    public enum CallState
    {
        Setup,
        Ringing,
        InCall,
        Answered,
        Connected,
        StreamsRunning,
        LocalHeld,
        RemoteHeld,
        BothHold,
        BLindTransfer,
        AttendedTransfer,
        Busy,
        Rejected,
        Completed,
    }

    public enum CallType
    {
        Video,
        AudioVideoCall,
    }

    public enum TransferState
    {
        Progress,
    }

    public enum DtmfNamedEvents
    {
        DtmfHashMark,
    }

    public static class CallStateExtensions
    {
        public static bool IsRinging(this CallState state)
        {
            return state == CallState.Ringing;
        }

        public static bool IsCallEnded(this CallState state)
        {
            return state == CallState.Completed;
        }

        public static bool IsHeld(this CallState state)
        {
            return state == CallState.LocalHeld || state == CallState.RemoteHeld || state == CallState.BothHold;
        }
    }

    #endregion

    #region event args

    public class VoIPEventArgs<T> : EventArgs
    {
        public T Item { get; private set; }
    }

    public class CallStateChangedArgs : EventArgs
    {
        public CallStateChangedArgs(CallState state)
        {
            State = state;
        }

        public CallState State { get; private set; }
    }

    public class CallTypeEventArgs : EventArgs
    {
    }

    public class RegistrationStateChangedArgs : EventArgs
    {
    }

    public class MessageSummaryArgs : EventArgs
    {
    }

    public class DtmfSignal
    {
        public DtmfNamedEvents Signal { get; private set; }
    }

    public class DtmfInfo
    {
        public DtmfSignal Signal { get; private set; }
    }

    #endregion

    #region accounts and dialling

    public class SIPAccount
    {
        public string DisplayName { get; set; }
        public string UserName { get; set; }
        public string RegisterName { get; set; }
        public string RegisterPassword { get; set; }
        public string DomainServerHost { get; set; }
        public int DomainServerPort { get; set; }
        public bool RegistrationRequired { get; set; }
    }

    public class PhoneLineConfiguration
    {
        public PhoneLineConfiguration(SIPAccount account)
        {
            SIPAccount = account;
        }

        public SIPAccount SIPAccount { get; private set; }
    }

    /// <summary>
    /// A line that needs no server: it listens on the given address and port.
    /// </summary>
    public class DirectIPPhoneLineConfig
    {
        public DirectIPPhoneLineConfig(string ip, int port)
        {
            Address = ip;
            Port = port;
            SetDefaults();
        }

        internal string Address { get; private set; }
        internal int Port { get; private set; }
        public SIPAccount SIPAccount { get; private set; }

        /// <summary>
        /// Puts back the account the configuration started with, with no display or user name.
        /// </summary>
        public void SetDefaults()
        {
            SIPAccount = new SIPAccount { DomainServerHost = Address, DomainServerPort = Port };
        }
    }

    public class DialParameters
    {
        public DialParameters(string dialedNumber)
        {
            DialedNumber = dialedNumber;
        }

        internal string DialedNumber { get; private set; }
        public CallType CallType { get; set; }
    }

    /// <summary>
    /// Dialling straight to an address; the number is the port dialled there.
    /// </summary>
    public class DirectIPDialParameters : DialParameters
    {
        public DirectIPDialParameters(string port) : base(port)
        {
        }
    }

    /// <summary>
    /// A SIP address: its user part and host.
    /// </summary>
    public class SIPAddress
    {
        public SIPAddress(string userName, string host)
        {
            UserName = userName;
            Host = host;
        }

        public string UserName { get; private set; }
        public string Host { get; private set; }
    }

    /// <summary>
    /// Who called and what was dialled. The stand-in fills it only for a call the exchange
    /// received, with the dialled number and the caller's user name.
    /// </summary>
    public class DialInfo
    {
        public string Dialed { get; internal set; }
        public string CallerID { get; internal set; }
        public string CallerDisplay { get; private set; }
        public SIPAddress SIPCallerID { get; private set; }
    }

    #endregion

    #region instant messages

    public class InstantMessage
    {
        public InstantMessage(string recipient, string content) : this(Guid.NewGuid().ToString("N"), null, recipient, content)
        {
        }

        internal InstantMessage(string id, string sender, string recipient, string content)
        {
            ID = id;
            Sender = sender;
            Recipient = recipient;
            Content = content;
        }

        public string ID { get; private set; }
        public string Sender { get; internal set; }
        public string Recipient { get; private set; }
        public string Content { get; private set; }
    }

    /// <summary>
    /// The outcome of a sent message: delivered when the peer answered with a 2xx response.
    /// </summary>
    public class SIPInstantMessageResult : EventArgs
    {
        internal SIPInstantMessageResult(InstantMessage sentMessage, bool delivered)
        {
            SentMessage = sentMessage;
            Delivered = delivered;
        }

        public InstantMessage SentMessage { get; private set; }
        public bool Delivered { get; private set; }
    }

    /// <summary>
    /// The SIP MESSAGE requests of one line.
    /// </summary>
    public class InstantMessaging
    {
        private readonly PhoneLine _line;

        internal InstantMessaging(PhoneLine line)
        {
            _line = line;
        }

        public event EventHandler<InstantMessage> MessageReceived;
        public event EventHandler<SIPInstantMessageResult> ResponseReceived;

        /// <summary>
        /// Sends the message to "host" or "host:port" (5060 when no port is given) and raises
        /// ResponseReceived once the peer's final answer is in, or with Delivered false when the
        /// peer cannot be reached or does not answer within 32 seconds.
        /// </summary>
        public void SendDirectIPMessage(InstantMessage message, string address)
        {
            message.Sender = _line.Uri;
            Task.Run(() =>
            {
                bool delivered;
                try
                {
                    string[] parts = address.Split(':');
                    var remote = new IPEndPoint(IPAddress.Parse(parts[0]), parts.Length > 1 ? int.Parse(parts[1]) : 5060);
                    string to = string.IsNullOrEmpty(message.Recipient) ? "sip:" + address : "sip:" + message.Recipient + "@" + address;
                    int status = SipClientTransaction.Send(_line.LocalAddress, remote, local =>
                    {
                        var request = new SipMessage { StartLine = "MESSAGE " + to + " SIP/2.0", Body = message.Content };
                        request.Add("Via", "SIP/2.0/UDP " + local + ";branch=z9hG4bK" + SipMessage.NewToken() + ";rport");
                        request.Add("Max-Forwards", "70");
                        string displayName = string.IsNullOrEmpty(_line.Account.DisplayName) ? string.Empty : "\"" + _line.Account.DisplayName + "\" ";
                        request.Add("From", displayName + "<" + _line.Uri + ">;tag=" + SipMessage.NewToken());
                        request.Add("To", "<" + to + ">");
                        request.Add("Call-ID", message.ID + "@" + local.Address);
                        request.Add("CSeq", "1 MESSAGE");
                        request.Add("Content-Type", "text/plain;charset=UTF-8");
                        return request;
                    });
                    delivered = status >= 200 && status < 300;
                }
                catch (Exception)
                {
                    delivered = false;
                }
                ResponseReceived?.Invoke(this, new SIPInstantMessageResult(message, delivered));
            });
        }

        /// <summary>
        /// Answers a MESSAGE received on the line's port with 200 OK and raises MessageReceived.
        /// Any other request gets 501.
        /// </summary>
        internal void OnRequest(SipMessage request, Action<SipMessage> respond)
        {
            if (request.Method == "ACK") { return; }
            if (request.Method != "MESSAGE")
            {
                respond(request.CreateResponse(501, "Not Implemented"));
                return;
            }

            respond(request.CreateResponse(200, "OK"));
            SIPAddress from = SipUri.Parse(request["From"]);
            SIPAddress to = SipUri.Parse(request["To"]);
            MessageReceived?.Invoke(this, new InstantMessage(request["Call-ID"], from.UserName, to.UserName, request.Body));
        }
    }

    #endregion

    #region softphone

    public static class SoftPhoneFactory
    {
        /// <summary>
        /// A softphone whose calls would take their media ports from the range; the stand-in
        /// carries no media.
        /// </summary>
        public static ISoftPhone CreateSoftPhone(int minPortRange, int maxPortRange)
        {
            return new SoftPhone();
        }
    }

    public interface ISoftPhone
    {
        IEnumerable<CodecInfo> Codecs { get; }
        VideoQuality VideoEncoderQuality { get; set; }

        /// <summary>
        /// Never raised by the stand-in, whose lines take no INVITE.
        /// </summary>
        event EventHandler<VoIPEventArgs<IPhoneCall>> IncomingCall;

        IPhoneLine CreatePhoneLine(PhoneLineConfiguration configuration);
        IPhoneLine CreateDirectIPPhoneLine(DirectIPPhoneLineConfig config);
        void RegisterPhoneLine(IPhoneLine line);
        void UnregisterPhoneLine(IPhoneLine line);
        IPhoneCall CreateCallObject(IPhoneLine line, DialParameters dialParameters);
        IPhoneCall CreateDirectIPCallObject(IPhoneLine line, DirectIPDialParameters dialParameters, string address);
        void Close();
    }

    public interface IPhoneLine : IDisposable
    {
        RegState RegState { get; }
        bool DoNotDisturb { get; set; }
        InstantMessaging InstantMessaging { get; }
        event EventHandler<RegistrationStateChangedArgs> RegistrationStateChanged;
    }

    public interface ICall
    {
        SIPAddress OtherParty { get; }
    }

    public interface IPhoneCall : ICall
    {
        bool IsIncoming { get; }
        bool IsAnswered { get; }
        CallState CallState { get; }
        CallType CallType { get; }
        DialInfo DialInfo { get; }
        CallMedia Media { get; }

        event EventHandler<CallStateChangedArgs> CallStateChanged;
        event EventHandler<CallTypeEventArgs> CallTypeChanged;
        event EventHandler<VoIPEventArgs<TransferState>> TransferStateChanged;
        event EventHandler<VoIPEventArgs<DtmfInfo>> DtmfReceived;
        event EventHandler<VoIPEventArgs<DtmfInfo>> DtmfStarted;
        event EventHandler<InstantMessage> InstantMessageReceived;

        void Start();
        void Answer(CallType callType);
        void Reject(string reason);
        void HangUp();
        void Forward(string target);
        void Hold();
        void Unhold();
        void ToggleHold();
        void BlindTransfer(string target);
        void ModifyCallType(CallType callType);
        void StartDTMFSignal(DtmfNamedEvents signal);
        void StopDTMFSignal(DtmfNamedEvents signal);
    }

    internal class SoftPhone : ISoftPhone
    {
        public IEnumerable<CodecInfo> Codecs { get { return new CodecInfo[0]; } }
        public VideoQuality VideoEncoderQuality { get; set; }

        public event EventHandler<VoIPEventArgs<IPhoneCall>> IncomingCall;

        /// <summary>
        /// A line through the account's server. It listens on a free port of its own.
        /// </summary>
        public IPhoneLine CreatePhoneLine(PhoneLineConfiguration configuration)
        {
            return CreateLine(configuration.SIPAccount, IPAddress.Any.ToString(), 0, false);
        }

        public IPhoneLine CreateDirectIPPhoneLine(DirectIPPhoneLineConfig config)
        {
            return CreateLine(config.SIPAccount, config.Address, config.Port, true);
        }

        private static IPhoneLine CreateLine(SIPAccount account, string ip, int port, bool direct)
        {
            try
            {
                return new PhoneLine(account, new IPEndPoint(IPAddress.Parse(ip), port), direct);
            }
            catch (Exception ex) when (ex is FormatException || ex is SocketException || ex is ArgumentOutOfRangeException)
            {
                throw new SDKException("The phone line cannot listen on " + ip + ":" + port + ".", ex);
            }
        }

        /// <summary>
        /// A direct line, or an account that needs no registration, is registered at once. An
        /// account that needs registration fails: the stand-in sends no REGISTER.
        /// </summary>
        public void RegisterPhoneLine(IPhoneLine line)
        {
            var phoneLine = (PhoneLine)line;
            phoneLine.SetRegState(phoneLine.Direct || !phoneLine.Account.RegistrationRequired ? RegState.RegistrationSucceeded : RegState.RegistrationFailed);
        }

        public void UnregisterPhoneLine(IPhoneLine line)
        {
            ((PhoneLine)line).SetRegState(RegState.NotRegistered);
        }

        public IPhoneCall CreateCallObject(IPhoneLine line, DialParameters dialParameters)
        {
            return new PhoneCall(dialParameters, new SIPAddress(dialParameters.DialedNumber, ((PhoneLine)line).Account.DomainServerHost));
        }

        public IPhoneCall CreateDirectIPCallObject(IPhoneLine line, DirectIPDialParameters dialParameters, string address)
        {
            return new PhoneCall(dialParameters, new SIPAddress(null, address));
        }

        public void Close()
        {
        }
    }

    internal class PhoneLine : IPhoneLine
    {
        private readonly SipListener _listener;

        public PhoneLine(SIPAccount account, IPEndPoint endPoint, bool direct)
        {
            Account = account;
            Direct = direct;
            InstantMessaging = new InstantMessaging(this);
            _listener = new SipListener(endPoint, TransportType.UDP, InstantMessaging.OnRequest);
        }

        public SIPAccount Account { get; private set; }
        public bool Direct { get; private set; }
        public RegState RegState { get; private set; }
        public bool DoNotDisturb { get; set; }
        public InstantMessaging InstantMessaging { get; private set; }

        public IPAddress LocalAddress { get { return _listener.LocalEndPoint.Address; } }

        /// <summary>
        /// The line's own SIP address: the user at the listening address and port for a direct
        /// line, for example sip:192.168.1.5:15060, and at the account's domain otherwise.
        /// </summary>
        public string Uri
        {
            get
            {
                string host = Direct ? _listener.LocalEndPoint.ToString() : Account.DomainServerHost;
                return "sip:" + (string.IsNullOrEmpty(Account.UserName) ? string.Empty : Account.UserName + "@") + host;
            }
        }

        public event EventHandler<RegistrationStateChangedArgs> RegistrationStateChanged;

        public void SetRegState(RegState state)
        {
            RegState = state;
            RegistrationStateChanged?.Invoke(this, new RegistrationStateChangedArgs());
        }

        public void Dispose()
        {
            _listener.Dispose();
        }
    }

    /// <summary>
    /// An outgoing call. With no call signalling no peer answers it: it rings from Start until it
    /// is hung up, and holding, transferring or answering it changes nothing.
    /// </summary>
    internal class PhoneCall : IPhoneCall
    {
        public PhoneCall(DialParameters dialParameters, SIPAddress otherParty)
        {
            CallType = dialParameters.CallType;
            OtherParty = otherParty;
            DialInfo = new DialInfo();
            Media = new CallMedia();
        }

        public bool IsIncoming { get { return false; } }
        public bool IsAnswered { get { return false; } }
        public CallState CallState { get; private set; }
        public CallType CallType { get; private set; }
        public DialInfo DialInfo { get; private set; }
        public SIPAddress OtherParty { get; private set; }
        public CallMedia Media { get; private set; }

        public event EventHandler<CallStateChangedArgs> CallStateChanged;
        public event EventHandler<CallTypeEventArgs> CallTypeChanged;
        public event EventHandler<VoIPEventArgs<TransferState>> TransferStateChanged;
        public event EventHandler<VoIPEventArgs<DtmfInfo>> DtmfReceived;
        public event EventHandler<VoIPEventArgs<DtmfInfo>> DtmfStarted;
        public event EventHandler<InstantMessage> InstantMessageReceived;

        private void ChangeState(CallState state)
        {
            CallState = state;
            CallStateChanged?.Invoke(this, new CallStateChangedArgs(state));
        }

        public void Start()
        {
            if (CallState == CallState.Setup) { ChangeState(CallState.Ringing); }
        }

        public void HangUp()
        {
            if (CallState != CallState.Completed) { ChangeState(CallState.Completed); }
        }

        public void ModifyCallType(CallType callType)
        {
            CallType = callType;
            CallTypeChanged?.Invoke(this, new CallTypeEventArgs());
        }

        public void Answer(CallType callType)
        {
        }

        public void Reject(string reason)
        {
        }

        public void Forward(string target)
        {
        }

        public void Hold()
        {
        }

        public void Unhold()
        {
        }

        public void ToggleHold()
        {
        }

        public void BlindTransfer(string target)
        {
        }

        /// <summary>
        /// DTMF travels in the media, which the stand-in does not carry.
        /// </summary>
        public void StartDTMFSignal(DtmfNamedEvents signal)
        {
        }

        public void StopDTMFSignal(DtmfNamedEvents signal)
        {
        }
    }

    #endregion
}

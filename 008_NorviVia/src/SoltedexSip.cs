/*
 * Wraps a VoIP softphone so the rest of the program deals with one SIP phone line and at most one
 * current call, and re-raises the library's line, call and message events as its own. The
 * constructor creates the softphone and media handlers; ConfigureProxySipCall or
 * ConfigureDirectSipCall must then build and register a line before PlaceCall, PlaceDirectCall or
 * SendDirectMessage can work. Both configure methods first await UnregisterPhoneLine, which hangs
 * up, unregisters and disposes any earlier line. The shared _call field is the hub: incoming calls
 * are refused while it is busy, placing a call is skipped while it is set, and
 * Call_CallStateChanged starts and stops ringtone, ringback, microphone, audio and video from its
 * state, clearing it once the call ends. Three small EventArgs classes carry message and transfer
 * data to subscribers.
 */
using Ozeki.Media;
using Ozeki.VoIP;
using VelraVia;
using VelraVia.MessageBox;
using ObviFen;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;

namespace NorviVia
{
    public class SoltedexSip
    {
        #region enums
        /// <summary>
        /// Result of the configure methods, which return Ok, InvalidIp, NullAccount or Error;
        /// Failed is declared with the same value as Error, so the two compare equal.
        /// </summary>
        public enum SetupStatus
        {
            Ok,
            InvalidIp,
            LocalIp,
            NullAccount,
            Error,
            Failed = Error,
        }

        /// <summary>
        /// Records which configure method last succeeded; UnregisterPhoneLine reads it to decide
        /// whether the direct line configuration is reset.
        /// </summary>
        public enum SipSetup
        {
            Direct,
            Proxy
        }


        #endregion

        #region declarations

        /// <summary>
        /// Set only by ConfigureDirectSipCall and kept after the line is built, so
        /// UnregisterPhoneLine can call SetDefaults on it later.
        /// </summary>
        private DirectIPPhoneLineConfig _directLine;
        private ISoftPhone _softphone;          // our softphone
        private IPhoneLine _phoneLine;          // our phone line
        /// <summary>
        /// Set either by an accepted incoming call or by PlaceCall/PlaceDirectCall, and cleared
        /// only through DisposeCall once the call itself reports that it has ended.
        /// </summary>
        private IPhoneCall _call;               // the current call
        /// <summary>
        /// Written only from the line's registration events, so it holds the last state reported,
        /// not a live read of the line.
        /// </summary>
        private RegState _registrationStatus;
        private bool _isDoNotDisturb;
        /// <summary>
        /// Comes from the account's domain server port in proxy setup or from the port argument in
        /// direct setup; PlaceDirectCall passes it as text in its dial parameters.
        /// </summary>
        private int _port = 0;
        private SipSetup _softPhoneSetup;

        private MediaHandlers _mediaHandlers;
        public DirectIPPhoneLineConfig DirectLine { get { return _directLine; } }
        public IPhoneLine PhoneLine { get { return _phoneLine; } private set { _phoneLine = value; } }
        public ISoftPhone Softphone { get { return _softphone; } private set { _softphone = value; } }
        public IPhoneCall Call { get { return _call; } private set { _call = value; } }
        public MediaHandlers Media { get { return _mediaHandlers; } }
        public RegState RegistrationStatus { get { return _registrationStatus; } }
        public int Port { get { return _port; } }
        public SipSetup SoftPhoneSetup { get { return _softPhoneSetup; } }
        public bool IsDoNotDisturb { get { return _isDoNotDisturb; } }

        /// <summary>
        /// The filter is re-run on each enumeration, so callers see the softphone's codec list as
        /// it is at that moment.
        /// </summary>
        public IEnumerable<CodecInfo> AudioCodecs { get { return _softphone.Codecs.Where(c => c.MediaType == CodecMediaType.Audio); } }
        public IEnumerable<CodecInfo> VideoCodecs { get { return _softphone.Codecs.Where(c => c.MediaType == CodecMediaType.Video); } }
        #endregion

        #region events
        // softphone
        public event EventHandler<GEventArgs<IPhoneLine>> PhoneLineStateChanged;
        /// <summary>
        /// IncomingCall is raised only for calls that were accepted as the current call; calls
        /// refused because another call is busy go to RejectedIncomingCall instead.
        /// </summary>
        public event EventHandler<GEventArgs<IPhoneCall>> IncomingCall;
        public event EventHandler<GEventArgs<IPhoneCall>> RejectedIncomingCall;
        public event EventHandler<GEventArgs<IPhoneCall>> PhoneCallStateChanged;
        public event EventHandler<PhoneCallInstantMessageArgs> CallInstantMessageReceived;
        public event EventHandler<MessageSummaryArgs> MessageSummaryReceived;
        public event EventHandler<PhoneLineInstantMessageArgs> InstantMessageReceived;
        public event EventHandler<SIPInstantMessageResult> InstantMessageResponseReceived;

        public event EventHandler<TransferStateChangedEventArgs> CallTransferStateChanged;
        public event EventHandler<CallTypeEventArgs> CallTypeChanged;

        /// <summary>
        /// Each On... method invokes its event with a null check, so nothing happens without
        /// subscribers; handlers run synchronously on the thread that raised the underlying library
        /// event.
        /// </summary>
        protected virtual void OnTransferCallStateChanged(TransferStateChangedEventArgs state)
        {
            CallTransferStateChanged?.Invoke(this, state);
        }

        protected virtual void OnCallTypeChanged(CallTypeEventArgs type)
        {
            CallTypeChanged?.Invoke(this, type);
        }

        protected virtual void OnIncomingCall(IPhoneCall call)
        {
            IncomingCall?.Invoke(this, new GEventArgs<IPhoneCall>(call));
        }
        protected virtual void OnRejectedIncomingCall(IPhoneCall call)
        {
            RejectedIncomingCall?.Invoke(this, new GEventArgs<IPhoneCall>(call));
        }

        protected virtual void OnPhoneCallStateChanged(IPhoneCall call)
        {
            PhoneCallStateChanged?.Invoke(this, new GEventArgs<IPhoneCall>(call));
        }
        protected virtual void OnCallInstantMessageReceived(PhoneCallInstantMessageArgs args)
        {
            CallInstantMessageReceived?.Invoke(this, args);
        }
        protected virtual void OnPhoneLineStateChanged(IPhoneLine line)
        {
            PhoneLineStateChanged?.Invoke(this, new GEventArgs<IPhoneLine>(line));
        }

        protected virtual void OnMessageSummaryReceived(MessageSummaryArgs args)
        {
            MessageSummaryReceived?.Invoke(this, args);
        }
        protected virtual void OnInstantMessageReceived(PhoneLineInstantMessageArgs args)
        {
            InstantMessageReceived?.Invoke(this, args);
        }
        protected virtual void OnInstantMessageResponseReceived(SIPInstantMessageResult args)
        {
            InstantMessageResponseReceived?.Invoke(this, args);
        }
        #endregion

        /// <summary>
        /// Media handlers are created and initialized before the softphone; the two numbers given
        /// to the factory bound the port range the softphone may use. Only the incoming-call event
        /// is attached here, since line and call events need objects created later.
        /// </summary>
        public SoltedexSip()
        {
            _mediaHandlers = new MediaHandlers();
            _mediaHandlers.Init();

            _softphone = SoftPhoneFactory.CreateSoftPhone(5000, 20000);

            // Subscribe to the SoftPhone event
            _softphone.IncomingCall += Softphone_IncomingCall;
        }

        #region Proxy or Direct Call Setup
        /// <summary>
        /// Returns NullAccount before touching the existing line. Otherwise the old line is torn
        /// down, a line is built from the account, its events are attached and registration is
        /// requested. Ok means registration was requested; whether it succeeded arrives later
        /// through PhoneLine_RegistrationStateChanged and PhoneLineStateChanged. Any exception is
        /// logged and turned into Error.
        /// </summary>
        public async Task<SetupStatus> ConfigureProxySipCall(SIPAccount account)
        {
            try
            {
                if (account == null) { return SetupStatus.NullAccount; }

                // Awaited so the old line's handlers are detached and it is disposed before
                // _phoneLine is overwritten; with a line present this takes at least the
                // two-second delay in RemovePhoneLine.
                await UnregisterPhoneLine();

                _port = account.DomainServerPort;

                // Create a phone line configuration
                PhoneLineConfiguration configuration = new PhoneLineConfiguration(account);
                
                // Create phone line
                _phoneLine = _softphone.CreatePhoneLine(configuration);

                // Subscribe to phone line events
                SubscribeToLineEvents();

                // Register phone line
                _softphone.RegisterPhoneLine(_phoneLine);

                // Assigned only after registration has been requested without throwing.
                _softPhoneSetup = SipSetup.Proxy;

                // success
                return SetupStatus.Ok;
            }
            catch (Exception ex) { Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex); }

            return SetupStatus.Error;
        }


        /// <summary>
        /// The only check on ip is for null, empty or whitespace text; its format is left to the
        /// line configuration. Only the library's SDKException is caught and mapped to Error; any
        /// other exception faults the returned task for the awaiting caller.
        /// </summary>
        public async Task<SetupStatus> ConfigureDirectSipCall(string ip, int port)        // proper way to setting up direct SIP connection
        {
            // Create a direct IP phone line configuration (that's all we need to create a direct SIP call)

            try
            {
                // check IP
                if (string.IsNullOrWhiteSpace(ip)) { return SetupStatus.InvalidIp; }

                await UnregisterPhoneLine();

                _port = port;

                _directLine = new DirectIPPhoneLineConfig(ip, _port);
                // The direct line's account gets a fixed display name.
                _directLine.SIPAccount.DisplayName = "Concierge";

                // Create a direct IP phone line. You use direct SIP lines to create direct SIP calls
                _phoneLine = _softphone.CreateDirectIPPhoneLine(_directLine);

                // Subscribe to phone line events
                SubscribeToLineEvents();

                // Register phone line
                _softphone.RegisterPhoneLine(_phoneLine);

                _softPhoneSetup = SipSetup.Direct;

                // success
                return SetupStatus.Ok;
            }
            catch (Ozeki.Common.SDKException ex)
            {
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
            }

            return SetupStatus.Error;
        }
        #endregion

        #region cleanup
        /// <summary>
        /// The order matters: any current call is hung up first, the line is unregistered only if
        /// its registration had succeeded, a direct configuration is reset, and only then is the
        /// line detached and disposed. HangUp does not clear _call; that happens when the call's
        /// state change reports the end.
        /// </summary>
        public async Task UnregisterPhoneLine()
        {
            if (_call != null) { _call.HangUp(); }

            // Unregister phone line
            if (_softphone != null && _phoneLine != null)
            {
                if (_phoneLine.RegState == RegState.RegistrationSucceeded)
                {
                    _softphone.UnregisterPhoneLine(_phoneLine);
                }
            }

            // restore defaults
            if (_directLine != null && SoftPhoneSetup == SipSetup.Direct)
            {
                _directLine.SetDefaults();
            }

            await RemovePhoneLine();
        }


        /// <summary>
        /// Unregisters and removes the line, then closes the softphone; with both present this
        /// waits about four seconds in total. It returns void, so a caller cannot await its
        /// completion.
        /// </summary>
        public async void Dispose()
        {
            await UnregisterPhoneLine();
            await RemoveSoftPhone();
        }


        /// <summary>
        /// The incoming-call handler is detached before Close so no new call reaches this object
        /// afterwards; the method then waits two seconds. The field itself is left set.
        /// </summary>
        private async Task RemoveSoftPhone()
        {
            if (_softphone == null) { return; }

            _softphone.IncomingCall -= Softphone_IncomingCall;
            _softphone.Close();
            await Task.Delay(2000);
        }


        /// <summary>
        /// Handlers are detached while _phoneLine still refers to the line, because
        /// UnsubscribeFromLineEvents reads the field. With no line it returns at once, without the
        /// delay.
        /// </summary>
        private async Task RemovePhoneLine()
        {
            if (_phoneLine == null) { return; }

            UnsubscribeFromLineEvents();
            _phoneLine.Dispose();
            _phoneLine = null;
            await Task.Delay(2000);
        }
        #endregion

        #region subscribe / unsubscribe to line events
        /// <summary>
        /// Each call adds another set of handlers, so it is run once per newly created line, right
        /// after _phoneLine is assigned; RemovePhoneLine undoes it before disposal.
        /// </summary>
        private void SubscribeToLineEvents()
        {
            if (_phoneLine == null) { return; }

            _phoneLine.InstantMessaging.MessageReceived += InstantMessaging_MessageReceived;
            _phoneLine.InstantMessaging.ResponseReceived += InstantMessaging_ResponseReceived;
            _phoneLine.RegistrationStateChanged += PhoneLine_RegistrationStateChanged;
        }
        private void UnsubscribeFromLineEvents()
        {
            if (_phoneLine == null) { return; }

            _phoneLine.InstantMessaging.MessageReceived -= InstantMessaging_MessageReceived;
            _phoneLine.InstantMessaging.ResponseReceived -= InstantMessaging_ResponseReceived;
            _phoneLine.RegistrationStateChanged -= PhoneLine_RegistrationStateChanged;
        }
        #endregion

        #region video

        /// <summary>
        /// Sets the quality on the softphone as a whole, not on the current call only.
        /// </summary>
        internal void SetVideoEncoderQuality(VideoQuality videoQuality)
        {
            _softphone.VideoEncoderQuality = videoQuality;
        }

        #endregion

        #region phone call events

        /// <summary>
        /// A new call is refused with the reason "On Another Call" when the current call is
        /// incoming, answered, or held locally or remotely. An outgoing call that is still
        /// unanswered and not held does not block it: for example, while dialling out and ringing,
        /// an incoming call replaces _call, and the earlier call keeps its handlers attached.
        /// </summary>
        private void Softphone_IncomingCall(object sender, VoIPEventArgs<IPhoneCall> e)
        {
            try
            {
                // Reference is set on incoming call
                if (_call != null)
                {
                    if (_call.IsIncoming || _call.IsAnswered || _call.CallState == CallState.LocalHeld || _call.CallState == CallState.RemoteHeld)
                    {
                        e.Item.Reject("On Another Call");

                        OnRejectedIncomingCall(e.Item);
                        return;
                    }
                }

                // The new call becomes the current call and gets handlers before subscribers hear
                // about it, so its first state change is not missed.
                _call = e.Item;

                // Subscribe to call events
                SubscribeToCallEvents();

                // Call dispatcher to fire ViewModel event
                OnIncomingCall(_call);
            }
            catch (Exception ex) { Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex); }
        }

        /// <summary>
        /// Stores the line's current registration state and passes the line itself to
        /// PhoneLineStateChanged, so subscribers can read its state directly.
        /// </summary>
        private void PhoneLine_RegistrationStateChanged(object sender, RegistrationStateChangedArgs e)
        {
            // Only a phone line sender updates RegistrationStatus. Anything else is ignored.
            if (sender == null) { return; }
            if (!(sender is IPhoneLine)) { return; }

            var phoneLine = (IPhoneLine)sender;
            if (phoneLine == null) { return; }

            // update register status
            _registrationStatus = phoneLine.RegState;

            OnPhoneLineStateChanged(phoneLine);
        }


        /// <summary>
        /// Wraps the library's transfer state in this program's own argument type.
        /// </summary>
        private void Call_TransferStateChanged(object sender, VoIPEventArgs<TransferState> e)
        {
            OnTransferCallStateChanged(new TransferStateChangedEventArgs(e.Item));
        }

        private void Call_CallTypeChanged(object sender, CallTypeEventArgs e)
        {
            OnCallTypeChanged(e);
        }

        /// <summary>
        /// Subscribers are told first, with _call rather than the sender. Ring checks then read
        /// _call's own state, and the branches below use the reported state. Example: an outgoing
        /// call going from ringing to InCall stops ringback in CheckStopRingback, then takes the
        /// established branch, which starts the microphone and local video and attaches audio and
        /// video.
        /// </summary>
        private void Call_CallStateChanged(object sender, CallStateChangedArgs e)
        {
            var state = e.State;

            // Reflect current call state in GUI
            OnPhoneCallStateChanged(_call);

            CheckStopRingback();
            CheckStopRingtone();

            // Ringing
            if (state.IsRinging())  // both broadcaster and receiver should be in ringing state at the same time
            {
                // Incoming ringing plays the ringtone; outgoing ringing starts the local video
                // preview and the ringback. The return below keeps ringing states out of the later
                // branches.
                if (_call.IsIncoming)   // incoming
                {
                    if (state == CallState.RemoteHeld) { _mediaHandlers.AttachVideo(_call); }
                    _mediaHandlers.StartRingtone();
                }
                else
                {
                    _mediaHandlers.StartLocalVideo();
                    _mediaHandlers.StartRingback();
                }

                return;
            }

            // Call established
            if (state == CallState.Answered || state == CallState.InCall)
            {
                // The microphone may be null, so it is started only when present; audio and video
                // are attached whatever the call type.
                if (_mediaHandlers.Microphone != null)
                {
                    _mediaHandlers.Microphone.Start();
                }

                _mediaHandlers.StartLocalVideo();

                _mediaHandlers.AttachAudio(_call);
                _mediaHandlers.AttachVideo(_call);

                return;
            }

            if (state == CallState.Busy || 
                state == CallState.Rejected || 
                state.IsCallEnded())
            {
                // Only the current call's own end releases the media; an older call that was
                // replaced leaves the new call's media alone.
                if (_call != null && _call.Equals(sender))
                {
                    // The microphone is stopped only when it exists and is initialized.
                    if (_mediaHandlers.Microphone != null && _mediaHandlers.Microphone.Initialized)
                    {
                        _mediaHandlers.Microphone.Stop();
                    }
                    _mediaHandlers.StopLocalVideo();
                    _mediaHandlers.DetachAudio();
                    _mediaHandlers.DetachVideo();
                }
            }

            // Call end
            if (state.IsCallEnded() && _call != null && _call.Equals(sender))
            {
                DisposeCall();
            }
        }
        #endregion

        #region forwarding

        /// <summary>
        /// Returns null when there is no line or softphone. Otherwise it stores the flag locally,
        /// sets it on the line and returns the value read back from the line.
        /// </summary>
        public bool? DoNotDisturb(bool dnd)
        {
            if (_phoneLine == null) { return null; }
            if (_softphone == null) { return null; }

            _isDoNotDisturb = dnd;
            _phoneLine.DoNotDisturb = dnd;

            return _phoneLine.DoNotDisturb;
        }


        /// <summary>
        /// Returns false for an empty target or no current call; true means only that Forward was
        /// called, not that the forward completed.
        /// </summary>
        public bool TransferCall(string forwardTo)
        {
            if(string.IsNullOrEmpty(forwardTo)) { return false; }
            if (_call == null) { return false; }

            _call.Forward(forwardTo);

            return true;
        }
        #endregion

        #region initiate call

        /// <summary>
        /// Does nothing when there is no softphone or line, or when a call is already current.
        /// Handlers are attached before Start so the first state change is seen. Any error is
        /// logged and shown in a modal box, which blocks the calling thread until it is closed.
        /// </summary>
        public void PlaceDirectCall(string ipToDial, CallType callType)
        {
            try
            {
                if (_softphone == null) return;
                if (_phoneLine == null) return;
                if (_call != null) return;

                {
                    var dp = new DirectIPDialParameters(_port.ToString())
                    {
                        CallType = callType
                    };

                    _call = _softphone.CreateDirectIPCallObject(_phoneLine, dp, ipToDial);
                    SubscribeToCallEvents();
                    _call.Start();
                }
            }
            catch (Exception ex)
            {
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
                SoltedexMessageBoxV2 box = new SoltedexMessageBoxV2("Call Error", ex.Message);
                box.ShowDialog();
            }
        }

        /// <summary>
        /// Same flow as PlaceDirectCall, but the extension is dialled through the registered line
        /// instead of a direct IP address.
        /// </summary>
        public void PlaceCall(string extension, CallType callType)
        {
            try
            {
                if (_softphone == null) return;
                if (_phoneLine == null) return;
                if (_call != null) return;

                {
                    var dp = new DialParameters(extension)
                    {
                        CallType = callType
                    };

                    _call = _softphone.CreateCallObject(_phoneLine, dp);
                    SubscribeToCallEvents();
                    _call.Start();
                }
            }
            catch (Exception ex)
            {
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
                SoltedexMessageBoxV2 box = new SoltedexMessageBoxV2("Call Error", ex.Message);
                box.ShowDialog();
            }
        }
        #endregion

        #region modify/answer call

        /// <summary>
        /// No-op without a current call; the outcome is reported later through CallTypeChanged.
        /// </summary>
        public void ModifyCallType(CallType callType)
        {
            if (_call == null) { return; }

            _call.ModifyCallType(callType);
        }    

        /// <summary>
        /// Errors while answering are logged and shown in a modal box.
        /// </summary>
        public void AnswerCall(CallType type)
        {
            try
            {
                if (_call == null) { return; }

                _call.Answer(type);
            }
            catch (Exception ex)
            {
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
                SoltedexMessageBoxV2 box = new SoltedexMessageBoxV2("Answer Call Error", ex.Message);
                box.ShowDialog();
            }
        }
        #endregion

        #region End call

        // incoming not yet answered = Reject()
        // incoming and answered = hangup()
        // outgoing = hangup()

        public void EndCall()
        {
            // Only issues the request; _call is cleared later, when the state change reports the
            // end. A rejected call gets the same reason text as the automatic rejection.
            if (_call != null)
            {
                if (_call.IsIncoming)
                {
                    if (_call.IsAnswered) { _call.HangUp(); }
                    else { _call.Reject("On Another Call"); }
                }
                else
                {
                    _call.HangUp();
                }
            }
        }
        #endregion

        #region hold / retrieve
        /// <summary>
        /// Returns true when the call's state, read right after the request, is not a held state;
        /// no call also gives false, so false alone does not tell the two cases apart.
        /// </summary>
        public bool ToggleHoldCall()
        {
            if (_call == null) { return false; }

            _call.ToggleHold();

            return !_call.CallState.IsHeld(); 
        }

        /// <summary>
        /// Same return rule as ToggleHoldCall, after requesting hold.
        /// </summary>
        public bool HoldCall()
        {
            if (_call == null) { return false; }

            _call.Hold();

            return !_call.CallState.IsHeld();
        }

        /// <summary>
        /// Same return rule as ToggleHoldCall, after requesting unhold.
        /// </summary>
        public bool RetrieveCall()
        {
            if (_call == null) { return false; }

            _call.Unhold();

            return !_call.CallState.IsHeld();
        }

        /// <summary>
        /// Ignored for an empty target or no current call. After the transfer request, an
        /// initialized microphone is muted and a spoken prompt is played into the call through the
        /// media handlers.
        /// </summary>
        public void BlindTransfer(string transfer)
        {
            if(string.IsNullOrEmpty(transfer)) { return; }
            if (_call == null) { return; }

            _call.BlindTransfer(transfer);

            if (_mediaHandlers.Microphone != null && _mediaHandlers.Microphone.Initialized)
            {
                _mediaHandlers.Microphone.Muted = true;
            }

            _mediaHandlers.UseTTS(_call, $"Connecting your call now.");
        }

        #endregion

        #region check ring triggers
        /// <summary>
        /// Ringback is stopped unless the current call is outgoing and ringing; with no call it is
        /// always stopped. Example: an incoming ringing call stops ringback but keeps the ringtone.
        /// </summary>
        private void CheckStopRingback()
        {
            bool shouldStop = true;

            if(_call != null)
            {
                if(!_call.IsIncoming)
                {
                    if (_call.CallState.IsRinging())
                    {
                        shouldStop = false;
                    }
                }
            }

            if (shouldStop) { _mediaHandlers.StopRingback(); }
        }

        /// <summary>
        /// Mirror of CheckStopRingback for the ringtone: it keeps playing only while the current
        /// call is incoming and ringing.
        /// </summary>
        private void CheckStopRingtone()
        {
            bool shouldStop = true;

            if (_call != null)
            {
                if (_call.IsIncoming)
                {
                    if (_call.CallState.IsRinging())
                    {
                        shouldStop = false;
                    }
                }
            }

            if (shouldStop) { _mediaHandlers.StopRingtone(); }
        }
        #endregion
        
        #region call cleanup

        /// <summary>
        /// Handlers must be detached before the field is nulled, because UnsubscribeFromCallEvents
        /// reads _call.
        /// </summary>
        private void DisposeCall()
        {
            UnsubscribeFromCallEvents();
            _call = null;
        }
        #endregion

        #region subscribe / unsubscribe to call events

        /// <summary>
        /// Attaches every handler to the current call; UnsubscribeFromCallEvents removes the same
        /// set, and each call here adds one more set.
        /// </summary>
        private void SubscribeToCallEvents()
        {
            if (_call == null) { return; }

            _call.CallStateChanged += Call_CallStateChanged;
            _call.CallTypeChanged += Call_CallTypeChanged;
            _call.TransferStateChanged += Call_TransferStateChanged;
     
            _call.DtmfReceived += Call_DtmfReceived;
            _call.DtmfStarted += Call_DtmfStarted;
            _call.InstantMessageReceived += Call_InstantMessageReceived;
        }
        private void UnsubscribeFromCallEvents()
        {
            if (_call == null) { return; }

            _call.CallStateChanged -= Call_CallStateChanged;
            _call.CallTypeChanged -= Call_CallTypeChanged;
            _call.TransferStateChanged -= Call_TransferStateChanged;

            _call.DtmfReceived -= Call_DtmfReceived;
            _call.DtmfStarted -= Call_DtmfStarted;
            _call.InstantMessageReceived -= Call_InstantMessageReceived;
        }
        #endregion

        #region DTMF

        /// <summary>
        /// The local tone plays even with no call; the signal is sent to the call only when one
        /// exists.
        /// </summary>
        public void StartDtmfSignal(Ozeki.VoIP.DtmfNamedEvents signal) 
        {
            _mediaHandlers.StartDtmf(signal);

            if (_call == null) { return; }
            _call.StartDTMFSignal(signal);
        }

        public void StopDtmfSignal(Ozeki.VoIP.DtmfNamedEvents signal)
        {
            _mediaHandlers.StopDtmf(signal);

            if (_call == null) { return; }
            _call.StopDTMFSignal(signal);
        }
        private void Call_DtmfStarted(object sender, VoIPEventArgs<DtmfInfo> e)
        {
            // when somebody pressed a button, we will hear a tone that represents the button press. We stop hearing the tone when the button is no longer pressed
            _mediaHandlers.StartDtmf(e.Item.Signal.Signal);
        }


        /// <summary>
        /// Stops the tone Call_DtmfStarted began for the same signal, so a remote key press sounds
        /// from its start until its receipt.
        /// </summary>
        private void Call_DtmfReceived(object sender, VoIPEventArgs<DtmfInfo> e)
        {
            _mediaHandlers.StopDtmf(e.Item.Signal.Signal);
        }
        #endregion

        #region messages

        /// <summary>
        /// With no extension given, a random non-negative integer in text form is used instead. The
        /// message goes straight to the IP address over the current line, so a line must exist, and
        /// the sent message object is returned.
        /// </summary>
        public InstantMessage SendDirectMessage(string message, string ipAddress, string extension = null)
        {
            if (extension == null)
            {
                Random random = new Random();
                extension = random.Next().ToString();
            }

            InstantMessage instantMessage = new InstantMessage(extension, message);

            _phoneLine.InstantMessaging.SendDirectIPMessage(instantMessage, ipAddress);

            return instantMessage;
        }
        /// <summary>
        /// Messages from senders that are not calls are dropped.
        /// </summary>
        private void Call_InstantMessageReceived(object sender, InstantMessage e)
        {
            var phoneCall = sender as IPhoneCall;
            if(phoneCall == null) { return; }

            OnCallInstantMessageReceived(new PhoneCallInstantMessageArgs(phoneCall, e));
        }

        private void InstantMessaging_ResponseReceived(object sender, SIPInstantMessageResult e)
        {
            // GUI 
            OnInstantMessageResponseReceived(e);
        }

        /// <summary>
        /// The message is paired with the current line, not with the sender.
        /// </summary>
        private void InstantMessaging_MessageReceived(object sender, InstantMessage e)
        {
            OnInstantMessageReceived(new PhoneLineInstantMessageArgs(_phoneLine, e));
        }
        #endregion

        #region generic dispatcher

        /// <summary>
        /// Queues the action on the thread pool and returns without waiting for it.
        /// </summary>
        private void DispatchAsync(Action action)
        {
            System.Threading.ThreadPool.QueueUserWorkItem(o => {
                action();
            });
        }

        #endregion
    }

    #region phone call args
    /// <summary>
    /// Pairs a received instant message with the call it arrived on.
    /// </summary>
    public class PhoneCallInstantMessageArgs : EventArgs
    {
        public IPhoneCall PhoneCall { get; private set; }
        public InstantMessage Message { get; private set; }

        public PhoneCallInstantMessageArgs(IPhoneCall phoneCall, InstantMessage message)
        {
            PhoneCall = phoneCall;
            Message = message;
        }
    }
    #endregion

    #region transfer state args
    /// <summary>
    /// Carries the transfer state the current call reported.
    /// </summary>
    public class TransferStateChangedEventArgs : EventArgs
    {
        public TransferState TransferState { get; private set; }

        public TransferStateChangedEventArgs(TransferState transferState)
        {
            TransferState = transferState;
        }
    }
    #endregion

    #region phone line instant message args
    /// <summary>
    /// Pairs a received instant message with the line it arrived on.
    /// </summary>
    public class PhoneLineInstantMessageArgs : EventArgs
    {
        public IPhoneLine PhoneLine { get; private set; }
        public InstantMessage Message { get; private set; }

        public PhoneLineInstantMessageArgs(IPhoneLine phoneLine, InstantMessage message)
        {
            PhoneLine = phoneLine;
            Message = message;
        }
    }
    #endregion
}

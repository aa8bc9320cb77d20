using Ozeki.Media;
using Ozeki.VoIP;
using System.Collections.Generic;

namespace NorviVia
{
    /// <summary>
    /// The softphone's devices and the media of its current call: the default microphone, speaker
    /// and camera are taken at Init, and the call's audio and video are attached to them. The ring
    /// tone, ringback and key tones play on the current speaker, and spoken text is sent into the
    /// call.
    /// </summary>
    public class MediaHandlers
    {
        #region declarations
        private Microphone _microphone;
        private Speaker _speaker;
        private WebCamera _camera;
        private IPhoneCall _audioCall;
        private IPhoneCall _videoCall;
        private readonly ImageProvider _remoteImageProvider = new ImageProvider();
        private readonly ImageProvider _localImageProvider = new ImageProvider();
        private const int RingtoneFrequency = 440;
        private const int RingbackFrequency = 425;
        private readonly MediaConnector _connector = new MediaConnector();
        private readonly FrequencyToneGenerator _ringtone = new FrequencyToneGenerator();
        private readonly FrequencyToneGenerator _ringback = new FrequencyToneGenerator();
        private readonly DtmfEventWavePlayer _dtmfPlayer = new DtmfEventWavePlayer();
        private readonly TextToSpeech _textToSpeech = new TextToSpeech();
        private readonly PhoneCallAudioSender _callAudioSender = new PhoneCallAudioSender();
        /// <summary>
        /// Each tone that is playing, with the speaker it plays on.
        /// </summary>
        private readonly Dictionary<IAudioSender, Speaker> _playingTones = new Dictionary<IAudioSender, Speaker>();

        /// <summary>
        /// Null when the machine has no microphone.
        /// </summary>
        public Microphone Microphone { get { return _microphone; } }
        public List<AudioDeviceInfo> Speakers { get { return Speaker.GetDevices(); } }
        public List<VideoDeviceInfo> Cameras { get { return WebCamera.GetDevices(); } }
        public ImageProvider RemoteImageProvider { get { return _remoteImageProvider; } }
        public ImageProvider LocalImageProvider { get { return _localImageProvider; } }
        #endregion

        public void Init()
        {
            _microphone = Microphone.GetDefaultDevice();
            _speaker = Speaker.GetDefaultDevice();
            _camera = WebCamera.GetDefaultDevice();
        }

        #region devices
        /// <summary>
        /// The call audio plays on the given device from the next AttachAudio on.
        /// </summary>
        public void ChangeSpeaker(AudioDeviceInfo deviceInfo)
        {
            _speaker = Speaker.GetDevice(deviceInfo);
        }

        public void ChangeCamera(string deviceId)
        {
            _camera = WebCamera.GetDevice(deviceId);
        }

        public void StartLocalVideo()
        {
            if (_camera != null) { _camera.Start(); }
        }

        public void StopLocalVideo()
        {
            if (_camera != null) { _camera.Stop(); }
        }
        #endregion

        #region call media
        public void AttachAudio(IPhoneCall call)
        {
            _audioCall = call;
            _audioCall.Media.AttachAudio(_microphone, _speaker);
        }

        public void DetachAudio()
        {
            if (_audioCall == null) { return; }

            _audioCall.Media.DetachAudio();
            _audioCall = null;
        }

        public void AttachVideo(IPhoneCall call)
        {
            _videoCall = call;
            _videoCall.Media.AttachVideo(_camera, _remoteImageProvider);
        }

        public void DetachVideo()
        {
            if (_videoCall == null) { return; }

            _videoCall.Media.DetachVideo();
            _videoCall = null;
        }
        #endregion

        #region tones and speech
        /// <summary>
        /// Rings until StopRingtone.
        /// </summary>
        public void StartRingtone()
        {
            _ringtone.Generate(RingtoneFrequency, int.MaxValue);
            _ringtone.Start();
            PlayTone(_ringtone);
        }

        public void StopRingtone()
        {
            _ringtone.Stop();
            StopTone(_ringtone);
        }

        /// <summary>
        /// Plays ringback until StopRingback.
        /// </summary>
        public void StartRingback()
        {
            _ringback.Generate(RingbackFrequency, int.MaxValue);
            _ringback.Start();
            PlayTone(_ringback);
        }

        public void StopRingback()
        {
            _ringback.Stop();
            StopTone(_ringback);
        }

        public void StartDtmf(DtmfNamedEvents signal)
        {
            _dtmfPlayer.Start(signal);
            PlayTone(_dtmfPlayer);
        }

        public void StopDtmf(DtmfNamedEvents signal)
        {
            _dtmfPlayer.Stop();
            StopTone(_dtmfPlayer);
        }

        /// <summary>
        /// Reads the text aloud into the call's audio.
        /// </summary>
        public void UseTTS(IPhoneCall call, string text)
        {
            _callAudioSender.AttachToCall(call);
            _connector.Connect(_textToSpeech, _callAudioSender);
            _textToSpeech.AddAndStartText(text);
        }

        /// <summary>
        /// Connects the tone to the current speaker, if there is one and the tone is not already playing.
        /// </summary>
        private void PlayTone(IAudioSender tone)
        {
            if (_speaker == null || _playingTones.ContainsKey(tone)) { return; }

            _connector.Connect(tone, _speaker);
            _speaker.Start();
            _playingTones.Add(tone, _speaker);
        }

        /// <summary>
        /// Disconnects the tone from the speaker it was played on, which may no longer be the current one.
        /// </summary>
        private void StopTone(IAudioSender tone)
        {
            if (!_playingTones.TryGetValue(tone, out Speaker speaker)) { return; }

            _connector.Disconnect(tone, speaker);
            _playingTones.Remove(tone);
        }
        #endregion
    }
}

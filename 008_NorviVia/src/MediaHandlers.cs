using Ozeki.Media;
using Ozeki.VoIP;
using System.Collections.Generic;

namespace NorviVia
{
    /// <summary>
    /// The softphone's devices and the media of its current call: the default microphone, speaker
    /// and camera are taken at Init, and the call's audio and video are attached to them. Tones and
    /// speech have no player in the SDK, so they are not played.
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
        public void StartRingtone()
        {
        }

        public void StopRingtone()
        {
        }

        public void StartRingback()
        {
        }

        public void StopRingback()
        {
        }

        public void StartDtmf(DtmfNamedEvents signal)
        {
        }

        public void StopDtmf(DtmfNamedEvents signal)
        {
        }

        public void UseTTS(IPhoneCall call, string text)
        {
        }
        #endregion
    }
}

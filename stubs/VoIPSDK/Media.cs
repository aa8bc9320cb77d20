// Stand-in for the Ozeki VoIP SDK, which is not served: its media types. It carries no audio or
// video: it finds no devices, so the device lists are empty and there are no default devices.
using System;
using System.Collections.Generic;
using System.Windows.Controls;

namespace Ozeki.Media
{
    public enum CodecMediaType
    {
        Audio,
        Video,
    }

    /// <summary>
    /// The encoder quality of sent video.
    /// </summary>
    public enum VideoQuality
    {
    }

    public class CodecInfo
    {
        public CodecMediaType MediaType { get; private set; }
    }

    public class AudioDeviceInfo
    {
        public string DeviceID { get; private set; }
        public string ProductName { get; private set; }
    }

    public class VideoDeviceInfo
    {
        public string DeviceID { get; private set; }
        public string Name { get; private set; }
        public string MonikerString { get; private set; }
    }

    /// <summary>
    /// A sound input device.
    /// </summary>
    public class Microphone
    {
        private Microphone()
        {
        }

        public bool Initialized { get; private set; }
        public bool Muted { get; set; }

        /// <summary>
        /// Null: the stand-in finds no sound input.
        /// </summary>
        public static Microphone GetDefaultDevice()
        {
            return null;
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }
    }

    /// <summary>
    /// A sound output device.
    /// </summary>
    public class Speaker : IAudioReceiver
    {
        private Speaker()
        {
        }

        public AudioDeviceInfo DeviceInfo { get; private set; }

        /// <summary>
        /// Plays what is connected to it; the stand-in has no output, so it plays nothing.
        /// </summary>
        public void Start()
        {
        }

        /// <summary>
        /// Null: the stand-in finds no sound output.
        /// </summary>
        public static Speaker GetDefaultDevice()
        {
            return null;
        }

        public static List<AudioDeviceInfo> GetDevices()
        {
            return new List<AudioDeviceInfo>();
        }

        /// <summary>
        /// The output for a device of GetDevices, or null for any other.
        /// </summary>
        public static Speaker GetDevice(AudioDeviceInfo deviceInfo)
        {
            return null;
        }
    }

    /// <summary>
    /// A camera.
    /// </summary>
    public class WebCamera
    {
        private WebCamera()
        {
        }

        /// <summary>
        /// Null: the stand-in finds no camera.
        /// </summary>
        public static WebCamera GetDefaultDevice()
        {
            return null;
        }

        public static List<VideoDeviceInfo> GetDevices()
        {
            return new List<VideoDeviceInfo>();
        }

        /// <summary>
        /// The camera with a device ID of GetDevices, or null for any other.
        /// </summary>
        public static WebCamera GetDevice(string deviceId)
        {
            return null;
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }
    }

    /// <summary>
    /// The frames a video viewer shows. The stand-in has no video, so it gives none.
    /// </summary>
    public class ImageProvider
    {
    }

    /// <summary>
    /// The WPF control that shows the frames of an image provider; with no video it stays blank.
    /// </summary>
    public class VideoViewerWPF : Control
    {
        public void SetImageProvider(ImageProvider imageProvider)
        {
        }

        public void Start()
        {
        }

        public void Stop()
        {
        }
    }

    /// <summary>
    /// A call's media streams. The stand-in carries none: nothing is sent or received, so its events
    /// are never raised.
    /// </summary>
    public class CallMedia
    {
        internal CallMedia()
        {
        }

        public event EventHandler<MediaData> MediaDataReceived;
        public event EventHandler<MediaDescriptionChangeEventArgs> MediaDescriptionChanged;

        public void AttachAudio(Microphone microphone, Speaker speaker)
        {
        }

        public void DetachAudio()
        {
        }

        public void AttachVideo(WebCamera camera, ImageProvider remoteImageProvider)
        {
        }

        public void DetachVideo()
        {
        }
    }

    public class MediaData : EventArgs
    {
    }

    public class MediaDescriptionChangeEventArgs : EventArgs
    {
    }
}

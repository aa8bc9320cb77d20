// Stand-in for the Ozeki VoIP SDK, which is not served: its tone and speech sources and the
// connector that joins them to a speaker or a call. They start, stop and connect as the SDK's
// types do, but generate no sound, so nothing is played or sent.
namespace Ozeki.Media
{
    /// <summary>
    /// A source of audio that a MediaConnector joins to a receiver.
    /// </summary>
    public interface IAudioSender
    {
    }

    /// <summary>
    /// A sink of audio, such as a speaker or a call, that a MediaConnector joins to a source.
    /// </summary>
    public interface IAudioReceiver
    {
    }

    /// <summary>
    /// Joins audio sources to receivers. With no sound generated, nothing flows through it.
    /// </summary>
    public class MediaConnector
    {
        public bool Connect(IAudioSender sender, IAudioReceiver receiver)
        {
            return true;
        }

        public bool Disconnect(IAudioSender sender, IAudioReceiver receiver)
        {
            return true;
        }
    }

    /// <summary>
    /// A tone of one frequency; it stays silent.
    /// </summary>
    public class FrequencyToneGenerator : IAudioSender
    {
        public void Generate(int frequency, int duration)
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
    /// Reads text aloud; it stays silent.
    /// </summary>
    public class TextToSpeech : IAudioSender
    {
        public void AddAndStartText(string text)
        {
        }
    }
}

namespace Ozeki.VoIP
{
    using Ozeki.Media;

    /// <summary>
    /// The tone of a DTMF key; it stays silent.
    /// </summary>
    public sealed class DtmfEventWavePlayer : IAudioSender
    {
        public void Start(DtmfNamedEvents dtmfEvent)
        {
        }

        public void Stop()
        {
        }
    }

    /// <summary>
    /// Sends the audio it receives into the call it is attached to; the stand-in's calls carry no
    /// media, so nothing is sent.
    /// </summary>
    public class PhoneCallAudioSender : IAudioReceiver
    {
        public void AttachToCall(IPhoneCall call)
        {
        }
    }
}

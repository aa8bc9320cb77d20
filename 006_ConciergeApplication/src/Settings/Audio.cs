/*
 * Holds the names of the default microphone, camera, speaker and ringer, each an empty string
 * until set, and reads them from the "Audio" object of a JSON settings document. Parse applies a
 * key only when its value is a JSON string. So a missing section, a missing key or a value of
 * another type leaves that device name empty.
 */
using Newtonsoft.Json.Linq;

namespace ConciergeApplication.Settings
{
    public class Audio
    {
        #region Private Members
        private string _defaultMicrophone = string.Empty;
        private string _defaultCamera = string.Empty;
        private string _defaultSpeaker = string.Empty;
        private string _defaultRinger = string.Empty;
        #endregion

        #region Properties
        public string DefaultMicrophone
        {
            get { return _defaultMicrophone; }
            set { _defaultMicrophone = value; }
        }
        public string DefaultCamera
        {
            get { return _defaultCamera; }
            set { _defaultCamera = value; }
        }
        public string DefaultSpeaker
        {
            get { return _defaultSpeaker; }
            set { _defaultSpeaker = value; }
        }
        public string DefaultRinger
        {
            get { return _defaultRinger; }
            set { _defaultRinger = value; }
        }
        #endregion

        /// <summary>Parses the audio device settings from the provided json.</summary>
        public static Audio Parse(string json)
        {
            Audio settings = new Audio();
            // Text that is not a JSON object makes JObject.Parse throw, and Parse passes the
            // exception on to its caller.
            JObject jObj = JObject.Parse(json);
            if (jObj != null)
            {
                JToken section = jObj["Audio"];
                if (section != null)
                {
                    JToken defaultMicrophone = section["DefaultMicrophone"];
                    if (defaultMicrophone != null)
                    {
                        // A JSON null is a token of type Null rather than a missing key, so
                        // {"DefaultMicrophone": null} also keeps the empty default, as do numbers
                        // and booleans.
                        if (defaultMicrophone.Type == JTokenType.String)
                            settings.DefaultMicrophone = (string)defaultMicrophone;
                    }
                    JToken defaultCamera = section["DefaultCamera"];
                    if (defaultCamera != null)
                    {
                        if (defaultCamera.Type == JTokenType.String)
                            settings.DefaultCamera = (string)defaultCamera;
                    }
                    JToken defaultSpeaker = section["DefaultSpeaker"];
                    if (defaultSpeaker != null)
                    {
                        if (defaultSpeaker.Type == JTokenType.String)
                            settings.DefaultSpeaker = (string)defaultSpeaker;
                    }
                    JToken defaultRinger = section["DefaultRinger"];
                    if (defaultRinger != null)
                    {
                        if (defaultRinger.Type == JTokenType.String)
                            settings.DefaultRinger = (string)defaultRinger;
                    }
                }
            }
            // The result is not null when Parse returns; absent settings appear as empty strings
            // rather than null.
            return settings;
        }
    }
}

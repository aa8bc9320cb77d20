/*
 * Holds four passwords read from a JSON settings text. Parse makes a new instance and copies in
 * each password found under the "Credentials" object, matched by a property name of the same
 * spelling; the properties are plain get/set wrappers over the private fields.
 */
using Newtonsoft.Json.Linq;

namespace ConciergeApplication.Settings
{
    public class Credentials
    {
        #region Private Members
        /// <summary>
        /// An empty string rather than null is what a caller reads for any password the settings
        /// text leaves out.
        /// </summary>
        private string _adminPassword = string.Empty;
        private string _settingsPassword = string.Empty;
        private string _masterPassword = string.Empty;
        private string _roomControlPassword = string.Empty;
        #endregion

        #region Properties
        public string AdminPassword
        {
            get { return _adminPassword; }
            set { _adminPassword = value; }
        }
        public string SettingsPassword
        {
            get { return _settingsPassword; }
            set { _settingsPassword = value; }
        }
        public string MasterPassword
        {
            get { return _masterPassword; }
            set { _masterPassword = value; }
        }
        public string RoomControlPassword
        {
            get { return _roomControlPassword; }
            set { _roomControlPassword = value; }
        }
        #endregion

        /// <summary>Parses the passwords from the provided json.</summary>
        public static Credentials Parse(string json)
        {
            // Each password stays an empty string unless the "Credentials" section holds a JSON
            // string for it.
            Credentials cred = new Credentials();
            // JObject.Parse throws on text that is not a JSON object, so malformed settings make
            // Parse throw rather than return the empty defaults.
            JObject jObj = JObject.Parse(json);
            if (jObj != null)
            {
                JToken section = jObj["Credentials"];
                if (section != null)
                {
                    JToken adminPassword = section["AdminPassword"];
                    if (adminPassword != null)
                    {
                        // A value of another JSON type is ignored. For example, "AdminPassword":
                        // 1234 or "AdminPassword": null gives a token whose Type is Integer or
                        // Null, so the password stays empty.
                        if (adminPassword.Type == JTokenType.String)
                            cred.AdminPassword = (string)adminPassword;
                    }
                    JToken settingsPassword = section["SettingsPassword"];
                    if (settingsPassword != null)
                    {
                        if (settingsPassword.Type == JTokenType.String)
                            cred.SettingsPassword = (string)settingsPassword;
                    }
                    JToken masterPassword = section["MasterPassword"];
                    if (masterPassword != null)
                    {
                        if (masterPassword.Type == JTokenType.String)
                            cred.MasterPassword = (string)masterPassword;
                    }
                    JToken roomControlPassword = section["RoomControlPassword"];
                    if (roomControlPassword != null)
                    {
                        if (roomControlPassword.Type == JTokenType.String)
                            cred.RoomControlPassword = (string)roomControlPassword;
                    }
                }
            }
            // Each call returns a new instance that no other code shares, so a caller may change
            // its properties freely.
            return cred;
        }
    }
}

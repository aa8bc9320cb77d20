using Newtonsoft.Json.Linq;

namespace ConciergeDeskPhone
{
    /// <summary>
    /// The kinds of desk handset the concierge can use: the Yealink audio handset (also named
    /// YealinkT4x, YealinkT19 and VOIP) and the Yealink video handset (also named Video).
    /// </summary>
    public enum DeskPhoneType
    {
        YealinkPhone,
        YealinkVideoPhone,
        YealinkT4x = YealinkPhone,
        YealinkT19 = YealinkPhone,
        VOIP = YealinkPhone,
        Video = YealinkVideoPhone
    }

    /// <summary>
    /// The desk handset: whether it is used, its kind, its address and the login of its web
    /// interface.
    /// </summary>
    public class DeskPhoneSettings
    {
        #region Private Members
        private bool _isEnabled = false;
        private DeskPhoneType _handsetType = DeskPhoneType.YealinkPhone;
        private string _ipAddress = string.Empty;
        private string _username = string.Empty;
        private string _password = string.Empty;
        #endregion

        #region Properties
        public bool IsEnabled
        {
            get { return _isEnabled; }
            set { _isEnabled = value; }
        }
        public DeskPhoneType HandsetType
        {
            get { return _handsetType; }
            set { _handsetType = value; }
        }
        public string IpAddress
        {
            get { return _ipAddress; }
            set { _ipAddress = value; }
        }
        public string Username
        {
            get { return _username; }
            set { _username = value; }
        }
        public string Password
        {
            get { return _password; }
            set { _password = value; }
        }
        #endregion

        /// <summary>Parses the desk phone settings from the provided json.</summary>
        public static DeskPhoneSettings Parse(string json)
        {
            // Each value keeps its default unless the "DeskPhoneSettings" section holds it with the
            // JSON type it is saved as; the handset type is saved as its number.
            DeskPhoneSettings settings = new DeskPhoneSettings();
            JObject jObj = JObject.Parse(json);
            if (jObj != null)
            {
                JToken section = jObj["DeskPhoneSettings"];
                if (section != null)
                {
                    JToken isEnabled = section["IsEnabled"];
                    if (isEnabled != null)
                    {
                        if (isEnabled.Type == JTokenType.Boolean)
                            settings.IsEnabled = (bool)isEnabled;
                    }
                    JToken handsetType = section["HandsetType"];
                    if (handsetType != null)
                    {
                        if (handsetType.Type == JTokenType.Integer)
                            settings.HandsetType = (DeskPhoneType)(int)handsetType;
                    }
                    JToken ipAddress = section["IpAddress"];
                    if (ipAddress != null)
                    {
                        if (ipAddress.Type == JTokenType.String)
                            settings.IpAddress = (string)ipAddress;
                    }
                    JToken username = section["Username"];
                    if (username != null)
                    {
                        if (username.Type == JTokenType.String)
                            settings.Username = (string)username;
                    }
                    JToken password = section["Password"];
                    if (password != null)
                    {
                        if (password.Type == JTokenType.String)
                            settings.Password = (string)password;
                    }
                }
            }
            return settings;
        }
    }
}

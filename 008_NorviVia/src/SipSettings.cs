/*
 * Holds SIP phone connection settings and builds them from a JSON document. Every field starts
 * with a built-in default. Parse looks under a "SipPhoneSettings" object and overwrites a default
 * only when a key is present and its JSON token has the expected type. Anything else keeps the
 * default, so input that is partial or mistyped still yields a complete object. Missing or
 * mistyped keys are therefore never reported as errors.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace NorviVia
{
    public class SipSettings
    {
        #region Properties
        public bool IsDirectCalling { get => _isDirectCalling; set => _isDirectCalling = value; }
        public bool RegistrationRequired { get => _registrationRequired; set => _registrationRequired = value; }
        public string UserName { get => _userName; set => _userName = value; }
        public string DisplayName { get => _displayName; set => _displayName = value; }
        public string AuthenticationId { get => _authenticationId; set => _authenticationId = value; }
        public string RegisterPassword { get => _registerPassword; set => _registerPassword = value; }
        public string DomainHost { get => _domainHost; set => _domainHost = value; }
        public int DomainPort { get => _domainPort; set => _domainPort = value; }
        #endregion

        #region Member Variables
        /// <summary>
        /// Defaults used whenever Parse finds no usable value, and whenever the object is created
        /// directly.
        /// </summary>
        private bool _isDirectCalling = true;
        private bool _registrationRequired = true;
        private string _userName = string.Empty;
        private string _displayName = "Concierge";
        private string _authenticationId = string.Empty;
        private string _registerPassword = string.Empty;
        private string _domainHost = string.Empty;
        /// <summary>
        /// Default port for new objects; the dialog's own fallback for unparsable text is 5060, not
        /// this value.
        /// </summary>
        private int _domainPort = 15060;
        #endregion
        /// <summary>
        /// Always returns a new instance. Absent keys, a missing "SipPhoneSettings" section, or
        /// wrong token types leave the matching defaults in place.
        /// </summary>
        public static SipSettings Parse(string json)
        {
            SipSettings settings = new SipSettings();

            // Malformed JSON makes JObject.Parse throw, so the exception reaches the caller
            // instead of a default object being returned.
            JObject jsonObject = JObject.Parse(json);
            if (jsonObject != null)
            {
                // Only keys nested in this section are read; the same keys at the top level are
                // ignored.
                JToken sipPhoneSettings = jsonObject["SipPhoneSettings"];
                if (sipPhoneSettings != null)
                {
                    var value = sipPhoneSettings["IsDirectCalling"];
                    if (value != null)
                    {
                        // The type check is strict. A string "true" or a JSON null is skipped, and
                        // the default is kept.
                        if (value.Type == JTokenType.Boolean)
                        {
                            settings.IsDirectCalling = (bool)value;
                        }
                    }

                    value = sipPhoneSettings["RegistrationRequired"];
                    if (value != null)
                    {
                        if (value.Type == JTokenType.Boolean)
                        {
                            settings.RegistrationRequired = (bool)value;
                        }
                    }

                    value = sipPhoneSettings["UserName"];
                    if (value != null)
                    {
                        // A JSON null has token type Null, not String, so a null UserName leaves
                        // the default empty string.
                        if (value.Type == JTokenType.String)
                        {
                            settings.UserName = (string)value;
                        }
                    }

                    value = sipPhoneSettings["DisplayName"];
                    if (value != null)
                    {
                        if (value.Type == JTokenType.String)
                        {
                            settings.DisplayName = (string)value;
                        }
                    }

                    value = sipPhoneSettings["AuthenticationId"];
                    if (value != null)
                    {
                        if (value.Type == JTokenType.String)
                        {
                            settings.AuthenticationId = (string)value;
                        }
                    }

                    value = sipPhoneSettings["RegisterPassword"];
                    if (value != null)
                    {
                        if (value.Type == JTokenType.String)
                        {
                            settings.RegisterPassword = (string)value;
                        }
                    }

                    value = sipPhoneSettings["DomainHost"];
                    if (value != null)
                    {
                        if (value.Type == JTokenType.String)
                        {
                            settings.DomainHost = (string)value;
                        }
                    }

                    value = sipPhoneSettings["DomainPort"];
                    if (value != null)
                    {
                        // Only a JSON integer is accepted. For example, "DomainPort": "5070" is a
                        // string and keeps 15060, while "DomainPort": 5070 sets 5070.
                        if (value.Type == JTokenType.Integer)
                        {
                            settings.DomainPort = (int)value;
                        }
                    }
                }
            }
            return settings;
        }
    }

}

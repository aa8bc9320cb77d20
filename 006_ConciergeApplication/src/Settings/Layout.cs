/*
 * Holds the layout switches for elevator control, HVAC control and legacy provisioning, all false
 * by default, plus a DirectoryDisplay byte that defaults to 255. Parse builds a default instance
 * and reads the "Layout" object of a JSON settings document. It overrides each value it finds
 * there when the token has the expected type: booleans for the switches and an integer for
 * DirectoryDisplay.
 */
using Newtonsoft.Json.Linq;

namespace ConciergeApplication.Settings
{
    public class Layout
    {
        #region Private Members
        /// <summary>
        /// 255 is the largest byte value, and it remains in effect whenever the settings carry no
        /// integer DirectoryDisplay.
        /// </summary>
        private byte _directoryDisplay = 255;
        private bool _enableElevatorControl;
        private bool _enableHvacControl;
        private bool _isLegacyProvision;
        #endregion

        #region Properties
        public bool EnableElevatorControl
        {
            get { return _enableElevatorControl; }
            set { _enableElevatorControl = value; }
        }
        public bool EnableHvacControl
        {
            get { return _enableHvacControl; }
            set { _enableHvacControl = value; }
        }

        public bool IsLegacyProvision
        {
            get { return _isLegacyProvision; }
            set { _isLegacyProvision = value; }
        }

        public byte DirectoryDisplay
        {
            get { return _directoryDisplay; }
            set { _directoryDisplay = value; }
        }
        #endregion
        
        /// <summary>Parses the layout settings from the provided json.</summary>
        public static Layout Parse(string json)
        {
            Layout settings = new Layout();
            // Invalid JSON text throws out of Parse, and a missing "Layout" section returns the
            // defaults unchanged.
            JObject jObj = JObject.Parse(json);
            if (jObj != null)
            {
                JToken section = jObj["Layout"];
                if (section != null)
                {
                    JToken enableElevatorControl = section["EnableElevatorControl"];
                    if (enableElevatorControl != null)
                    {
                        // Only genuine JSON booleans count; the string "true" or the number 1
                        // leaves the switch off.
                        if (enableElevatorControl.Type == JTokenType.Boolean)
                            settings.EnableElevatorControl = (bool)enableElevatorControl;
                    }
                    JToken enableHvacControl = section["EnableHvacControl"];
                    if (enableHvacControl != null)
                    {
                        if (enableHvacControl.Type == JTokenType.Boolean)
                            settings.EnableHvacControl = (bool)enableHvacControl;
                    }
                    JToken isLegacyProvision = section["IsLegacyProvision"];
                    if (isLegacyProvision != null)
                    {
                        if (isLegacyProvision.Type == JTokenType.Boolean)
                            settings.IsLegacyProvision = (bool)isLegacyProvision;
                    }
                    JToken directoryDisplay = section["DirectoryDisplay"];
                    if (directoryDisplay != null)
                    {
                        // The integer is converted to a byte with overflow checking, so 42 becomes
                        // 42, but a value such as 300 or -1 throws out of Parse instead of
                        // wrapping around. A value written as 42.0 is a Float token and leaves the
                        // default 255.
                        if (directoryDisplay.Type == JTokenType.Integer)
                            settings.DirectoryDisplay = (byte)directoryDisplay;
                    }
                }
            }
            return settings;
        }
    }
}

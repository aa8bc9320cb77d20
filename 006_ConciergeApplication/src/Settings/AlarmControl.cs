/*
 * Holds the alarm and email notification options and builds them from a JSON settings document.
 * Parse starts from a default instance and reads only the "AlarmSettings" object. It copies each
 * known key onto the matching property when the token has the expected JSON type, so missing or
 * mistyped keys keep their defaults. The email subject and body are templates whose brace
 * placeholders, such as {sensor} and {plot}, are stored as plain text, and nothing in this class
 * fills them in.
 */
using System.Collections.Generic;
using Newtonsoft.Json.Linq;
using ObviFen.Email;
using ConciergeApplication.Alarm;

namespace ConciergeApplication.Settings
{
    public class AlarmControl
    {
        #region Private Members
        private bool _enableAlarmControl;
        private bool _enableAlarmSound;
        /// <summary>
        /// Starts empty, and Parse fills it with every sensor type only when the "AlarmSettings"
        /// section exists, so a default-constructed instance reports no active sensors.
        /// </summary>
        private List<AlarmTypeEnum> _activeAlarmSensors = new List<AlarmTypeEnum>();
        private List<string> _sendToEmailAddresses = new List<string>();
        /// <summary>
        /// These defaults stay in place unless Parse finds a "SmtpSettings" object that converts
        /// without error.
        /// </summary>
        private SmtpSettings _smtpSettings = new SmtpSettings();
        private bool _enableEmailNotifications;
        private bool _enableDailyNotifications;
        /// <summary>
        /// The {sensor} placeholder is kept literally in the default subject, and a subject read
        /// from JSON replaces the whole string.
        /// </summary>
        private string _emailSubject = "A {sensor} Alarm was Triggered";
        private string _emailBody = "This is an automated message from the concierge.\r\n" +
                                    "A {sensor} Alarm was triggered in {plot} at {time} on the {date}.";
        #endregion

        #region Properties
        /// <summary>Determines if alarm control is enabled on this environment.</summary>
        public bool EnableAlarmControl
        {
            get { return _enableAlarmControl; }
            set { _enableAlarmControl = value; }
        }
        /// <summary>Determines if the alarm panel is to play an alarm sound when triggered.</summary>
        public bool EnableAlarmSound
        {
            get { return _enableAlarmSound; }
            set { _enableAlarmSound = value; }
        }
        /// <summary>
        /// The setter swaps the whole list, so anyone holding the previous list no longer sees
        /// changes made through this property.
        /// </summary>
        public List<AlarmTypeEnum> ActiveAlarmSensors
        {
            get { return _activeAlarmSensors; }
            set { _activeAlarmSensors = value; }
        }
        /// <summary>Gets the email settings provided by the settings file.</summary>
        public SmtpSettings SmtpSettings
        {
            get { return _smtpSettings; }
            set { _smtpSettings = value; }
        }
        public bool EnableEmailNotifications
        {
            get { return _enableEmailNotifications; }
            set { _enableEmailNotifications = value; }
        }
        public bool EnableDailyNotifications
        {
            get { return _enableDailyNotifications; }
            set { _enableDailyNotifications = value; }
        }
        public List<string> SendToEmailAddresses
        {
            get { return _sendToEmailAddresses; }
            set { _sendToEmailAddresses = value; }
        }

        public string EmailSubject
        {
            get { return _emailSubject; }
            set { _emailSubject = value; }
        }
        public string EmailBody
        {
            get { return _emailBody; }
            set { _emailBody = value; }
        }
        #endregion
        
        /// <summary>Parses the alarm settings from the provided json.</summary>
        public static AlarmControl Parse(string json)
        {
            AlarmControl settings = new AlarmControl();
            // Text that is not a JSON object makes JObject.Parse throw, and the exception leaves
            // Parse uncaught, so the caller must handle it.
            JObject jObj = JObject.Parse(json);
            if (jObj != null)
            {
                // Without an "AlarmSettings" section every property keeps its field default, so
                // ActiveAlarmSensors stays empty. For example "{}" gives no sensors, while
                // {"AlarmSettings":{}} gives every sensor type except Unknown and All.
                JToken section = jObj["AlarmSettings"];
                if (section != null)
                {
                    //Default the active alarm sensors to all
                    foreach (string alarm in System.Enum.GetNames(typeof(AlarmTypeEnum)))     
                    {
                        // Each enum name is turned back into its value, and Unknown and All are
                        // skipped, so the default list holds only concrete sensor types.
                        AlarmTypeEnum alarmEnum = (AlarmTypeEnum)System.Enum.Parse(typeof(AlarmTypeEnum), alarm);

                        if (alarmEnum != AlarmTypeEnum.Unknown && alarmEnum != AlarmTypeEnum.All)
                            settings.ActiveAlarmSensors.Add(alarmEnum);
                    }

                    JToken enableAlarmControl = section["EnableAlarmControl"];
                    if (enableAlarmControl != null)
                    {
                        // Only a real JSON boolean is taken; a string such as "true" or a number
                        // leaves the default false.
                        if (enableAlarmControl.Type == JTokenType.Boolean)
                            settings.EnableAlarmControl = (bool)enableAlarmControl;
                    }
                    JToken enableAlarmSound = section["EnableAlarmSound"];
                    if (enableAlarmSound != null)
                    {
                        if (enableAlarmSound.Type == JTokenType.Boolean)
                            settings.EnableAlarmSound = (bool)enableAlarmSound;
                    }
                    JToken enableEmailNotifications = section["EnableEmailNotifications"];
                    if (enableEmailNotifications != null)
                    {
                        if (enableEmailNotifications.Type == JTokenType.Boolean)
                            settings.EnableEmailNotifications = (bool)enableEmailNotifications;
                    }

                    JToken sendToEmailAddresses = section["SendToEmailAddresses"];
                    if (sendToEmailAddresses != null)
                    {
                        if (sendToEmailAddresses.Type == JTokenType.Array)
                        {
                            // If the conversion throws, the exception is swallowed and the
                            // earlier, empty address list is kept.
                            try { settings.SendToEmailAddresses = sendToEmailAddresses.ToObject<List<string>>(); }
                            catch { }
                        }
                    }
                    JToken activeAlarmSensors = section["ActiveAlarmSensors"];
                    if (activeAlarmSensors != null)
                    {
                        if (activeAlarmSensors.Type == JTokenType.Array)
                        {
                            // Replaces the all-sensors default with exactly the listed types, so
                            // an empty array turns every sensor off. If the conversion throws, the
                            // all-sensors default stays.
                            try { settings.ActiveAlarmSensors = activeAlarmSensors.ToObject<List<AlarmTypeEnum>>(); }
                            catch { }
                        }
                    }
                    JToken smtpSettings = section["SmtpSettings"];
                    if (smtpSettings != null)
                    {
                        if (smtpSettings.Type == JTokenType.Object)
                        {
                            // The whole SmtpSettings object is replaced by the converted one, so
                            // fields absent from the JSON take the defaults SmtpSettings itself
                            // gives rather than earlier values.
                            try { settings.SmtpSettings = smtpSettings.ToObject<SmtpSettings>(); }
                            catch {}
                        }
                    }
                    JToken enableDailyNotifications = section["EnableDailyNotifications"];
                    if (enableDailyNotifications != null)
                    {
                        if (enableDailyNotifications.Type == JTokenType.Boolean)
                            settings.EnableDailyNotifications = (bool)enableDailyNotifications;
                    }

                    //Email Template
                    JToken emailSubject = section["EmailSubject"];
                    if (emailSubject != null)
                    {
                        // Only a JSON string replaces the template; a JSON null or any other type
                        // keeps the built-in subject.
                        if (emailSubject.Type == JTokenType.String)
                            settings.EmailSubject = (string)emailSubject;
                    }
                    JToken emailBody = section["EmailBody"];
                    if (emailBody != null)
                    {
                        if (emailBody.Type == JTokenType.String)
                            settings.EmailBody = (string)emailBody;
                    }
                }
            }
            return settings;
        }
    }
}

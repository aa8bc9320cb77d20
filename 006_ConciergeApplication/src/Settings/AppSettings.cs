/*
 * Keeps the one shared configuration in memory and moves it to and from a settings file in a fixed
 * folder under the common application data directory. Save serializes Config to JSON, encrypts it
 * through CredentialChecker and writes it, then raises the configuration's own SettingsSaved event
 * and after it the static one. Load reads and decrypts the file into a new AppConfig, one section
 * parser at a time. It falls back to Save when the file is absent or holds the marker text "init".
 * Errors in both paths are shown in a modal dialog instead of being thrown.
 */
using Newtonsoft.Json;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using ConciergeDeskPhone;
using NorviVia;
using VelraVia.MessageBox;
using SoltedexLicense;

namespace ConciergeApplication.Settings
{
    public static class AppSettings
    {
        #region Static private field
        private static string m_sConfigFileName = string.Format("AppSettings.orcsettings");
        private static AppConfig m_oConfig = new AppConfig();
        #endregion
        /// <summary>
        /// Set while a write is in progress. Save polls it every 100 ms before writing and clears
        /// it after both success and failure.
        /// </summary>
        internal static bool IsSaving = false;
        /// <summary>Raised after every save; it outlives the AppConfig that Load replaces.</summary>
        public static event EventHandler<AppConfig> SettingsSaved;

        #region Static public properties
        public static AppConfig Config
        {
            get { return m_oConfig; }
            set { m_oConfig = value; }
        }
        #endregion

        #region Static private properties
        private static string Directory
        {
            // The path ends in a slash so that Save and Load can append a file name directly.
            get { return string.Format("{0}/Soltedex/{1}/Settings/", Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "ORC-CON1"); }
        }

        private static string Username
        {
            get
            {
                return Environment.GetEnvironmentVariable("USERNAME");
            }
        }

        private static string UserDomain
        {
            get
            {
                return Environment.GetEnvironmentVariable("USERDOMAIN");
            }
        }
        #endregion

        #region Methods public
        public static async Task Save(string fileName = null, string contents = null)
        {
            // A null, empty or whitespace-only name falls back to the default settings file.
            if (string.IsNullOrEmpty(fileName) || string.IsNullOrWhiteSpace(fileName))
                fileName = AppSettings.m_sConfigFileName;
            try
            {
                // CreateDirectory does nothing when the folder already exists, so calling it
                // whenever the file is missing makes a first save possible.
                if (File.Exists(Directory + fileName) == false)
                {
                    System.IO.Directory.CreateDirectory(Directory);
                }

                while (IsSaving)
                {
                    await Task.Delay(100);
                }
                
                using (StreamWriter swWriter = File.CreateText(Directory + fileName))
                {
                    IsSaving = true;
                    string json = JsonConvert.SerializeObject(Config);
                    // Text passed in contents is written exactly as given, without encryption;
                    // otherwise the serialized Config is encrypted first.
                    string data = contents ?? CredentialChecker.EncryptString(json);
                    await swWriter.WriteAsync(data);
                    swWriter.Close();
                }
                // If the write throws, the catch below clears IsSaving, so later saves still run.
                IsSaving = false;
                // The instance event reaches only handlers attached to the current Config. The
                // static event follows, with Config as both sender and argument.
                Config.OnSave(Config);
                SettingsSaved?.Invoke(Config, Config);
            }
            catch (Exception ex)
            {
                IsSaving = false;
                ShowSettingsError("Save Settings - Error", ex);
            }
        }

        /// <summary>Attempts to load the settings from the encrypted settings file.</summary>
        public static async Task Load(string fileName = null)
        {
            try
            {
                // A missing file is handled like a first run: Save writes the current, default
                // Config and Load returns.
                if (File.Exists(Directory + AppSettings.m_sConfigFileName))
                {
                    string content = string.Empty;
                    using (StreamReader srReader = File.OpenText(Directory + AppSettings.m_sConfigFileName))
                    {
                        content = await srReader.ReadToEndAsync();
                        srReader.Close();
                    }
                    // The marker "init" is compared with the raw file text before any decryption,
                    // and such a file is overwritten with the current settings.
                    if (!String.IsNullOrEmpty(content) && content == "init")
                    {
                        await Save();
                        return;
                    }
                    else
                    {
                        // If decryption or JSON parsing throws, the catch below shows the message
                        // and Config keeps its previous value.
                        var json = JsonConvert.DeserializeObject(CredentialChecker.DecryptToString(content));
                        if (json != null)
                        {
                            // Config is replaced before the sections are parsed, so if a parser
                            // throws, Config remains a fresh default instance holding only the
                            // sections set so far. Each parser gets the whole document and picks
                            // out its own section.
                            m_oConfig = new AppConfig();

                            m_oConfig.Layout = Layout.Parse(json.ToString());
                            m_oConfig.Credentials = Credentials.Parse(json.ToString());
                            m_oConfig.Audio = Audio.Parse(json.ToString());
                            m_oConfig.AlarmSettings = AlarmControl.Parse(json.ToString());
                            m_oConfig.DeskPhoneSettings = DeskPhoneSettings.Parse(json.ToString());
                            m_oConfig.SipPhoneSettings = SipSettings.Parse(json.ToString());
                            m_oConfig.ConnectionStrings = ConnectionStrings.Parse(json.ToString());

                            return;
                        }
                    }
                    
                }
                else
                {
                    await Save();
                    return;
                }
                // Reached only when the decrypted text deserializes to null; the dialog is
                // followed by process exit.
                ThrowMissingSettings();
            }
            catch (Exception ex)
            {
                ShowSettingsError("Load Settings - Error", ex);
            }
        }

        private static bool IsBase64String(this string s)
        {
            s = s.Trim();
            return (s.Length % 4 == 0) && System.Text.RegularExpressions.Regex.IsMatch(s, @"^[a-zA-Z0-9\+/]*={0,3}$", System.Text.RegularExpressions.RegexOptions.None);

        }

        private static void ShowSettingsError(string title, Exception ex)
        {
            // The dialog shows the exception message, with the inner exception's text on a second
            // line that is empty when there is no inner exception.
            SoltedexMessageBoxV2 msg = new SoltedexMessageBoxV2(title, string.Format("{0}\r\n{1}", ex.Message, ex.InnerException?.ToString()), MessageBoxOption.OK);
            msg.ShowDialog();
        }

        private static void ThrowMissingSettings()
        {
            SoltedexMessageBoxV2 msg = new SoltedexMessageBoxV2("Settings - Error", "The settings file for this application is missing or corrupted. The application cannot continue.", MessageBoxOption.OK);
            msg.ShowDialog();
            Environment.Exit(0);
        }
        private static void ThrowInvalidSettings()
        {
            SoltedexMessageBoxV2 msg = new SoltedexMessageBoxV2("Settings - Error", "The loaded settings file for this application does not belong to this device. It was imported from an external source and is invalid.", MessageBoxOption.OK);
            msg.ShowDialog();
            Environment.Exit(0);
        }
        #endregion
    }
}

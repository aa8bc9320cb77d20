/*
 * Round-trips the desk application's settings through the encrypted settings file. The first test
 * sets a value in each section of the static AppSettings.Config, saves, replaces Config and loads
 * it again. The second test writes the contents "init" and checks that Load rewrites the file with
 * a default configuration.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using ConciergeApplication.Settings;
using ConciergeDeskPhone;
using Newtonsoft.Json.Linq;
using SoltedexLicense;
using Xunit;

namespace Concierge.Tests.ConciergeApplication
{
    /// <summary>
    /// Tests in one xUnit collection run one after another, so the two tests never write the same
    /// file at once.
    /// </summary>
    [Collection("Settings file")]
    public class AppSettingsTests
    {
        private static readonly string SettingsFile = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Soltedex", "ORC-CON1", "Settings", "AppSettings.orcsettings");

        [Fact]
        public async Task Save_ThenLoad_ReadsEverySectionBack()
        {
            AppSettings.Config = new AppConfig();
            AppSettings.Config.Credentials.AdminPassword = "desk-admin";
            AppSettings.Config.Layout.DirectoryDisplay = 5;
            AppSettings.Config.ConnectionStrings.GlobalConnectionString = "Data Source=127.0.0.1,1433;User ID=sa;Password=concierge";
            AppSettings.Config.SipPhoneSettings.DisplayName = "Front Desk";
            AppSettings.Config.AlarmSettings.EnableAlarmControl = true;
            AppSettings.Config.DeskPhoneSettings.HandsetType = DeskPhoneType.YealinkVideoPhone;
            await AppSettings.Save();
            // The password must not appear in the saved text; the second test decrypts this same
            // file with CredentialChecker.DecryptToString.
            Assert.DoesNotContain("desk-admin", File.ReadAllText(SettingsFile));

            // A fresh AppConfig ensures every value asserted below came from the file and not from
            // memory.
            AppSettings.Config = new AppConfig();
            await AppSettings.Load();

            Assert.Equal("desk-admin", AppSettings.Config.Credentials.AdminPassword);
            Assert.Equal(5, AppSettings.Config.Layout.DirectoryDisplay);
            Assert.Equal("Data Source=127.0.0.1,1433;User ID=sa;Password=concierge", AppSettings.Config.ConnectionStrings.GlobalConnectionString);
            Assert.Equal("Front Desk", AppSettings.Config.SipPhoneSettings.DisplayName);
            Assert.True(AppSettings.Config.AlarmSettings.EnableAlarmControl);
            Assert.Equal(DeskPhoneType.YealinkVideoPhone, AppSettings.Config.DeskPhoneSettings.HandsetType);
        }

        [Fact]
        public async Task Load_ReplacesAnInitFileWithTheDefaults()
        {
            await AppSettings.Save(contents: "init");
            AppSettings.Config = new AppConfig();

            await AppSettings.Load();

            // After Load, the file holds the encrypted JSON of a new AppConfig, so its password
            // matches the default one.
            JObject saved = JObject.Parse(CredentialChecker.DecryptToString(File.ReadAllText(SettingsFile)));
            Assert.Equal(new AppConfig().Credentials.AdminPassword, (string)saved["Credentials"]["AdminPassword"]);
            Assert.NotNull(saved["ConnectionStrings"]);
        }
    }
}

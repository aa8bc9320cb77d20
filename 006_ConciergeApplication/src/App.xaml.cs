/*
 * Starts the WPF application: it shows a splash screen labelled from the app ID and product
 * version, loads settings, disables AC standby, refuses to run a second instance, checks the
 * database connection, then builds and initialises the main UI while advancing the splash progress
 * bar. The connection check drives a repair loop of message boxes, calling itself again until a
 * connection succeeds or the user declines, and saves settings only after success. Failures while
 * building the UI are shown, logged and end the application. The splash field is created first in
 * OnStartup and is closed there or by Main_Loaded.
 */
using System;
using System.Data;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;

namespace ConciergeApplication
{
    using ConciergeDatabase.v2;
    using VelraVia;
    using VelraVia.MessageBox;
    using System.Data.SqlClient;
    using System.IO.Compression;
    using System.Net.NetworkInformation;

    /// <summary>
    /// Interaction logic for App.xaml
    /// </summary>
    public partial class App : Application
    {
        SoltedexLoadingMessageBox loadingDb;
        const int MINIMUM_SPLASH_TIME = 1500;
        /// <summary>
        /// Assigned at the very start of OnStartup, so every later progress update and Main_Loaded
        /// can rely on it being set.
        /// </summary>
        LoadingScreen splash;

        /// <summary>
        /// Treats the build as debug only when exactly one DebuggableAttribute is present with both
        /// the JIT optimizer disabled and tracking enabled; with no attribute it returns false.
        /// </summary>
        private static bool IsDebug()
        {
            object[] customAttributes = System.Reflection.Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(System.Diagnostics.DebuggableAttribute), false);
            if (customAttributes != null && customAttributes.Length == 1)
            {
                System.Diagnostics.DebuggableAttribute attribute = customAttributes[0] as System.Diagnostics.DebuggableAttribute;
                return attribute.IsJITOptimizerDisabled && attribute.IsJITTrackingEnabled;
            }

            return false;
        }

        protected override async void OnStartup(StartupEventArgs e)
        {
            string versioninfo = FileVersionInfo.GetVersionInfo(System.Reflection.Assembly.GetExecutingAssembly().Location).ProductVersion;
            // Only the text before the first 'v' is used as the label, so an ID of "Conciergev2"
            // gives "Concierge"; an ID with no 'v' is used whole.
            string[] appIdParts = ConciergeApplication.Properties.Settings.Default.AppID.Split('v');
            // Debug builds show the version after " b" and pass true to the splash; other builds
            // use " v" and false.
            if (IsDebug())
            {
                this.splash = new LoadingScreen(appIdParts[0] + " b" + versioninfo, "", true);
            }
            else
            {
                this.splash = new LoadingScreen(appIdParts[0] + " v" + versioninfo, "", false);
            }
           
            this.splash.Show();

            this.splash.SetProgressBar(5, "Loading Settings");
            // Must finish before CheckConnectionString, which reads the connection string from the
            // loaded config.
            await Settings.AppSettings.Load();
            // Sets the AC standby timeout to 0, meaning never sleep; it runs before the
            // single-instance check, so a duplicate launch still applies it.
            Process.Start("powercfg", "/x -standby-timeout-ac 0");
            Process proc = Process.GetCurrentProcess();
            // Matches by process name only and includes this process, so a count above one means
            // another copy is running.
            int count = Process.GetProcesses().
                Where(p => p.ProcessName == proc.ProcessName).Count();

            if (count > 1)
            {
                var message = new VelraVia.MessageBox.SoltedexMessageBoxV2("Concierge Start-up", "There is already an instance of this application running...", MessageBoxOption.Ok, 0.8);
                message.Topmost = true;
                message.ShowDialog();
                // Returning after Shutdown stops the rest of startup; base.OnStartup is not
                // reached on this path.
                App.Current.Shutdown();
                return;
            }
            this.splash.SetProgressBar(10, "Checking Database");

            // A declined prompt has already requested shutdown, so no UI is built.
            if (await CheckConnectionString() != ConciergeDatabase.v2.Global.Status.Ok)
            {
                return;
            }
            this.splash.SetProgressBar(35, "Database Success");
            try
            {

                this.splash.SetProgressBar(40, "Loading UI");
                var ui = new ConciergeUI();                
                this.splash.SetProgressBar(65, "Loading Objects");

                // Exceptions from the UI constructor or from Init land in the catch below, which
                // logs them and shuts down.
                await ui.Init();

                this.splash.SetProgressBar(85, "Loading Stored Content");


                // Nothing runs between the 85 and 100 steps, so the bar jumps straight to complete
                // before the splash closes.
                this.splash.SetProgressBar(100, "");
                this.splash.Close();

            }
            catch (Exception ex)
            {
                var message = new VelraVia.MessageBox.SoltedexMessageBoxV2("Unhandled Exception", $"Error: {ex.Message}\r\nPlease see log file for more information.", MessageBoxOption.Ok, 0.8);
                message.ShowDialog();
                VelraVia.Helpers.DebugErrorsToLogFile(System.Reflection.Assembly.GetExecutingAssembly(), ex);
                // Shutdown only requests exit, so control still falls through to base.OnStartup.
                Application.Current.Shutdown();
            }
            base.OnStartup(e);
        }

        private void Main_Loaded(object sender, RoutedEventArgs e)
        {
            // Invoke runs the close on the UI thread that owns the splash window.
            this.Dispatcher.Invoke(() =>
            {
                this.splash.Close();
            });
        }

        /// <summary>
        /// Returns the status of the last connection attempt, so a retry with an edited string
        /// that succeeds gives Ok. Declining a prompt requests shutdown and returns Error.
        /// </summary>
        public async Task<ConciergeDatabase.v2.Global.Status> CheckConnectionString()
        {
            // The stored string is parsed by SqlConnectionStringBuilder first; a malformed string
            // counts as a failed connection, so the user is offered to fix it.
            ConciergeDatabase.v2.Global.Status status;
            try
            {
                status = await ConciergeDatabase.v2.Global.SetConnectionString(new System.Data.SqlClient.SqlConnectionStringBuilder(Settings.AppSettings.Config.ConnectionStrings.GlobalConnectionString).ConnectionString);
            }
            catch (ArgumentException)
            {
                status = ConciergeDatabase.v2.Global.Status.ConnectionError;
            }
            if (status != ConciergeDatabase.v2.Global.Status.Ok)
            {
                // The message shows both the numeric status and its enum description, e.g. "Error
                // Code: 3 - ..." for a status whose value is 3.
                new VelraVia.MessageBox.SoltedexMessageBoxV2("Concierge Database Error", $"There was an error connecting the database, please ensure the SQL Connection String is correct and try again. If connecting to a remote database, please confirm that the instance of SQL Server is running and that firewall rules have been configured. Error Code: {(int)status} - {VelraVia.Helpers.GetEnumDescription(status)}", MessageBoxOption.Ok, 0.8).ShowDialog();
                var askModify = new VelraVia.MessageBox.SoltedexMessageBoxV2("Modify Connection String", "Modify Connection String", "Would you like to modify the database connection string for this application? This should be only completed by a commissioning or Soltedex engineer.", MessageBoxOption.YesNo, 0.8);
                askModify.ShowDialog();
                // DialogResult is a nullable bool, so closing the box without answering counts the
                // same as No.
                if (askModify.DialogResult != true)
                {
                    App.Current.Shutdown();
                    return ConciergeDatabase.v2.Global.Status.Error;
                }                
                var askLocal = new VelraVia.MessageBox.SoltedexMessageBoxV2("Local Connection String", "Would you like to use a local connection?", MessageBoxOption.YesNo, 0.8);
                askLocal.ShowDialog();
                if (askLocal.DialogResult == true)
                {
                    // Choosing local resets the string to the default from a fresh
                    // ConnectionStrings instance, then falls through to the retry below.
                    Settings.AppSettings.Config.ConnectionStrings.GlobalConnectionString = new Settings.ConnectionStrings().GlobalConnectionString;                   
                }
                else
                {
                    var askRemote = new VelraVia.MessageBox.SoltedexMessageBoxV2("Remote Connection String", "Would you like to use a remote connection?", MessageBoxOption.YesNo, 0.8);
                    askRemote.ShowDialog();
                    if (askRemote.DialogResult != true)
                    {
                        App.Current.Shutdown();
                        return ConciergeDatabase.v2.Global.Status.Error;
                    }
                    var connection = new VelraVia.ConnectionStringWindow();
                    connection.ShowDialog();
                    // If the window is cancelled, the unchanged string is retried below, which
                    // fails again and repeats the prompts.
                    if (connection.DialogResult == true)
                    {
                        Settings.AppSettings.Config.ConnectionStrings.GlobalConnectionString = connection.ConnectionString.ToString();
                        // Recursive retry: if the new string still fails, the user is taken
                        // through the same prompts again, and settings are saved only once a check
                        // succeeds. Its result is the result of this check.
                        status = await CheckConnectionString();
                        if (status == ConciergeDatabase.v2.Global.Status.Ok)
                        {
                            await Settings.AppSettings.Save();
                        }
                        return status;
                    }
                }

                // Try again to see if the configured connection string works.
                status = await CheckConnectionString();
                if (status == ConciergeDatabase.v2.Global.Status.Ok)
                {
                    await Settings.AppSettings.Save();
                }
            }
            // An Ok result on the first attempt returns without saving, since the stored string
            // was not changed.
            return status;
        }

    }
}

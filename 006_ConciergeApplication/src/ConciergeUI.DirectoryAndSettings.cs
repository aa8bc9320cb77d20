/*
 * Builds the resident directory list from cached or freshly loaded resident data and wires each
 * row's call, message, elevator and door buttons to handlers. The elevator and door handlers log
 * the request and then send it over the network to the address stored for that row. The rest is
 * settings and navigation: password-gated tab changes, dialogs for SIP, directory display,
 * elevator, alarm and management windows, and starting or restarting the softphone. Shared state
 * lives in ConciergeStateManager (resident data, a lookup by plot number, row views) and in
 * AppSettings.Config, which the dialogs change and AppSettings.Save persists. After display or
 * elevator settings change, the directory, messaging and room-control lists are rebuilt from the
 * cached data.
 */
using ConciergeApplication.Settings;
using ConciergeApplication.Windows;
using ConciergeDatabase.v2.Directory;
using ConciergeDatabase.v2.Events;
using ConciergeDeskPhone;
using ObviFen;
using SoltedexLicense;
using NorviVia;
using VelraVia;
using VelraVia.MessageBox;
using Ozeki.Media;
using Ozeki.VoIP;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using ConciergePbx;

namespace ConciergeApplication
{
    /// <summary>
    /// Interaction logic for ConciergeUI.xaml
    /// </summary>
    public partial class ConciergeUI : Window
    {
        /// <summary>
        /// Loads the directory.
        /// </summary>
        /// <param name="forceUpdate">if set to <c>true</c> [force update].</param>
        public async Task LoadDirectory(bool forceUpdate)
        {
            
            // Resident data is fetched only when the cache is null or empty or the caller forces
            // it. Otherwise the cached list is reused, so a display-setting change can rebuild the
            // rows without reloading.
            if ((ConciergeStateManager.ResidentData == null) || (ConciergeStateManager.ResidentData.Count == 0) || forceUpdate)
            {
                ConciergeStateManager.ResidentData = await DirectoryManager.ListResidentData();
            }


            // The lookup and view list are replaced on every call, so rows from an earlier load
            // never linger. Both stay empty when no resident data is available.
            ConciergeStateManager.ResidentLookup = new Dictionary<string, Dictionary<string, string>>();
            ConciergeStateManager.DirectoryViewList = new List<DirectoryResidentView>();




            // When resident data is null the directory list box is left as it was, because
            // clearing it happens inside this block.
            if (ConciergeStateManager.ResidentData != null)
            {
               // The desk phone's phone book is refreshed from the same data. A push to the
               // handset is forced only when a desk phone object exists, its settings are present
               // and enabled, and the handset type is one of the two listed types.
               ConciergeDeskPhone.Directory.UpdatePhoneBook(ConciergeStateManager.ResidentData);
                if(yealink != null && AppSettings.Config.DeskPhoneSettings != null && AppSettings.Config.DeskPhoneSettings.IsEnabled)
                { 
                    if(AppSettings.Config.DeskPhoneSettings.HandsetType == DeskPhoneType.YealinkT4x || AppSettings.Config.DeskPhoneSettings.HandsetType == DeskPhoneType.YealinkT19)
                    {
                        // The handset's address, username and password all come from the desk
                        // phone settings.
                        yealink.ForceUpdatePhoneBook(AppSettings.Config.DeskPhoneSettings.HandsetType, AppSettings.Config.DeskPhoneSettings.IpAddress, new NetworkCredential(AppSettings.Config.DeskPhoneSettings.Username, AppSettings.Config.DeskPhoneSettings.Password));
                    }
                }

                lbDirectory.Items.Clear();
                ConciergeStateManager.DirectoryViewList.Clear();

                // DirectoryDisplay is read as a bit mask; on a little-endian machine BitArray
                // index 0 is the lowest bit of the value. Bit 0 is room, bit 1 floor, bit 2
                // building, bit 3 site, and bit 4 the plot number for door entry rows. Example: a
                // value of 3 sets bits 0 and 1, so only floor and room are joined.
                BitArray bits = new BitArray(BitConverter.GetBytes((short)AppSettings.Config.Layout.DirectoryDisplay).ToArray());

                for (int i = 0; i < ConciergeStateManager.ResidentData.Count; i++)
                {

                    // Each row gets a fresh builder, and the try makes any exception while
                    // building a row drop only that row before the loop moves on.
                    StringBuilder stringBuilder = new StringBuilder();
                    try
                    {
                        // Parts are joined from most significant to least, with the site as one
                        // digit and the others padded to two. Example: site 1, building 2, floor
                        // 3, room 4 with bits 0 to 3 set gives "1020304".
                        if (bits.Get(3)) { stringBuilder.Append(ConciergeStateManager.ResidentData[i]._room.SiteNumber.ToString("0")); }
                        if (bits.Get(2)) { stringBuilder.Append(ConciergeStateManager.ResidentData[i]._room.BuildingNumber.ToString("00")); }
                        if (bits.Get(1)) { stringBuilder.Append(ConciergeStateManager.ResidentData[i]._room.FloorNumber.ToString("00")); }
                        if (bits.Get(0)) { stringBuilder.Append(ConciergeStateManager.ResidentData[i]._room.RoomNumber.ToString("00")); }

                        string itemNumber = "";

                        // For residents the joined digits are parsed as Int64, so leading zeros
                        // fall away: site 0, building 2, floor 3, room 4 gives "0020304", shown as
                        // "20304". If bits 0 to 3 are all clear the string is empty, the parse
                        // throws and the catch drops the row.
                        if (ConciergeStateManager.ResidentData[i]._group.Groups == "Residents")
                        {
                            itemNumber = Convert.ToInt64(stringBuilder.ToString()).ToString();
                        }
                        else if (ConciergeStateManager.ResidentData[i]._group.Groups == "Door Entry")
                        {
                            // Door entry rows show their plot number only when bit 4 is set;
                            // otherwise their number stays empty.
                            if (bits.Get(4))
                            {
                                itemNumber = ConciergeStateManager.ResidentData[i]._room.PlotNumber.ToString();
                            }
                        }
                        else
                        {
                            // Rows in any other group are numbered by their SIP extension.
                            itemNumber = ConciergeStateManager.ResidentData[i]._network.SipExtention.ToString();
                        }


                        string[] resident = { itemNumber, ConciergeStateManager.ResidentData[i]._resident.Firstname, ConciergeStateManager.ResidentData[i]._resident.Surname };

                        // The lookup is keyed by plot number as text. When several rows share a
                        // plot, only the first row's names are kept.
                        if (!ConciergeStateManager.ResidentLookup.ContainsKey(ConciergeStateManager.ResidentData[i]._room.PlotNumber.ToString()))
                        {
                            ConciergeStateManager.ResidentLookup.Add(ConciergeStateManager.ResidentData[i]._room.PlotNumber.ToString(), new Dictionary<string, string>() { { "FirstName", ConciergeStateManager.ResidentData[i]._resident.Firstname }, { "Surname", ConciergeStateManager.ResidentData[i]._resident.Surname } });
                        }

                        // The row view is given the full resident data. The handlers below read a
                        // ResidentData back from the clicked button's Tag.
                        DirectoryResidentView directoryResidentView = new DirectoryResidentView(resident[0], resident[1], resident[2], ConciergeStateManager.ResidentData[i]) { storedData = ConciergeStateManager.ResidentData[i] };
                        directoryResidentView.ButtonCall.Click += new RoutedEventHandler(this.DirectoryButtonCall_Click);
                        directoryResidentView.ButtonMessage.Click += new RoutedEventHandler(this.DirectoryButtonMessage_Click);
                        directoryResidentView.ButtonElevator.Click += new RoutedEventHandler(this.DirectoryButtonElevator_Click);
                        directoryResidentView.ButtonOpenDoor.Click += new RoutedEventHandler(this.DirectoryButtonOpenDoor_Click);
                        // Every row built without error joins DirectoryViewList, which the
                        // away-mode toggle walks, even rows that are never shown in the list box.
                        ConciergeStateManager.DirectoryViewList.Add(directoryResidentView);

                        // Button visibility follows the group. Residents can call and message, and
                        // can call the elevator when elevator control is on. Door entry rows can
                        // only call and open the door. Other groups can only call, and their
                        // monitor status starts as Unknown.
                        if (ConciergeStateManager.ResidentData[i]._group.Groups == "Residents")
                        {
                            directoryResidentView.HideOpenDoorButton();
                            if (!AppSettings.Config.Layout.EnableElevatorControl)
                            {
                                directoryResidentView.HideElevatorButton();
                            }
                        }
                        else if (ConciergeStateManager.ResidentData[i]._group.Groups == "Door Entry")
                        {
                            directoryResidentView.ShowOpenDoorButton();
                            directoryResidentView.HideMessageButton();
                            directoryResidentView.HideElevatorButton();
                        }
                        else
                        {
                            directoryResidentView.MonitorStatus = DirectoryResidentView.MonitorStatusType.Unknown;
                            directoryResidentView.HideMessageButton();
                            directoryResidentView.HideElevatorButton();
                            directoryResidentView.HideOpenDoorButton();
                        }

                        // The checkbox and single-selection controls are hidden on every row of
                        // this list.
                        directoryResidentView.HideCheckbox();
                        directoryResidentView.HideSingleSelection();




                        // Non-master rows stay in the view list and the lookup but are not
                        // displayed.
                        if (ConciergeStateManager.ResidentData[i]._room.IsMaster)
                        {
                            lbDirectory.Items.Add(directoryResidentView);
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// Logs a door-open request against the resident's plot number, sends the open command to
        /// the row's stored IP address, and reports the reply in a dialog.
        /// </summary>
        private async void DirectoryButtonOpenDoor_Click(object sender, RoutedEventArgs e)
        {
            object tagInfo = ((Button)sender).Tag;
            // Clicks on a button whose Tag is not a ResidentData do nothing.
            if (tagInfo != null && tagInfo is ResidentData data)
            {
                string ipString = data._network.IpAddress;

                string[] ip = ipString.Split('.');
                List<byte> ipB = new List<byte>();
                foreach (string segment in ip)
                {
                    ipB.Add(Convert.ToByte(segment));
                }

                // The event is written before the command is sent, so the request is recorded
                // whether or not the door answers.
                var log = await EventLogManager.InsertEventLog(EventType.Information, TransmissionDirection.Outbound, SeverityLevel.Normal, "Concierge", data._room.PlotNumber.ToString(), $"Concierge has requested to open the door to {data._resident.Firstname} {data._resident.Surname}", $"Concierge has requested to open the door to {data._resident.Firstname} {data._resident.Surname}");

                // The command is awaited, so the UI stays responsive while the panel replies; the
                // reply text decides which dialog follows.
                string result = await new DnakeCommands().OpenV972FrontPanel(ipString, new NetworkCredential("admin", "<door-panel-password>"));

                // Only a reply of exactly "OK" counts as success. A reply starting with "Error" is
                // appended to the error message. Anything else, null included, shows the
                // connection-failure dialog.
                if(result == "OK")
                {
                    new SoltedexMessageBoxV2("Door Opened", $"{data._resident.Firstname} {data._resident.Surname} is now open.", MessageBoxOption.Okay, 0.8).ShowDialog();
                }
                else if(result != null && result.StartsWith("Error"))
                {
                    new SoltedexMessageBoxV2("Door Open Request Error", "An error occurred while attempting to open selected door entry. \n\r" + result, MessageBoxOption.Okay, 0.8).ShowDialog();
                }
                else
                {
                    new SoltedexMessageBoxV2("Door Open Request Failed", "A connection could not be made to request the door to the elevator console.", MessageBoxOption.Okay, 0.8).ShowDialog();
                }
  
            }
        }

        /// <summary>
        /// Handles the DirectoryButtonElevator_Click event of the ConciergeUI control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="RoutedEventArgs"/> instance containing the event data.</param>
        private async void DirectoryButtonElevator_Click(object sender, RoutedEventArgs e)
        {
            // Reads the ResidentData from the clicked button's Tag and ignores clicks that have
            // none.
            object tagInfo = ((Button)sender).Tag;
            if (tagInfo != null && tagInfo is ResidentData data)
            {
                string[] ip = data._network.IpAddress.Split('.');
                List<byte> ipB = new List<byte>();
                foreach (string segment in ip)
                {
                    ipB.Add(Convert.ToByte(segment));
                }

                // The request carries this machine's local IP address plus the new log entry's id.
                // The log entry must therefore be written before the command is sent.
                Dictionary<string, string> values = new Dictionary<string, string>() { { "LocalIpAddress", Helpers.GetLocalIPAddress().ToString() } };
                var log = await EventLogManager.InsertEventLog(EventType.Information, TransmissionDirection.Outbound, SeverityLevel.Normal, "Concierge", data._room.PlotNumber.ToString(), "Concierge has requested elevator to ascend to floor", "Concierge has requested elevator to ascend to floor");
                values.Add("LogId", log.EventID.ToString());
                // The command goes to the room's address on the RoomControl monitor port as a
                // call-elevator request.
                Dictionary<string, string> response = await new ObviFen.RoomControl().SendRoomCommand(new IPEndPoint(new IPAddress(ipB.ToArray()), ObviFen.RoomControl.MonitorPort), ObviFen.RoomControl.ControlType.CallElevator, values, null);
               
                // Success needs a non-null reply with a RESPONSE key equal to "OK". A null reply,
                // a missing key or any other value shows the failure dialog.
                if (response != null && response.ContainsKey("RESPONSE") && response["RESPONSE"] == "OK") { new SoltedexMessageBoxV2("Elevator Requested", $"Elevator has been requested to allow access to the selected residents floor.", MessageBoxOption.Okay, 0.8).ShowDialog(); }
                else { new SoltedexMessageBoxV2("Elevator Request Failed", "A connection could not be made to request a call to the elevator console.", MessageBoxOption.Okay, 0.8).ShowDialog(); }
            }

        }

        private async void Btn7Day_Click(object sender, RoutedEventArgs e)
        {
            // Loads call logs for the method's default period; the 30-day button passes 30
            // explicitly.
            await this.LoadWeekCallLogs();
        }

        private async void Btn30Day_Click(object sender, RoutedEventArgs e)
        {
            await this.LoadWeekCallLogs(30);
        }

        private void ExpanderPanel_Expanded(object sender, RoutedEventArgs e)
        {

        }

        private void tbSearchDirectory_TextChanged(object sender, TextChangedEventArgs e)
        {
            // Hands the search box and the directory list box to SearchDirectory on every text
            // change.
            SearchDirectory((TextBox)sender, lbDirectory);
        }

        private async void btnSipSetting_Click(object sender, RoutedEventArgs e)
        {
            // Starts from a default SipSettings when none are saved. Otherwise it copies the saved
            // values, with display name "Concierge", port 15060, registration required and direct
            // calling filling in for null fields.
            SipSettings setting = new SipSettings();
            if(AppSettings.Config.SipPhoneSettings != null)
            {
                 setting = new SipSettings()
                {
                    AuthenticationId = AppSettings.Config.SipPhoneSettings?.AuthenticationId ?? string.Empty,
                    DisplayName = AppSettings.Config.SipPhoneSettings?.DisplayName ?? "Concierge",
                    DomainHost = AppSettings.Config.SipPhoneSettings?.DomainHost ?? string.Empty,
                    DomainPort = AppSettings.Config.SipPhoneSettings?.DomainPort ?? 15060,
                    RegisterPassword = AppSettings.Config.SipPhoneSettings?.RegisterPassword ?? string.Empty,
                    RegistrationRequired = AppSettings.Config.SipPhoneSettings?.RegistrationRequired ?? true,
                    UserName = AppSettings.Config.SipPhoneSettings?.UserName ?? string.Empty,
                    IsDirectCalling = AppSettings.Config.SipPhoneSettings?.IsDirectCalling ?? true
                };
            }


            // The dialog is also given the softphone's current registration status.
            SipPhoneCfgWindow cfgWindow = new SipPhoneCfgWindow(setting, softPhone.RegistrationStatus);

            // Only an OK result stores, saves and applies the edited settings; a cancelled or null
            // result changes nothing. StartSIP runs after the assignment, so it reads the new
            // values from AppSettings.Config.
            if (cfgWindow.ShowDialog().GetValueOrDefault())
            {
                AppSettings.Config.SipPhoneSettings = cfgWindow.Settings;
                await AppSettings.Save();
                StartSIP();
            }
        }

        private void btnManagDirectory_Click(object sender, RoutedEventArgs e)
        {
            ResidentWindowBasic window = new ResidentWindowBasic();
            window.ShowDialog();
        }


        private void btnAdvManagDirectory_Click(object sender, RoutedEventArgs e)
        {
            ResidentWindowV3 window = new ResidentWindowV3();
            window.ShowDialog();
        }

        private void btnManageGroups_Click(object sender, RoutedEventArgs e)
        {
            GroupsWindow window = new GroupsWindow();
            window.ShowDialog();
        }

        private void btnManageBuildings_Click(object sender, RoutedEventArgs e)
        {
            BuildingWindow window = new BuildingWindow();
            window.ShowDialog();
        }


        private async void btnChangePassword_Click(object sender, RoutedEventArgs e)
        {
            await ChangePassword();
        }

        private void btnAwayMode_Click(object sender, RoutedEventArgs e)
        {
            // The toggle's checked state switches do-not-disturb on the softphone and shows the
            // away overlay while checked.
            softPhone.DoNotDisturb(btnAwayMode.IsChecked.Value);
            gridAwayMode.Visibility = btnAwayMode.IsChecked.Value ? Visibility.Visible : Visibility.Collapsed;

            if (!btnAwayMode.IsChecked.Value)
            {
                // Leaving away mode re-enables the quick buttons on every row, hidden rows
                // included, and sets the call function back to Call.
                for (int i = 0; i < ConciergeStateManager.DirectoryViewList.Count; i++)
                { ConciergeStateManager.DirectoryViewList[i].EnableQuickButtons(); }

                callFunction = CallFunction.Call;
            }
            else
            {
                // Entering away mode disables all quick buttons and then turns the message quick
                // buttons back on, so only messaging stays available.
                for (int i = 0; i < ConciergeStateManager.DirectoryViewList.Count; i++)
                { ConciergeStateManager.DirectoryViewList[i].DisableQuickButtons(); ConciergeStateManager.DirectoryViewList[i].EnableMessageQuickButtons(); }

                callFunction = CallFunction.DoNotDistrub;
            }
        }

        private void btnCamFeeds_Click(object sender, RoutedEventArgs e)
        {
            CameraFeeds window = new CameraFeeds();
            window.ShowDialog();
        }

        private void btnCommunicationDevices_Click(object sender, RoutedEventArgs e)
        {
            new CommunicationDeviceWindow().ShowDialog();
        }

        private void btnAlarmSetup_Click(object sender, RoutedEventArgs e)
        {
            // The alarm drop-down reloads its sensors after the setup dialog closes, whatever the
            // dialog returned.
            new AlarmSetup().ShowDialog();
            alarmEventDropDown.UpdateSensors();
        }

        private void btnUdpConcierge_Click(object sender, RoutedEventArgs e)
        {
            // Announces the concierge's arrival from this machine's local IP address.
            new ObviFen.RoomControl().TheConciergeHasArrived(Helpers.GetLocalIPAddress(), 1, 100);
        }

        private async void btnManageDirectoryDisplay_Click(object sender, RoutedEventArgs e)
        {
            // Only a true result reloads anything. Passing false reuses the cached resident data,
            // so the rows are rebuilt with the new display mask without fetching again.
            bool? result = new DirectoryDisplaySettings().ShowDialog();
            if (result != null && result == true)
            {
                await LoadDirectory(false);
                await LoadDirectoryForMessaging(false);
                await LoadDirectoryForRoomControl(false);
            }
        }

        private async void btnToggleHvacControl_Checked(object sender, RoutedEventArgs e)
        {
            // The layout setting follows the toggle and is saved straight away.
            AppSettings.Config.Layout.EnableHvacControl = (bool)btnToggleHvacControl.IsChecked;
            await AppSettings.Save();
        }

        private async void btnLegacyProvision_Checked(object sender, RoutedEventArgs e)
        {
            AppSettings.Config.Layout.IsLegacyProvision = (bool)btnLegacyProvision.IsChecked;
            await AppSettings.Save();
        }

        private void btnAdminBack_Click(object sender, RoutedEventArgs e)
        {
            // Selects the tab headed "Settings". SingleOrDefault throws if two tabs share that
            // header and gives null if none has it.
            tcMenu.SelectedItem = tcMenu.Items.OfType<TabItem>().SingleOrDefault(n => n.Header.ToString() == "Settings");
        }

        private async void btnElevatorSetup_Click(object sender, RoutedEventArgs e)
        {
            // A confirmed setup rebuilds all three directory lists, because each row's elevator
            // button depends on EnableElevatorControl.
            if (new ElevatorSetup().ShowDialog().Value)
            {
                await LoadDirectory(false);
                await LoadDirectoryForMessaging(false);
                await LoadDirectoryForRoomControl(false);
            }

            // Toogles the button back to its original state if the user clicked cancel
            btnElevatorSetup.IsChecked = AppSettings.Config.Layout.EnableElevatorControl;
        }


        /// <summary>
        /// Opens a password prompt popup, compares the input password and returns true or false.
        /// </summary>
        /// <param name="password">The password.</param>
        /// <returns></returns>
        public bool GenericPasswordPopup(string[] password, string windowTitle = "Protected Area", string title = "Enter Password", string content = "Please enter password to enter this area.")
        {
            // The prompt is modal, so the method waits here until the operator closes it.
            SoltedexPasswordBoxV2 pwdBox = new SoltedexPasswordBoxV2(windowTitle, title, content, true, 0.8);
            pwdBox.ShowDialog();

            // Cancelling or closing the box returns false with no message. Only OK with an entry
            // matching one of the given passwords returns true; for example, with {settings,
            // master}, either password unlocks.
            if (pwdBox.DialogResult.HasValue)
            {
                if (pwdBox.DialogResult.Value)
                {
                    // The entered secure string is converted to text for each candidate, and it is
                    // disposed once a match is found.
                    if (password.Any(p => p == CredentialChecker.ToInsecureString(pwdBox.Password)))
                    {
                        pwdBox.Password.Dispose();
                        return true;
                    }
                    else
                    {
                        // A wrong entry shows an incorrect-password message and returns false.
                        new SoltedexMessageBoxV2("Password Incorrect", "You have entered an incorrect password.", MessageBoxOption.Okay, 0.8).ShowDialog();
                        return false;
                    }

                }
            }
            return false;
        }

        private async Task<bool> ChangePassword()
        {
            // Asks for the new administrator password twice and saves it only when both entries
            // match, returning true on success.
            SoltedexPasswordBoxV2 firstStagePwd = new SoltedexPasswordBoxV2("Password Change", "New Administrator Password", "Please provide your new administrator password.", true, 0.8);
            firstStagePwd.ShowDialog();

            // Cancelling or closing the first prompt ends the change with false and shows no
            // message.
            if (firstStagePwd.DialogResult.HasValue)
            {
                if (firstStagePwd.DialogResult.Value)
                {
                    SoltedexPasswordBoxV2 secondStagePwd = new SoltedexPasswordBoxV2("Password Change", "Confirm Password", "Please provide your new administrator password again.", true, 0.8);
                    secondStagePwd.ShowDialog();

                    // When the two entries match, the password is stored in
                    // AppSettings.Config.Credentials and saved before the success message appears.
                    if (CredentialChecker.ToInsecureString(firstStagePwd.Password) == CredentialChecker.ToInsecureString(secondStagePwd.Password))
                    {
                        AppSettings.Config.Credentials.AdminPassword = CredentialChecker.ToInsecureString(secondStagePwd.Password);
                        await AppSettings.Save();

                        firstStagePwd.Password.Dispose();
                        secondStagePwd.Password.Dispose();

                        new SoltedexMessageBoxV2("Password Change Successful", "Your administrator password has been changed successfully.", MessageBoxOption.Okay, 0.8).ShowDialog();
                        return true;
                    }
                    else
                    {
                        // When they differ, both entries are disposed, nothing is saved, and a
                        // mismatch message is shown.
                        firstStagePwd.Password.Dispose();
                        secondStagePwd.Password.Dispose();
                        new SoltedexMessageBoxV2("Password Mismatch", "Your password does not match your previously entered password.", MessageBoxOption.Okay, 0.8).ShowDialog();
                        return false;
                    }
                }
            }
            return false;
        }

        private void lblSoltedexLogo_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {

            // Either the settings password or the master password opens the Settings tab.
            List<string> passwordList = new List<string> { AppSettings.Config.Credentials.SettingsPassword, AppSettings.Config.Credentials.MasterPassword };
            if (GenericPasswordPopup(passwordList.ToArray())) { tcMenu.SelectedItem = tcMenu.Items.OfType<TabItem>().SingleOrDefault(n => n.Header.ToString() == "Settings"); }

        }

        private void btnRoomControl_Click(object sender, RoutedEventArgs e)
        {

            // Either the room control password or the master password opens the Room Control tab,
            // behind a prompt worded as an authorisation code.
            List<string> passwordList = new List<string> { AppSettings.Config.Credentials.RoomControlPassword, AppSettings.Config.Credentials.MasterPassword };
            if (GenericPasswordPopup(passwordList.ToArray(), "Authorisation Code", "Please enter code to enter this area.", "Please enter password to enter this area.")) { tcMenu.SelectedItem = tcMenu.Items.OfType<TabItem>().SingleOrDefault(n => n.Header.ToString() == "Room Control"); }

        }

        private async void tcMenu_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

            // SelectionChanged bubbles up from selectors inside the tabs, such as list boxes, so
            // only changes raised by a TabControl are handled here.
            if (e.OriginalSource is TabControl)
            {
                TabItem item = tcMenu.SelectedItem as TabItem;


                // A SelectedIndex of -1, which is set below after a refused login, fails this
                // check and is ignored. That also keeps a null item from being used.
                if (tcMenu.SelectedIndex > -1 && tcMenu.SelectedIndex < tcMenu.Items.Count)
                {
                    switch (item.Header.ToString())
                    {
                        // Entering a directory tab clears its search box. For the Directory tab,
                        // the TextChanged handler then runs the search again with empty text.
                        case "Directory":
                            if (tbSearchDirectory.Text.Length > 0) { tbSearchDirectory.Text = string.Empty; }
                            break;

                        case "Messaging":
                            if (tbSearchMessageDirectory.Text.Length > 0) { tbSearchMessageDirectory.Text = string.Empty; }
                            break;

                        case "Room Control":
                            if (tbSearchRoomControlDirectory.Text.Length > 0) { tbSearchRoomControlDirectory.Text = string.Empty; }
                            // All room control action toggles are unchecked whenever the tab is
                            // entered.
                            btnAdjTemp.IsChecked = btnSendGreeting.IsChecked = btnResetMonitor.IsChecked = btnRebootMonitor.IsChecked = false;
                            break;

                        case "Administrator":
                            // The admin grid is hidden first and shown only after a correct
                            // password, so it is never visible while the prompt is open.
                            gridAdmin.Visibility = Visibility.Collapsed;

                            SoltedexPasswordBoxV2 pwdBox = new SoltedexPasswordBoxV2("Administrator Password", "Password Required", "Please enter the administrator password to continue to this section.", true, 0.8);
                            pwdBox.ShowDialog();

                            if (pwdBox.DialogResult == true)
                            {
                                // The administrator password sets enableAdmin to true. The master
                                // password shows the same grid but sets enableAdmin to false.
                                if (CredentialChecker.ToInsecureString(pwdBox.Password) == AppSettings.Config.Credentials.AdminPassword)
                                {
                                    gridAdmin.Visibility = Visibility.Visible;
                                    enableAdmin = true;
                                    tcMenu.SelectedItem = tcMenu.Items.OfType<TabItem>().SingleOrDefault(n => n.Header.ToString() == "Administrator");
                                }
                                else if (CredentialChecker.ToInsecureString(pwdBox.Password) == AppSettings.Config.Credentials.MasterPassword)
                                {
                                    tcMenu.SelectedItem = tcMenu.Items.OfType<TabItem>().SingleOrDefault(n => n.Header.ToString() == "Administrator");
                                    gridAdmin.Visibility = Visibility.Visible;
                                    enableAdmin = false;
                                }
                                else
                                {
                                    new SoltedexMessageBoxV2("Password Incorrect", "You have entered an incorrect password.", MessageBoxOption.Okay, 0.8).ShowDialog();
                                    // Selecting index 0 and then -1 moves off the Administrator
                                    // tab and leaves no tab selected. The -1 change re-enters this
                                    // handler but is skipped by the range check above.
                                    tcMenu.SelectedIndex = 0;
                                    tcMenu.SelectedIndex = -1;
                                }

                            }
                            else
                            {
                                // Cancelling the prompt leaves the tab in the same way as a wrong
                                // password.
                                tcMenu.SelectedIndex = 0;
                                tcMenu.SelectedIndex = -1;

                            }

                            break;

                        default:
                            break;
                    }
                }
            }

        }

        /// <summary>
        /// Starts the SIP.
        /// </summary>
        public async void StartSIP()
        {
            // isInitSip stops a second run while this async void method is awaiting setup; a call
            // made in the meantime returns without doing anything. The flag is cleared once setup
            // completes.
            if (!isInitSip)
            {
                isInitSip = true;
                bool requireRestart = false;
                bool subscribeToEvents = false;

                // Events and video viewers are attached only when the softphone is first created.
                // Later restarts reconfigure the same open instance, whose setup replaces the old
                // line, so handlers are never attached twice.
                if (softPhone == null)
                {
                    // A newly created softphone needs its event handlers and video viewers
                    // attached after setup.
                    subscribeToEvents = true;
                    softPhone = new SoltedexSip();
                }

                // Direct calling sets the softphone up on this machine's local IP and the
                // configured port. Otherwise a SIP account built from the saved settings is used
                // through the configured domain server.
                if (AppSettings.Config.SipPhoneSettings.IsDirectCalling)
                {
                    if (await softPhone.ConfigureDirectSipCall(Helpers.GetLocalIPAddress().ToString(), AppSettings.Config.SipPhoneSettings.DomainPort) == SoltedexSip.SetupStatus.Failed)
                    {
                        requireRestart = true;
                    }
                }
                else
                {
                    SIPAccount account = new SIPAccount()
                    {
                        DisplayName = AppSettings.Config.SipPhoneSettings.DisplayName,
                        DomainServerHost = AppSettings.Config.SipPhoneSettings.DomainHost,
                        DomainServerPort = AppSettings.Config.SipPhoneSettings.DomainPort,
                        RegisterName = AppSettings.Config.SipPhoneSettings.AuthenticationId,
                        RegisterPassword = AppSettings.Config.SipPhoneSettings.RegisterPassword,
                        RegistrationRequired = AppSettings.Config.SipPhoneSettings.RegistrationRequired,
                        UserName = AppSettings.Config.SipPhoneSettings.UserName
                    };

                    if (await softPhone.ConfigureProxySipCall(account) == SoltedexSip.SetupStatus.Failed)
                    {
                        requireRestart = true;
                    }
                }

                // A failed setup in either mode shows a notice, starts the restart helper with the
                // assembly name and executable name as arguments, and shuts the application down.
                if (requireRestart)
                {
                    new SoltedexMessageBoxV2("Application Restart", $"An application restart is required to complete the following changes to SIP settings.\r\n Application will now close.", MessageBoxOption.Okay, 0.8).ShowDialog();
                    Process.Start("SlientAppRestart.exe", $"-n {System.Reflection.Assembly.GetExecutingAssembly().GetName().Name} -e {System.Reflection.Assembly.GetExecutingAssembly().GetName().Name}.exe");
                    Application.Current.Shutdown();
                }

                if (subscribeToEvents)
                {
                    // Each handler is a lambda forwarding to a method of this window. They are
                    // attached only after configuration, together with the remote and local video
                    // image providers.
                    softPhone.IncomingCall += (sender, e) => SoftPhone_IncomingCall(sender, e);
                    softPhone.RejectedIncomingCall += (sender, e) => SoftPhone_RejectedIncomingCall(sender, e);
                    softPhone.PhoneCallStateChanged += (sender, e) => SoftPhone_PhoneCallStateChanged(sender, e);
                    softPhone.PhoneLineStateChanged += (sender, e) => SoftPhone_PhoneLineStateChanged(sender, e);
                    softPhone.InstantMessageReceived += (sender, e) => SoftPhone_InstantMessageReceived(sender, e);
                    softPhone.InstantMessageResponseReceived += (sender, e) => SoftPhone_InstantMessageResponseReceived(sender, e);
                    softPhone.CallTransferStateChanged += (sender, e) => SoftPhone_CallTransferStateChanged(sender, e);

                    remoteVideoViewer.SetImageProvider(softPhone.Media.RemoteImageProvider);
                    localVideoViewer.SetImageProvider(softPhone.Media.LocalImageProvider);
                }
                
                // Clearing the guard lets a later settings change run setup again.
                isInitSip = false;

            }


        }

    }
}

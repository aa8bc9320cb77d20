using ConciergeApplication.Alarm;
using ConciergeApplication.Settings;
using AlarmControl = ConciergeApplication.Settings.AlarmControl;
using ConciergeDatabase.v2.Events;
using ObviFen.Email;
using VelraVia.MessageBox;
using System;
using System.Collections.Generic;
using System.ComponentModel.DataAnnotations;
using System.Linq;
using System.Windows;
using System.Windows.Input;

namespace ConciergeApplication
{
    /// <summary>
    /// Interaction logic for AlarmSetup.xaml
    /// </summary>
    public partial class AlarmSetup : Window
    {

        /// <summary>
        /// One checkbox per selectable sensor, in the same order as spSensors; each Tag holds its
        /// AlarmTypeEnum so the OK handler can read the selection back.
        /// </summary>
        private List<System.Windows.Controls.CheckBox> chkSensorList = new List<System.Windows.Controls.CheckBox>();

        /// <summary>
        /// The front end logic for configuring what alarms are enabled and add in notification information.
        /// </summary>
        public AlarmSetup()
        {
            // InitializeComponent must run first, because every named control used below is
            // created by it.
            InitializeComponent();


            // clear the sensor list UI
            spSensors.Children.Clear();

            // A null IsChecked is never written here, so the (bool) casts in BtnOk_Click rely on
            // these checkboxes not being three-state.
            chkEnabled.IsChecked = AppSettings.Config.AlarmSettings.EnableAlarmControl;
            chkEnableSound.IsChecked = AppSettings.Config.AlarmSettings.EnableAlarmSound;
            chkEnableEmail.IsChecked = AppSettings.Config.AlarmSettings.EnableEmailNotifications;
            chkEnableDailyEmail.IsChecked = AppSettings.Config.AlarmSettings.EnableDailyNotifications;
            txtEmailSubject.Text = AppSettings.Config.AlarmSettings.EmailSubject;
            txtEmailBody.Text = AppSettings.Config.AlarmSettings.EmailBody;
            // A null address list leaves the text box empty rather than failing in string.Join.
            if (AppSettings.Config.AlarmSettings.SendToEmailAddresses != null)
            {
                // Addresses are joined with "; " so ValidateEmail can split them on ';' and trim
                // the spaces when the settings are saved again.
                txtEmails.Text = string.Join("; ", AppSettings.Config.AlarmSettings.SendToEmailAddresses);
            }



            // add in all the available alarms to the user interface, and select any of the currently selected ones
            foreach (var sensorName in Enum.GetNames(typeof(AlarmTypeEnum)).OrderBy(a => a))
            {

                // dont present the unknown or all enum items
                AlarmTypeEnum sensor = (AlarmTypeEnum)Enum.Parse(typeof(AlarmTypeEnum), sensorName);
                // Unknown and All are not single sensors, so they are never offered and can never
                // be added to ActiveAlarmSensors from this window.
                if (sensor == AlarmTypeEnum.Unknown || sensor == AlarmTypeEnum.All) continue;

                // Sensors are listed alphabetically by enum name, not by the descriptions shown to
                // the user, so the visible order can differ from a sort of the labels.
                chkSensorList.Add(
                    new System.Windows.Controls.CheckBox()
                    {

                        Content = VelraVia.Helpers.GetEnumDescription(sensor),
                        Tag = sensor,
                        Margin = new Thickness(20, 5, 0, 5),
                        IsChecked = AppSettings.Config.AlarmSettings.ActiveAlarmSensors.Contains(sensor)
                    }
                );
                // The checkbox just added is also the one placed in the panel, which keeps the
                // list and the panel items paired one to one.
                spSensors.Children.Add(chkSensorList.Last());

            }
        }

        /// <summary>
        /// The flags, email text and addresses change in memory only once the subject, body and
        /// addresses are valid; a sensor check that fails after that leaves them changed but unsaved.
        /// </summary>
        private async void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Subject and body are only required while email notifications are on; otherwise blank
            // text is accepted and stored.
            if ((bool)chkEnableEmail.IsChecked)
            {
                // IsNullOrWhiteSpace already covers the null and empty cases, so a subject of only
                // spaces is rejected too.
                if (string.IsNullOrEmpty(txtEmailSubject.Text) || string.IsNullOrWhiteSpace(txtEmailSubject.Text))
                {
                    new SoltedexMessageBoxV2(
                               "Alarm Setup - Invalid Email Subject",
                               "Invalid Email Subject",
                               "The email subject field must contain text if you want to send an email notification when an alarm is triggered. Please amend these details and try again.",
                               MessageBoxOption.Ok,
                               0.8
                               ).ShowDialog();
                    // Returning leaves the window open so the user can correct the subject.
                    return;
                }

                // The same rule applies to the body: it must hold at least one character that is
                // not white space.
                if (string.IsNullOrEmpty(txtEmailBody.Text) || string.IsNullOrWhiteSpace(txtEmailBody.Text))
                {
                    new SoltedexMessageBoxV2(
                               "Alarm Setup - Invalid Email Body",
                               "Invalid Email Body",
                               "The email body field must contain text if you want to send an email notification when an alarm is triggered. Please amend these details and try again.",
                               MessageBoxOption.Ok,
                               0.8
                               ).ShowDialog();
                    // Returning keeps the window open for the body to be fixed.
                    return;
                }
            }

            // next is to validate the email addresses
            if (!ValidateEmail())
            {
                // email validation will show all invalid entries, exit out if there are some
                // lets the user amend rather than just jumping into the main window
                return;
            }

            // then update the values
            AppSettings.Config.AlarmSettings.EnableAlarmControl = (bool)chkEnabled.IsChecked;
            AppSettings.Config.AlarmSettings.EnableDailyNotifications = (bool)chkEnableDailyEmail.IsChecked;
            AppSettings.Config.AlarmSettings.EnableEmailNotifications = (bool)chkEnableEmail.IsChecked;
            AppSettings.Config.AlarmSettings.EmailSubject = txtEmailSubject.Text;
            AppSettings.Config.AlarmSettings.EmailBody = txtEmailBody.Text;


            // if alarm control is disabled, there is no point going down this level of detail
            if (AppSettings.Config.AlarmSettings.EnableAlarmControl == false)
            {
                // forcefully turn off the sound
                AppSettings.Config.AlarmSettings.EnableAlarmSound = false;

                // save the prefereces
                await AppSettings.Save();

                // Setting DialogResult tells the caller that settings were saved, even though
                // sensors and sound were not read from the form.
                DialogResult = true;
                Close();
                return;
            }

            // Sound is only taken from the form while alarm control is enabled; the disabled
            // branch above always forces it off.
            AppSettings.Config.AlarmSettings.EnableAlarmSound = (bool)chkEnableSound.IsChecked;

            // This counter equals the number of sensors added to selection, so zero means
            // nothing was ticked.
            int EnabledAlarms = 0;
            // A fresh AlarmControl is used to collect the chosen sensors, so the saved list is not
            // touched until at least one sensor is confirmed.
            AlarmControl selection = new AlarmControl();
            foreach (var c in chkSensorList)
            {
                // The Tag type check skips any checkbox whose Tag is not a sensor value.
                if ((bool)c.IsChecked && c.Tag is AlarmTypeEnum)
                {
                    selection.ActiveAlarmSensors.Add((AlarmTypeEnum)c.Tag);
                    //we have found an enabled alarm
                    EnabledAlarms++;
                }
            }

            // at least one sensor must be enabled
            if (EnabledAlarms == 0)
            {
                // The window stays open and the stored sensor list is left unchanged until at
                // least one sensor is picked.
                new SoltedexMessageBoxV2(
                           "Alarm Setup - Sensors",
                           "No Sensors Selected",
                           "If alarm monitoring is enabled at least one sensor must be selected from the list of enabled sensors. Please confirm your selection and try again.",
                           MessageBoxOption.Ok,
                           0.8
                           ).ShowDialog();
                return;
            }


            // update the list
            AppSettings.Config.AlarmSettings.ActiveAlarmSensors.Clear();
            // The stored list is emptied and then refilled, so it ends up holding exactly the
            // ticked sensors.
            AppSettings.Config.AlarmSettings.ActiveAlarmSensors.AddRange(selection.ActiveAlarmSensors);

            // save the prefereces
            await AppSettings.Save();

            // close the form
            DialogResult = true;
            // Closing only after the save is awaited means the caller sees the saved settings.
            Close();
        }

        /// <summary>
        /// The validate email will check all the entered emails from the UI against validation, to see if the user has entered a string that is
        /// not a valid email address. It displays ALL of the invalid addresses in a list rather than iterating
        /// and displaying a message for each one.
        /// 
        /// When every entered address is valid, the addresses are added to the send to email address list.
        /// Otherwise the notification is shown to the user, who can then fix the issues and save again.
        /// </summary>
        private bool ValidateEmail()
        {

         
            // Each key is a trimmed address and its value records whether it is valid; duplicates
            // collapse into one key, so an address is stored only once.
            Dictionary<string, bool> entries = new Dictionary<string, bool>();

            var emailArray = txtEmails.Text.Split(new char[] { ';', }, StringSplitOptions.RemoveEmptyEntries);
            if (emailArray != null && emailArray.Length > 0)
            {
                for (int i = 0; i < emailArray.Length; i++)
                {
                    emailArray[i] = emailArray[i].Trim();
                    if (emailArray[i].Length > 0)
                    {
                        // EmailAddressAttribute.IsValid checks format only; it does not confirm
                        // that the mailbox exists.
                        entries[emailArray[i]] = new EmailAddressAttribute().IsValid(emailArray[i]);
                    }
                }
            }


            // A single invalid address rejects the whole list, so nothing is added to
            // SendToEmailAddresses.
            if (entries.ContainsValue(false))
            {
                

                var invalidEmails = entries.Where(em => em.Value == false);
                if (invalidEmails != null && invalidEmails.Count() > 0)
                {
                    // create a list of all the invalid ones to show to the user
                    List<string> badEmails = new List<string>();
                    foreach(var invalid in invalidEmails)
                    {
                        badEmails.Add(invalid.Key);
                    }

                    new SoltedexMessageBoxV2(
                               "Alarm Setup - Invalid Email",
                               "Invalid Email Address",
                               $"The following email addresses do not follow the criteria for a properly formatted email. Please enter these addresses again.\r\n\n{string.Join("\r\n", badEmails)}",
                               MessageBoxOption.Ok,
                               0.8
                               ).ShowDialog();
                }

                // false tells the callers to stop, and the window stays open for corrections.
                return false;
            }
            else {

                // The stored list is replaced by the addresses entered.
                AppSettings.Config.AlarmSettings.SendToEmailAddresses.Clear();
                AppSettings.Config.AlarmSettings.SendToEmailAddresses.AddRange(entries.Keys);
            }

            return true;
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        /// <summary>
        /// Event handler for clearing the alarms history from the database.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private async void BtnClearAlarms_Click(object sender, RoutedEventArgs e)
        {
            // ask the question
            bool? ok = new SoltedexMessageBoxV2("CLEAR Alarms", "Would you like to clear the alarms currently stored to the system?", MessageBoxOption.YesNo, 0.8).ShowDialog();
            // The dialog returns a nullable bool, so only an explicit true continues.
            if (ok != null && ok == true)
            {
                // set a random code to enter
                var confirmationCode = $"Clear{new System.Random().Next(1000, 9999)}";

                // get verification
                SoltedexTextEntryBoxV2 entry = new SoltedexTextEntryBoxV2("WARNING - DATABASE DELETE", "Clearing the alarms will delete all entries! Are you sure that you want to perform this action?\n\rConfirm by entering this code below\n\r" + confirmationCode,
                    true, new string[] { "Confirmation Code" }, 0.8);
                entry.ShowDialog();

                // take action depending on the result
                if (entry.DialogResult != null && entry.DialogResult == true)
                {
                    // The typed code must match exactly, including case. Codes run from 1000 to
                    // 9998, because the upper bound of Next is exclusive; "Clear1234" is one
                    // example.
                    if (entry.ReturnedTextEntryValues["Confirmation Code"] == confirmationCode)
                    {
                        // Deleting the alarm logs runs only once both the yes/no answer and the
                        // matching code are given.
                        await EventLogManager.DeleteAlarmLogs();
                    }
                }
            }
        }


        /// <summary>
        /// Event handler for resetting the alarm settings. This replaces the saved alarm settings with the defaults then closes the window.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private async void BtnResetAlarms_Click(object sender, RoutedEventArgs e)
        {
            // ask the question
            bool? ok = new SoltedexMessageBoxV2("RESET Alarms", "Would you like to reset the alarms and events to their factory state?", MessageBoxOption.YesNo, 0.8).ShowDialog();
            // A reset goes ahead only after an explicit yes.
            if (ok != null && ok == true)
            {
                // set a random code to enter
                var confirmationCode = $"Reset{new System.Random().Next(1000, 9999)}";

                // get verification
                SoltedexTextEntryBoxV2 entry = new SoltedexTextEntryBoxV2("WARNING - SETTINGS RESET", "Resetting the settings will default the system back to the original settings. Are you sure that you want to perform this action?\n\rConfirm by entering this code below\n\r" + confirmationCode,
                    true, new string[] { "Confirmation Code" }, 0.8);
                entry.ShowDialog();

                // take action depending on the result
                if (entry.DialogResult != null && entry.DialogResult == true)
                {
                    // Like the other guarded actions, this needs an exact, case-sensitive match of
                    // the generated code.
                    if (entry.ReturnedTextEntryValues["Confirmation Code"] == confirmationCode)
                    {
                        // Replacing the whole AlarmControl discards the sensors, flags, addresses
                        // and email text, and then the window closes without reading the form
                        // again.
                        AppSettings.Config.AlarmSettings = new AlarmControl();
                        await AppSettings.Save();
                        DialogResult = true;
                        Close();
                    }
                }
            }
        }


        /// <summary>
        /// Event handler for sending a test email.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private void BtnSendTestEmail_Click(object sender, RoutedEventArgs e)
        {
            // The typed addresses are validated and appended to the stored list, so the test goes
            // to what is entered in the form.
            if (!ValidateEmail())
            {
                return;
            }

            // create the mail sender
            MailSender emailSender = new MailSender();

            // The subject and body are fixed and ignore the configured email text, so this test
            // only checks delivery.
            string subject = "Soltedex Concierge Monitoring Notification";
            string body = "This is a test email.";

            // Each address gets its own email, and all of them are sent together below.
            foreach (var email in AppSettings.Config.AlarmSettings.SendToEmailAddresses)
            {
                // The configured SMTP user name is used as the sender.
                emailSender.BuildEmail(SmtpSettings.EmailUserName, email, subject, body);
            }

            emailSender.SendEmails();
        }

        /// <summary>
        /// Event handler for acknowledging all alarms.
        /// </summary>
        /// <param name="sender">Event sender.</param>
        /// <param name="e">Event arguments.</param>
        private async void BtnAckAlarms_Click(object sender, RoutedEventArgs e)
        {
            // ask the question
            bool? ok = new SoltedexMessageBoxV2("Acknowledge Alarms", "Would you like to acknowledge all alarms?", MessageBoxOption.YesNo, 0.8).ShowDialog();
            // Only an explicit yes goes on to the code prompt.
            if (ok != null && ok == true)
            {
                // set a random code to enter
                var confirmationCode = $"Acknowledge{new System.Random().Next(1000, 9999)}";

                // get verification
                SoltedexTextEntryBoxV2 entry = new SoltedexTextEntryBoxV2("WARNING - ACKNOWLEDGE", "This will acknowledge all alarms not already not acknowledged. Are you sure that you want to perform this action?\n\rConfirm by entering this code below\n\r" + confirmationCode,
                    true, new string[] { "Confirmation Code" }, 0.8);
                entry.ShowDialog();

                // take action depending on the result
                if (entry.DialogResult != null && entry.DialogResult == true)
                {
                    // The acknowledgement runs only after the exact code has been entered.
                    if (entry.ReturnedTextEntryValues["Confirmation Code"] == confirmationCode)
                    {

                        // ask for the reason
                        SoltedexTextEntryBoxV2 ackEntry = new SoltedexTextEntryBoxV2("Reason For Acknowledgement?", "Please enter the reason for acknowledging all alarms.",
                            false, new string[] { "Reason" }, 0.8);
                        // The dialog result of the reason box is not checked, and whatever is in
                        // ReturnedTextEntryValues["Reason"] is passed on.
                        ackEntry.ShowDialog();

                        
                        // do the ack
                        await EventLogManager.AcknowledgeAllAlarms(ackEntry.ReturnedTextEntryValues["Reason"]);

                    }
                }
            }
        }
    }
}

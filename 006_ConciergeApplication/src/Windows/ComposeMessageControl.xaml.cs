/*
 * Lets the user write a message, fill it from a stored preset, and manage those presets in a
 * second panel. LoadPresetMessages fetches the presets into listPreset and builds two lists in the
 * same order: toggle buttons for choosing a preset and list items for editing one. Because of
 * this, index i in either list, in listPreset and in selectedMessage all refer to the same preset.
 * Sending sets DialogResult and MessageContent for the host to read. Every successful add, edit or
 * delete reloads the presets from the database.
 */
using VelraVia;
using VelraVia.MessageBox;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using ConciergeDatabase.v2.Settings;

namespace ConciergeApplication.Windows
{
    /// <summary>
    /// Interaction logic for ComposeMessageControl.xaml
    /// </summary>
    public partial class ComposeMessageControl : UserControl
    {
        /// <summary>
        /// Gets the dialog result of the window.
        /// </summary>
        public bool DialogResult { get; set; }
        /// <summary>
        /// Gets or sets the intial message that spawns when this window loads.
        /// </summary>
        public string RecoverMessage { private get; set; }
        /// <summary>
        /// Gets the composition message of this dialog box.
        /// </summary>
        public string MessageContent { get; private set; }

        /// <summary>
        /// Holds the presets in display order, and both list boxes are indexed against it. It is
        /// replaced on every reload.
        /// </summary>
        private List<PresetMessage> listPreset = new List<PresetMessage>();
        /// <summary>
        /// Holds one flag per preset, and at most one is true after a confirmed selection. It is
        /// created again with the matching length on every reload.
        /// </summary>
        private bool[] selectedMessage;

        /// <summary>
        /// Initializes a new instance of the compose message window.
        /// </summary>
        public ComposeMessageControl()
        {
            InitializeComponent();
            Loaded += ComposeMessageControl_Loaded;
        }

        private void ComposeMessageControl_Loaded(object sender, RoutedEventArgs e)
        {
            gridInput.Visibility = Visibility.Hidden;

            // Whatever text was passed in through RecoverMessage shows in the message box when the
            // control loads.
            txtMessageContent.Text = RecoverMessage;

            LoadPresetMessages();

        }

        private async void LoadPresetMessages()
        {

            listPreset = await SettingsManager.ListPresetMessages();

            lbPresetMessages.Items.Clear();
            lbReviewMessagePreset.Items.Clear();
            // Creating this array at the same size as listPreset keeps the indexes in
            // PresetMessage_Click in range.
            selectedMessage = new bool[listPreset.Count];

            for (int i = 0; i < listPreset.Count; i++)
            {
                // The Tag stores the preset id, so a click can be traced back to its position in
                // listPreset.
                var preSetToggle = new System.Windows.Controls.Primitives.ToggleButton
                {
                    Tag = listPreset[i].PresetMessageId,
                    Height = 50,
                    Width = 300,
                    Margin = new Thickness(5),
                    Content = listPreset[i].Title,
                    Foreground = new SolidColorBrush(Colors.White),
                    Style = this.TryFindResource("ToggleButtonStyleSoltedexBlank") as Style
                };

                preSetToggle.Click += PresetMessage_Click;

                lbPresetMessages.Items.Add(preSetToggle);

                var listBoxItem = new ListBoxItem()
                {
                    Tag = listPreset[i].PresetMessageId,
                    Background = this.TryFindResource("Soltedex Red") as SolidColorBrush,
                    Foreground = new SolidColorBrush(Colors.White),
                    Height = 50,
                    Content = listPreset[i].Title,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(5),
                };

                lbReviewMessagePreset.Items.Add(listBoxItem);
            }

        }

        private void PresetMessage_Click(object sender, RoutedEventArgs e)
        {
            var pushedButton = sender as System.Windows.Controls.Primitives.ToggleButton;
            // The preset is found by the id in the button's Tag, not by its position in the list.
            int selectedIndx = listPreset.FindIndex(x => x.PresetMessageId == System.Convert.ToInt32(pushedButton.Tag));
            var selectCheck = new SoltedexMessageBoxV2("Select Preset Message", "Are you sure you want to select this message preset?\r\n\nSelecting this will overwrite the current message.", VelraVia.MessageBox.MessageBoxOption.OkayCancel).ShowDialog();
            if (selectCheck == true)
            {
                // Clearing every toggle and flag first leaves only the confirmed preset checked.
                for (int i = 0; i < listPreset.Count; i++)
                {
                    selectedMessage[i] = false;
                    (lbPresetMessages.Items.GetItemAt(i) as System.Windows.Controls.Primitives.ToggleButton).IsChecked = false;
                }

                pushedButton.IsChecked = true;
                selectedMessage[selectedIndx] = true;
                txtMessageContent.Text = listPreset[selectedIndx].MessageContent;
            }
            else
            {
                // A ToggleButton has already flipped its IsChecked by the time Click runs, so
                // cancelling puts back the earlier state. For example, an unchecked preset that
                // was clicked and then cancelled goes back to unchecked.
                pushedButton.IsChecked = selectedMessage[selectedIndx];  
            }
        }

        private void btnSendMessage_Click(object sender, RoutedEventArgs e)
        {
            var dialogResponse = new SoltedexMessageBoxV2("Send Message", "Are you sure you want to send this message to the selected resident(s)?", VelraVia.MessageBox.MessageBoxOption.OkayCancel).ShowDialog();
            // The message is accepted only if the user confirms and the text passes
            // Helpers.ValidateWhiteSpace. Otherwise DialogResult stays as it was.
            if (dialogResponse == true && Helpers.ValidateWhiteSpace("Message Content", txtMessageContent.Text))
            {
                MessageContent = txtMessageContent.Text;
                DialogResult = true;
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e) => DialogResult = false;

        /// <summary>
        /// Clearing the selection keeps Save and Delete disabled until a preset is chosen, and the
        /// list scrolls back to its first item.
        /// </summary>
        private void btnEditPreset_Click(object sender, RoutedEventArgs e)
        {
            txtDescription.Text = txtPresetMessageContent.Text = string.Empty;
            btnDelete.IsEnabled = false;
            gridMain.Visibility = Visibility.Hidden;
            gridInput.Visibility = Visibility.Visible;
            if (lbReviewMessagePreset.Items.Count > 0)
            {
                lbReviewMessagePreset.SelectedIndex = -1;
                lbReviewMessagePreset.ScrollIntoView(lbReviewMessagePreset.Items[0]);
            }
        }

        private void txtMessageContent_TextChanged(object sender, TextChangedEventArgs e) => btnSendMessage.IsEnabled = txtMessageContent.Text.Length > 0;

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            gridMain.Visibility = Visibility.Visible;
            gridInput.Visibility = Visibility.Hidden;
        }

        private void Textboxes_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The null check is needed because TextChanged can fire while the XAML is still
            // loading, before btnSave has been assigned. Saving needs a title, some content and a
            // selected preset.
            if (btnSave != null) btnSave.IsEnabled = txtDescription.Text.Length > 0 && txtPresetMessageContent.Text.Length > 0 && lbReviewMessagePreset.SelectedIndex > -1;
        }

        private void lbReviewMessagePreset_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            btnSave.IsEnabled = btnDelete.IsEnabled = (sender as ListBox).SelectedIndex > -1;
            if (lbReviewMessagePreset.SelectedIndex > -1)
            {
                // The selected index can be used directly in listPreset because the review list
                // was built in the same order.
                txtDescription.Text = listPreset[lbReviewMessagePreset.SelectedIndex].Title;
                txtPresetMessageContent.Text = listPreset[lbReviewMessagePreset.SelectedIndex].MessageContent;
            }
            else
            {
                txtDescription.Text = string.Empty;
                txtPresetMessageContent.Text = string.Empty;
            }
        }

        private async void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // Adds an empty preset with a default title, which the user can then select and edit.
            if (await SettingsManager.AddPresetMessage("New Message Preset ", ""))
            {
                LoadPresetMessages();
            }

        }

        private async void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (lbReviewMessagePreset.Items.Count > 0 && lbReviewMessagePreset.SelectedIndex > -1)
            {
                // The preset is deleted by its id. The list is reloaded only if the database
                // reports success.
                if (await SettingsManager.RemovePresetMessage(listPreset[lbReviewMessagePreset.SelectedIndex].PresetMessageId))
                {
                    LoadPresetMessages();
                }
            }
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (lbReviewMessagePreset.SelectedIndex > -1)
            {
                // The edits are written into the object held in listPreset before the save. If the
                // save fails, no reload happens and the list keeps those unsaved values.
                var presetMes = listPreset[lbReviewMessagePreset.SelectedIndex];
                presetMes.Title = txtDescription.Text;
                presetMes.MessageContent = txtPresetMessageContent.Text;

                if (await SettingsManager.EditPresetMessage(presetMes))
                {
                    LoadPresetMessages();
                }
            }
        }
    }
}

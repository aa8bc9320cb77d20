/*
 * A message-writing dialog that also lets the user manage stored preset messages in a second
 * panel. On load it shows the main panel, fills the text box from RecoverMessage and fetches the
 * presets. Each preset gets one toggle button for choosing it and one list item for editing it,
 * and both lists and selectedMessage follow the index order of listPreset. A confirmed preset
 * choice overwrites the text. A confirmed send that also passes
 * VelraVia.Helpers.ValidateWhiteSpace stores the text in MessageContent and closes with
 * DialogResult true. Adding, deleting or saving a preset awaits the SettingsManager call and
 * reloads all lists on success.
 */
using VelraVia.MessageBox;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Media;

namespace ConciergeApplication.Windows
{
    /// <summary>
    /// Interaction logic for ComposeMessageWindow.xaml
    /// </summary>
    public partial class ComposeMessageWindow : Window
    {
        /// <summary>
        /// Set by the caller before the window loads; its value is copied into the message text box
        /// in the Loaded handler.
        /// </summary>
        public string RecoverMessage { private get; set; }
        public int NumberOfRecipients { private get; set; }
        /// <summary>
        /// Set only when a send is confirmed and validated, so the caller should read it after a
        /// true dialog result.
        /// </summary>
        public string MessageContent { get; private set; }

        /// <summary>
        /// One flag per preset at the same index as listPreset; after a confirmed pick at most one
        /// is true, and it restores a toggle whose pick was declined.
        /// </summary>
        bool[] selectedMessage;

        List<ConciergeDatabase.v2.Settings.PresetMessage> listPreset = new List<ConciergeDatabase.v2.Settings.PresetMessage>();

        public ComposeMessageWindow()
        {
            InitializeComponent();

            // Loading waits for Loaded so the named controls from InitializeComponent exist and
            // RecoverMessage has been set.
            Loaded += ComposeMessageWindow_Loaded;
        }

        private void ComposeMessageWindow_Loaded(object sender, RoutedEventArgs e)
        {
            // The preset editor grid stays hidden until Edit Preset is pressed.
            gridInput.Visibility = Visibility.Hidden;
            txtMessageContent.Text = RecoverMessage;
            LoadPresetMessages();
        }

        async void LoadPresetMessages()
        {
            listPreset = await ConciergeDatabase.v2.Settings.SettingsManager.ListPresetMessages();

            lbPresetMessages.Items.Clear();
            lbReviewMessagePreset.Items.Clear();

            // Recreating the flags after every add, delete or save leaves no preset marked as
            // picked.
            selectedMessage = new bool[listPreset.Count];

            for (int i = 0; i < listPreset.Count; i++)
            {
                // Tag carries the preset id, which the click handler maps back to a position in
                // listPreset.
                ToggleButton tb = new ToggleButton()
                {
                    Tag = listPreset[i].PresetMessageId,
                    Height = 50,
                    Width = 300,
                    Margin = new Thickness(5),
                    Content = listPreset[i].Title,
                    Foreground = new SolidColorBrush(Colors.White),
                    Style = TryFindResource("ToggleButtonStyleSoltedexBlank") as Style
                };

                tb.Click += PresetMessage_Click;
                lbPresetMessages.Items.Add(tb);
                // The editing list finds its preset by position rather than by Tag, so its order
                // must match listPreset.
                lbReviewMessagePreset.Items.Add(new ListBoxItem()
                {
                    Tag = listPreset[i].PresetMessageId,
                    Background = TryFindResource("Soltedex Red") as SolidColorBrush,
                    Foreground = new SolidColorBrush(Colors.White),
                    Height = 50d,
                    Content = listPreset[i].Title,
                    HorizontalContentAlignment = HorizontalAlignment.Center,
                    Margin = new Thickness(5)
                });
            }
        }

        private void PresetMessage_Click(object sender, RoutedEventArgs e)
        {
            var pushedButton = sender as ToggleButton;
            // For example, a button tagged 7 resolves to the index of the entry whose
            // PresetMessageId is 7.
            int presetIndex = listPreset.FindIndex((x) => x.PresetMessageId == Convert.ToInt32(pushedButton.Tag));

            var mbox = new SoltedexMessageBoxV2("Select Preset Message", "Are you sure you want to select this message preset?\r\n" +
                "\nSelecting this will overwrite the current message.",
                MessageBoxOption.YesNo);
            mbox.ShowDialog();

            if (mbox.DialogResult == true)
            {
                // Unchecking all toggles and flags leaves only the confirmed preset checked;
                // toggle item i is assumed to be listPreset[i].
                for (int i = 0; i < listPreset.Count; i++)
                {
                    selectedMessage[i] = false;
                    (lbPresetMessages.Items.GetItemAt(i) as ToggleButton).IsChecked = false;
                }
                pushedButton.IsChecked = true;
                selectedMessage[presetIndex] = true;
                txtMessageContent.Text = listPreset[presetIndex].MessageContent;
            }
            else
            {
                // A ToggleButton flips itself when clicked, so a declined pick resets it to its
                // earlier state.
                pushedButton.IsChecked = selectedMessage[presetIndex];
            }
        }

        private void btnSendMessage_Click(object sender, RoutedEventArgs e)
        {
            var mbox = new SoltedexMessageBoxV2("Send Message", "Are you sure you want to send this message to the selected resident(s)?", MessageBoxOption.YesNo);
            mbox.ShowDialog();

            // The window stays open unless both the confirmation and the text check pass.
            if (mbox.DialogResult == true && VelraVia.Helpers.ValidateWhiteSpace("Message Content", txtMessageContent.Text))
            {
                MessageContent = txtMessageContent.Text;
                DialogResult = true;
                Close();
            }
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnEditPreset_Click(object sender, RoutedEventArgs e)
        {
            // The edit fields are cleared and Delete is disabled because no preset is selected
            // yet.
            txtDescription.Text = txtPresetMessageContent.Text = String.Empty;
            btnDelete.IsEnabled = false;
            gridMain.Visibility = Visibility.Hidden;
            gridInput.Visibility = Visibility.Visible;

            if(lbReviewMessagePreset.Items.Count > 0)
            {
                // If an item was selected, clearing the selection raises SelectionChanged, which
                // empties the fields and disables Save and Delete.
                lbReviewMessagePreset.SelectedIndex = -1;
                lbReviewMessagePreset.ScrollIntoView(lbReviewMessagePreset.Items[0]);
            }
        }

        private void txtMessageContent_TextChanged(object sender, TextChangedEventArgs e)
        {
            btnSendMessage.IsEnabled = txtMessageContent.Text.Length > 0;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            gridMain.Visibility = Visibility.Visible;
            gridInput.Visibility = Visibility.Hidden;
        }

        private void Textboxes_TextChanged(object sender, TextChangedEventArgs e)
        {
            // The null guard covers TextChanged firing while XAML loads, before btnSave is
            // assigned; Save needs a title, content and a selected preset.
            if(btnSave != null)
                btnSave.IsEnabled = (txtDescription.Text.Length > 0 && txtPresetMessageContent.Text.Length > 0) && lbReviewMessagePreset.SelectedIndex > -1;
        }

        private void lbReviewMessagePreset_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            bool hasSelection = (sender as ListBox).SelectedIndex > -1;
            btnSave.IsEnabled = btnDelete.IsEnabled = hasSelection;

            if (lbReviewMessagePreset.SelectedIndex > -1)
            {
                // The list's SelectedIndex is used directly as the listPreset index.
                txtDescription.Text = listPreset[lbReviewMessagePreset.SelectedIndex].Title;
                txtPresetMessageContent.Text = listPreset[lbReviewMessagePreset.SelectedIndex].MessageContent;
            }
            else
            {
                txtDescription.Text = String.Empty;
                txtPresetMessageContent.Text = String.Empty;
            }
        }

        private async void btnAdd_Click(object sender, RoutedEventArgs e)
        {
            // A new preset gets a fixed title and empty content and appears only after the reload.
            if (await ConciergeDatabase.v2.Settings.SettingsManager.AddPresetMessage("New Message Preset ", ""))
                LoadPresetMessages();
        }

        private async void btnDelete_Click(object sender, RoutedEventArgs e)
        {
            if (lbReviewMessagePreset.Items.Count > 0 && lbReviewMessagePreset.SelectedIndex > -1)
                if (await ConciergeDatabase.v2.Settings.SettingsManager.RemovePresetMessage(listPreset[lbReviewMessagePreset.SelectedIndex].PresetMessageId))
                    LoadPresetMessages();
        }

        private async void btnSave_Click(object sender, RoutedEventArgs e)
        {
            if (lbReviewMessagePreset.SelectedIndex > -1)
            {
                // The listPreset entry is changed in place and then sent to EditPresetMessage;
                // success reloads every list from the store.
                var presetMsg = listPreset[lbReviewMessagePreset.SelectedIndex];
                presetMsg.Title = txtDescription.Text;
                presetMsg.MessageContent = txtPresetMessageContent.Text;

                if (await ConciergeDatabase.v2.Settings.SettingsManager.EditPresetMessage(presetMsg))
                    LoadPresetMessages();
            }
        }
    }
}

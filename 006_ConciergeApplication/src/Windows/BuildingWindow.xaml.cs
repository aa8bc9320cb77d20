/*
 * Shows the stored buildings as one-line addresses in a list box and lets the user add, edit or
 * remove them. LoadBuildingList fetches the buildings and builds two parallel lists plus the list
 * box items, all sharing one index, so the list box's SelectedIndex picks the matching building
 * and address everywhere. The Add and Edit buttons open the input panel and store their Tag as the
 * mode. Done validates the fields, asks for confirmation, calls the store's add or edit method for
 * that mode, then reloads the list and hides the panel on success.
 */
using VelraVia;
using VelraVia.MessageBox;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;

namespace ConciergeApplication.Windows
{
    /// <summary>
    /// Interaction logic for BuildingWindow.xaml
    /// </summary>
    public partial class BuildingWindow : Window
    {
        /// <summary>
        /// Filled by LoadBuildingList in the store's order; the item at index i matches list box
        /// item i and addressString entry i.
        /// </summary>
        public List<ConciergeDatabase.v2.Directory.Building> buildingList = new List<ConciergeDatabase.v2.Directory.Building>();
        /// <summary>
        /// Holds the six address parts of each building in the same order as buildingList, for the
        /// list box text and the delete confirmation.
        /// </summary>
        private List<List<string>> addressString = new List<List<string>>();
        /// <summary>
        /// Holds the Tag of the button that opened the panel, "Add" or "Edit"; it is cleared on
        /// selection change and on removal, and an empty value matches no case in btnDone_Click, so
        /// Done then saves nothing.
        /// </summary>
        private string selectAddOrEdit_User = string.Empty;

        public BuildingWindow()
        {
            InitializeComponent();

            HideInputPanel();
            // The load is async void and not awaited, so the window opens before the list is
            // filled.
            LoadBuildingList();
        }

        private async void LoadBuildingList()
        {
            try
            {
                // If this fetch throws, control goes to the catch before the clears below, so the
                // list box keeps its previous items.
                buildingList = await ConciergeDatabase.v2.Directory.DirectoryManager.ListBuildings();

                // Both are cleared so their indices restart at zero in step with the new
                // buildingList.
                lbBuildings.Items.Clear();
                addressString.Clear();
                for (int i = 0; i < buildingList.Count; i++)
                {
                    List<string> Address                = new List<string>();
                    StackPanel _sp                      = new StackPanel();
                    _sp.Orientation                     = Orientation.Horizontal;

                    Address.Add(buildingList[i].AddressLine1);
                    Address.Add(buildingList[i].AddressLine2);
                    Address.Add(buildingList[i].AddressLine3);
                    Address.Add(buildingList[i].AddressLine4);
                    Address.Add(buildingList[i].County);
                    Address.Add(buildingList[i].PostCode);

                    addressString.Add(Address);

                    _sp.Children.Add(new Label() { Content = string.Join(", ", addressString[i]) });

                    lbBuildings.Items.Add(_sp);
                }
            }
            catch(Exception ex)
            {
                // Failures are written to the log file only; the user sees no message.
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
            }
        }

        private void lbUser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectAddOrEdit_User    = string.Empty;

            // Edit and Remove are usable only while a row is selected; a SelectedIndex of -1 means
            // no row, which is also the case after a reload clears the items.
            btnEditUser.IsEnabled   = btnRemoveUser.IsEnabled = lbBuildings.SelectedIndex > -1;
        }

        private async void btnRemoveUser_Click(object sender, RoutedEventArgs e)
        {
            selectAddOrEdit_User = string.Empty;
            if (lbBuildings.SelectedIndex > -1)
            {
                // The confirmation shows the joined address of the selected row, taken from the
                // same index as the building to delete.
                if ((bool)new SoltedexMessageBoxV2("Confirm Building Deletion", "Are you sure you want to delete this building's address?\r\n\n" + string.Join(", ", addressString[lbBuildings.SelectedIndex]), MessageBoxOption.Yes_No, 0.8).ShowDialog())
                {
                    // On success the list is rebuilt, so all three collections line up again with
                    // the store's current contents.
                    if (await ConciergeDatabase.v2.Directory.DirectoryManager.RemoveBuilding(buildingList[lbBuildings.SelectedIndex].BuildingID))
                    {
                        LoadBuildingList();
                    }
                    else
                    {
                        new SoltedexMessageBoxV2("Delete Building", "Unable to delete building").ShowDialog();
                    }
                }
            }
        }

        private void btnAddEditUser_Click(object sender, RoutedEventArgs e)
        {
            ShowInputPanel();

            // The Tag of the clicked button chooses the mode, and the switch below fills the panel
            // to match.
            selectAddOrEdit_User = ((Button)sender).Tag.ToString();

            switch (selectAddOrEdit_User)
            {
                case "Add":
                    lblInputTitle.Content       = "Adding New Building";

                    txtAddressLine1.Text        = string.Empty;
                    txtAddressLine2.Text        = string.Empty;
                    txtAddressLine3.Text        = string.Empty;
                    txtAddressLine4.Text        = string.Empty;
                    txtCounty.Text              = string.Empty;
                    txtPostCode.Text            = string.Empty;
                    break;

                case "Edit":
                    lblInputTitle.Content       = "Editing Building";

                    // Edit mode fills the boxes from the selected building; the edit button is
                    // enabled only while a row is selected.
                    txtAddressLine1.Text        = buildingList[lbBuildings.SelectedIndex].AddressLine1;
                    txtAddressLine2.Text        = buildingList[lbBuildings.SelectedIndex].AddressLine2;
                    txtAddressLine3.Text        = buildingList[lbBuildings.SelectedIndex].AddressLine3;
                    txtAddressLine4.Text        = buildingList[lbBuildings.SelectedIndex].AddressLine4;
                    txtCounty.Text              = buildingList[lbBuildings.SelectedIndex].County;
                    txtPostCode.Text            = buildingList[lbBuildings.SelectedIndex].PostCode;
                    break;
            }
        }

        private void HideInputPanel()
        {
            gridInput.Visibility = Visibility.Collapsed;
        }

        private void ShowInputPanel()
        {
            gridInput.Visibility = Visibility.Visible;
        }

        private void btnBack_Click(object sender, RoutedEventArgs e)
        {
            // Confirming only hides the panel; the text boxes and the stored mode stay as they
            // were.
            if ((bool)new SoltedexMessageBoxV2("Confirm Exit", "Are you sure you want to exit?", MessageBoxOption.Yes_No, 0.8).ShowDialog())
            {
                HideInputPanel();
            }
        }

        private async void btnDone_Click(object sender, RoutedEventArgs e)
        {
            bool _ready = new List<bool>()
            {
                Helpers.ValidateText("Address Line 1", txtAddressLine1.Text),
                Helpers.ValidateText("Address Line 2", txtAddressLine2.Text),
                Helpers.ValidateText("County", txtCounty.Text),
                Helpers.ValidateText("Post Code", txtPostCode.Text),
            }.All(x => x);

            // The form stays disabled across the confirmation and the awaited save, so a second
            // Done press cannot submit twice; the last line of this method re-enables it on every
            // path, including a failed save or a declined confirmation.
            gridInput.IsEnabled = btnBack.IsEnabled = btnDone.IsEnabled = false;

            // When any check fails, the save is skipped and control goes straight to the re-enable
            // at the end.
            if (_ready)
            {
                if ((bool)new SoltedexMessageBoxV2("Confirm Submit", "Are you sure all the details are correct for this building?", MessageBoxOption.Yes_No, 0.8).ShowDialog())
                {
                    // The mode set by btnAddEditUser_Click decides whether a new building is
                    // created or the selected one is updated.
                    switch (selectAddOrEdit_User)
                    {
                        case "Add":

                            if (await ConciergeDatabase.v2.Directory.DirectoryManager.AddBuilding(new ConciergeDatabase.v2.Directory.Building()
                            {
                                AddressLine1 = txtAddressLine1.Text,
                                AddressLine2 = txtAddressLine2.Text,
                                AddressLine3 = txtAddressLine3.Text,
                                AddressLine4 = txtAddressLine4.Text,
                                County = txtCounty.Text,
                                PostCode = txtPostCode.Text,
                            }))
                            {
                                new SoltedexMessageBoxV2("Add Building", "Building successfully added").ShowDialog();
                                LoadBuildingList();
                                HideInputPanel();
                            }
                            else
                            {
                                new SoltedexMessageBoxV2("Add Building", "Unable to add building").ShowDialog();
                            }
                            break;

                        case "Edit":

                            // The selected building supplies the fields the form does not show,
                            // such as its BuildingID, while the six address fields are replaced
                            // from the text boxes.
                            ConciergeDatabase.v2.Directory.Building editedBuilding = buildingList[lbBuildings.SelectedIndex];
                            editedBuilding.AddressLine1 = txtAddressLine1.Text;
                            editedBuilding.AddressLine2 = txtAddressLine2.Text;
                            editedBuilding.AddressLine3 = txtAddressLine3.Text;
                            editedBuilding.AddressLine4 = txtAddressLine4.Text;
                            editedBuilding.County = txtCounty.Text;
                            editedBuilding.PostCode = txtPostCode.Text;

                            if (await ConciergeDatabase.v2.Directory.DirectoryManager.EditBuilding(editedBuilding))
                            {
                                new SoltedexMessageBoxV2("Edit Building", "Building successfully edited").ShowDialog();
                                LoadBuildingList();
                                // The panel closes only after a successful save; on failure it
                                // stays open with the entered text so the user can try again.
                                HideInputPanel();
                            }
                            else
                            {
                                new SoltedexMessageBoxV2("Edit Building", "Unable to edit building").ShowDialog();
                            }
                            break;
                    }
                }
            }

            // Runs on every path through the method, so the panel and its buttons are usable again
            // after each attempt.
            gridInput.IsEnabled = btnBack.IsEnabled = btnDone.IsEnabled = true;
        }
    }
}

using ConciergeDatabase.v2.Directory;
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
    /// Interaction logic for ResidentWindowV3.xaml (Advanced Manage Directory): adds, edits and
    /// removes residents with their name, contact, group and room and, when advanced, the room's
    /// numbers and the network entry (IP, MAC, SIP extension, subnet, gateway) as well.
    /// ResidentWindowBasic is this window with advanced off.
    /// </summary>
    public partial class ResidentWindowV3 : Window
    {
        public List<ResidentData> residentList = new List<ResidentData>();
        private List<Group> groupList = new List<Group>();
        private List<Building> buildingList = new List<Building>();
        private string selectAddOrEdit_User = string.Empty;
        private readonly bool _advanced;

        /// <summary>
        /// With advanced false the room's numbers and the network entry are hidden, not checked
        /// and not saved.
        /// </summary>
        public ResidentWindowV3(bool advanced = true)
        {
            InitializeComponent();

            _advanced = advanced;
            if (!_advanced)
                panelAdvanced.Visibility = Visibility.Collapsed;

            // The overlay starts hidden so the list is usable until Add or Edit opens it.
            HideInputPanel();
            LoadResidentList();
        }

        /// <summary>
        /// Rebuilds the group and building choices and the resident list from the database. Any
        /// exception is written to the log file and swallowed.
        /// </summary>
        private async void LoadResidentList()
        {
            try
            {
                groupList = await DirectoryManager.ListGroups();
                buildingList = await DirectoryManager.ListBuildings();
                // ListResidentData gives null on error, which shows as an empty list.
                residentList = await DirectoryManager.ListResidentData() ?? new List<ResidentData>();

                // The combo boxes are filled in the order of groupList and buildingList, so their
                // SelectedIndex addresses those lists.
                cbGroup.Items.Clear();
                groupList.ForEach(x => cbGroup.Items.Add(x.Groups));
                cbBuilding.Items.Clear();
                buildingList.ForEach(x => cbBuilding.Items.Add(string.Join(", ", x.AddressLine1, x.PostCode)));

                lbResidents.Items.Clear();
                for (int i = 0; i < residentList.Count; i++)
                {
                    StackPanel _sp = new StackPanel() { Orientation = Orientation.Horizontal };
                    _sp.Children.Add(new Label() { Content = $"{residentList[i]._room.PlotNumber} - {residentList[i]._resident.Firstname} {residentList[i]._resident.Surname} ({residentList[i]._group.Groups})" });
                    lbResidents.Items.Add(_sp);
                }
            }
            catch (Exception ex)
            {
                Helpers.DebugErrorsToLogFile(Assembly.GetExecutingAssembly(), ex);
            }
        }

        private void lbUser_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            selectAddOrEdit_User    = string.Empty;

            // Edit and Remove index residentList by SelectedIndex, so both need a selected row.
            btnEditUser.IsEnabled   = btnRemoveUser.IsEnabled = lbResidents.SelectedIndex > -1;
        }

        private async void btnRemoveUser_Click(object sender, RoutedEventArgs e)
        {
            selectAddOrEdit_User = string.Empty;
            if (lbResidents.SelectedIndex > -1)
            {
                ResidentData data = residentList[lbResidents.SelectedIndex];
                if ((bool)new SoltedexMessageBoxV2("Confirm Resident Deletion", $"Are you sure you want to delete this resident?\r\n\n{data._resident.Firstname} {data._resident.Surname}", MessageBoxOption.Yes_No, 0.8).ShowDialog())
                {
                    if (await DirectoryManager.RemoveResident(data._resident.ResidentID))
                    {
                        LoadResidentList();
                    }
                    else
                    {
                        new SoltedexMessageBoxV2("Delete Resident", "Unable to delete resident").ShowDialog();
                    }
                }
            }
        }

        private void btnAddEditUser_Click(object sender, RoutedEventArgs e)
        {
            ShowInputPanel();

            // The Tag value must match the case labels below and in btnDone_Click exactly.
            selectAddOrEdit_User = ((Button)sender).Tag.ToString();

            switch (selectAddOrEdit_User)
            {
                case "Add":
                    lblInputTitle.Content       = "Adding New Resident";

                    txtFirstname.Text           = string.Empty;
                    txtSurname.Text             = string.Empty;
                    txtEmail.Text               = string.Empty;
                    txtPhoneNumber.Text         = string.Empty;
                    txtPlotNumber.Text          = string.Empty;
                    cbGroup.SelectedIndex       = -1;
                    cbBuilding.SelectedIndex    = -1;
                    chkIsMaster.IsChecked       = true;
                    txtSiteNumber.Text          = string.Empty;
                    txtBuildingNumber.Text      = string.Empty;
                    txtFloorNumber.Text         = string.Empty;
                    txtRoomNumber.Text          = string.Empty;
                    txtIpAddress.Text           = string.Empty;
                    txtMacAddress.Text          = string.Empty;
                    txtSipExtension.Text        = string.Empty;
                    txtSubnet.Text              = string.Empty;
                    txtGateway.Text             = string.Empty;
                    break;

                case "Edit":
                    lblInputTitle.Content       = "Editing Resident";

                    // Edit is only enabled while a row is selected. A group or building that no
                    // longer exists leaves its box unselected (-1).
                    ResidentData data           = residentList[lbResidents.SelectedIndex];
                    txtFirstname.Text           = data._resident.Firstname;
                    txtSurname.Text             = data._resident.Surname;
                    txtEmail.Text               = data._resident.Email;
                    txtPhoneNumber.Text         = data._resident.PhoneNumber;
                    txtPlotNumber.Text          = data._room.PlotNumber.ToString();
                    cbGroup.SelectedIndex       = groupList.FindIndex(x => x.GroupID == data._resident.GroupID);
                    cbBuilding.SelectedIndex    = buildingList.FindIndex(x => x.BuildingID == data._room.BuildingID);
                    chkIsMaster.IsChecked       = data._room.IsMaster;
                    txtSiteNumber.Text          = data._room.SiteNumber.ToString();
                    txtBuildingNumber.Text      = data._room.BuildingNumber.ToString();
                    txtFloorNumber.Text         = data._room.FloorNumber.ToString();
                    txtRoomNumber.Text          = data._room.RoomNumber.ToString();
                    txtIpAddress.Text           = data._network.IpAddress;
                    txtMacAddress.Text          = data._network.MacAddress;
                    txtSipExtension.Text        = data._network.SipExtention.ToString();
                    txtSubnet.Text              = data._network.Subnet;
                    txtGateway.Text             = data._network.Gateway;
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
            if ((bool)new SoltedexMessageBoxV2("Confirm Exit", "Are you sure you want to exit?", MessageBoxOption.Yes_No, 0.8).ShowDialog())
            {
                HideInputPanel();
            }
        }

        /// <summary>
        /// True when the text is a whole number from 0 to max; otherwise reports it and gives
        /// false.
        /// </summary>
        internal static bool ValidateNumber(string propertyName, string text, long max, out long value)
        {
            if (long.TryParse(text, out value) && value >= 0 && value <= max)
                return true;
            new SoltedexMessageBoxV2("Number Formatting Error", $"{propertyName} is not in a valid numbering format!", MessageBoxOption.OK, 0.8).ShowDialog();
            return false;
        }

        private async void btnDone_Click(object sender, RoutedEventArgs e)
        {
            // Every check runs, so each faulty field gets its own report. Email, phone number and
            // MAC address are optional; an email that is given must be valid.
            long siteNumber = 0, buildingNumber = 0, floorNumber = 0, roomNumber = 0, sipExtension = 0;
            List<bool> checks = new List<bool>()
            {
                Helpers.ValidateText("First Name", txtFirstname.Text),
                Helpers.ValidateText("Surname", txtSurname.Text),
                string.IsNullOrWhiteSpace(txtEmail.Text) || Helpers.IsValidEmail("Email", txtEmail.Text),
                Helpers.ValidateComboBox("Group", cbGroup.SelectedIndex),
                Helpers.ValidateComboBox("Building", cbBuilding.SelectedIndex),
                ValidateNumber("Plot Number", txtPlotNumber.Text, long.MaxValue, out long plotNumber),
            };
            if (_advanced)
            {
                checks.AddRange(new[]
                {
                    ValidateNumber("Site Number", txtSiteNumber.Text, int.MaxValue, out siteNumber),
                    ValidateNumber("Building Number", txtBuildingNumber.Text, int.MaxValue, out buildingNumber),
                    ValidateNumber("Floor Number", txtFloorNumber.Text, int.MaxValue, out floorNumber),
                    ValidateNumber("Room Number", txtRoomNumber.Text, int.MaxValue, out roomNumber),
                    Helpers.ValidateIPv4("IP Address", txtIpAddress.Text),
                    ValidateNumber("SIP Extension", txtSipExtension.Text, long.MaxValue, out sipExtension),
                    Helpers.ValidateIPv4("Subnet", txtSubnet.Text),
                    Helpers.ValidateIPv4("Gateway", txtGateway.Text),
                });
            }
            bool _ready = checks.All(x => x);

            // The form stays disabled across the confirmation and the awaited save, so a second
            // Done press cannot submit twice.
            gridInput.IsEnabled = btnBack.IsEnabled = btnDone.IsEnabled = false;

            if (_ready)
            {
                if ((bool)new SoltedexMessageBoxV2("Confirm Submit", "Are you sure all the details are correct for this resident?", MessageBoxOption.Yes_No, 0.8).ShowDialog())
                {
                    // On Add the entries are new; on Edit the cached ones are changed in place, as
                    // in BuildingWindow, and the next load replaces them.
                    ResidentData data = selectAddOrEdit_User == "Edit" ? residentList[lbResidents.SelectedIndex] : new ResidentData();
                    data._resident.Firstname    = txtFirstname.Text;
                    data._resident.Surname      = txtSurname.Text;
                    data._resident.Email        = txtEmail.Text;
                    data._resident.PhoneNumber  = txtPhoneNumber.Text;
                    data._resident.GroupID      = groupList[cbGroup.SelectedIndex].GroupID;
                    data._room.BuildingID       = buildingList[cbBuilding.SelectedIndex].BuildingID;
                    data._room.PlotNumber       = plotNumber;
                    data._room.IsMaster         = chkIsMaster.IsChecked == true;
                    if (_advanced)
                    {
                        data._room.SiteNumber       = (int)siteNumber;
                        data._room.BuildingNumber   = (int)buildingNumber;
                        data._room.FloorNumber      = (int)floorNumber;
                        data._room.RoomNumber       = (int)roomNumber;
                        data._network.IpAddress     = txtIpAddress.Text;
                        data._network.MacAddress    = txtMacAddress.Text;
                        data._network.SipExtention  = sipExtension;
                        data._network.Subnet        = txtSubnet.Text;
                        data._network.Gateway       = txtGateway.Text;
                    }

                    // A resident listed without a network entry has NetworkID 0, which
                    // EditResident adds rather than updates. The basic window has no network
                    // entry, so null leaves it as it is.
                    Network network = _advanced ? data._network : null;
                    switch (selectAddOrEdit_User)
                    {
                        case "Add":
                            if (await DirectoryManager.AddResident(data._resident, data._room, network))
                            {
                                new SoltedexMessageBoxV2("Add Resident", "Resident successfully added").ShowDialog();
                                LoadResidentList();
                                HideInputPanel();
                            }
                            else
                            {
                                new SoltedexMessageBoxV2("Add Resident", "Unable to add resident").ShowDialog();
                            }
                            break;

                        case "Edit":
                            if (await DirectoryManager.EditResident(data._resident, data._room, network))
                            {
                                new SoltedexMessageBoxV2("Edit Resident", "Resident successfully edited").ShowDialog();
                                LoadResidentList();
                                HideInputPanel();
                            }
                            else
                            {
                                new SoltedexMessageBoxV2("Edit Resident", "Unable to edit resident").ShowDialog();
                            }
                            break;
                    }
                }
            }

            gridInput.IsEnabled = btnBack.IsEnabled = btnDone.IsEnabled = true;
        }
    }
}

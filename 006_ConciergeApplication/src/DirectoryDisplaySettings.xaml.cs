/*
 * Edits the directory display flags in a dialog. The constructor unpacks the stored setting into a
 * bit array whose positions are the DirectoryDisplay enum values and ticks one checkbox per flag.
 * Each checkbox click then writes its own bit back. OK packs the bits into bytes, stores the first
 * byte in the layout settings, awaits the save and closes with a true result. Cancel closes with
 * false and leaves the setting untouched.
 */
using ConciergeApplication.Settings;
using System.Collections;
using System.Windows;
using System.Linq;
using System;

namespace ConciergeApplication
{
    /// <summary>
    /// Interaction logic for DirectoryDisplaySettings.xaml
    /// </summary>
    public partial class DirectoryDisplaySettings : Window
    {

        /// <summary>
        /// Working copy of the flags, shared by every handler. It holds 16 bits because the setting
        /// is converted from a two-byte short.
        /// </summary>
        BitArray _DisplayConfigBits;
        public DirectoryDisplaySettings()
        {
            InitializeComponent();

            // Bit 0 of the array is the lowest bit of the first byte. On a little-endian machine
            // that is the low byte of the short, so a stored value of 5 sets positions 0 and 2,
            // and the checkbox whose enum value is 2 starts checked.
            _DisplayConfigBits = new BitArray(BitConverter.GetBytes((short) AppSettings.Config.Layout.DirectoryDisplay)
                                                .ToArray());

            cbDispRoom.IsChecked = _DisplayConfigBits.Get( (int)Enums.DirectoryDisplay.Room);
            cbDispFloor.IsChecked = _DisplayConfigBits.Get((int)Enums.DirectoryDisplay.Floor);
            cbDispBuilding.IsChecked = _DisplayConfigBits.Get((int)Enums.DirectoryDisplay.Building);
            cbDispSite.IsChecked = _DisplayConfigBits.Get((int)Enums.DirectoryDisplay.Site);
            cbDispDoor.IsChecked = _DisplayConfigBits.Get((int)Enums.DirectoryDisplay.Door);

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            // Length is 16, which gives two bytes, but only the first is stored, so only flag
            // positions 0 to 7 are written back to the setting.
            byte[] bytearray = new byte[_DisplayConfigBits.Length / 8];

            _DisplayConfigBits.CopyTo(bytearray, 0);

            AppSettings.Config.Layout.DirectoryDisplay = bytearray[0];

            await AppSettings.Save();

            DialogResult = true;
            Close();
        }

        private void SetBits_Click(object sender, RoutedEventArgs e)
        {
            // Clearing first drops any bit not backed by one of the five checkboxes. Each cast
            // from IsChecked throws if a box is in the indeterminate null state.
            _DisplayConfigBits.SetAll(false);

            _DisplayConfigBits.Set((int)Enums.DirectoryDisplay.Room, (bool)cbDispRoom.IsChecked);
            _DisplayConfigBits.Set((int)Enums.DirectoryDisplay.Floor, (bool)cbDispFloor.IsChecked);
            _DisplayConfigBits.Set((int)Enums.DirectoryDisplay.Building, (bool)cbDispBuilding.IsChecked);
            _DisplayConfigBits.Set((int)Enums.DirectoryDisplay.Site, (bool)cbDispSite.IsChecked);
            _DisplayConfigBits.Set((int)Enums.DirectoryDisplay.Door, (bool)cbDispDoor.IsChecked);

        }
        private void cbDispDoor_Click(object sender, RoutedEventArgs e)
        {
            _DisplayConfigBits.Set((int)Enums.DirectoryDisplay.Door, (bool)cbDispDoor.IsChecked);
        }

        private void cbDispSite_Click(object sender, RoutedEventArgs e)
        {
            _DisplayConfigBits.Set((int)Enums.DirectoryDisplay.Site, (bool)cbDispSite.IsChecked);
        }

        private void cbDispBuilding_Click(object sender, RoutedEventArgs e)
        {
            _DisplayConfigBits.Set((int)Enums.DirectoryDisplay.Building, (bool)cbDispBuilding.IsChecked);
        }

        private void cbDispFloor_Click(object sender, RoutedEventArgs e)
        {
            _DisplayConfigBits.Set((int)Enums.DirectoryDisplay.Floor, (bool)cbDispFloor.IsChecked);
        }

        private void cbDispRoom_Click(object sender, RoutedEventArgs e)
        {
            _DisplayConfigBits.Set((int)Enums.DirectoryDisplay.Room, (bool)cbDispRoom.IsChecked);
        }
    }
}

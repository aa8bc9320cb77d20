/*
 * Dialog for turning elevator control on or off. The checkbox mirrors the stored flag and enables
 * or disables the main grid as it changes; only OK writes the flag to the settings and saves it.
 */
using ConciergeApplication.Settings;
using System.Windows;

namespace ConciergeApplication
{
    /// <summary>
    /// Interaction logic for ElevatorSetup.xaml
    /// </summary>
    public partial class ElevatorSetup : Window
    {
        public ElevatorSetup()
        {
            InitializeComponent();
            // One assignment sets both the grid's enabled state and the checkbox from the same
            // stored value, so they start in step.
            chkEnabled.IsChecked = (mainGrid.IsEnabled = AppSettings.Config.Layout.EnableElevatorControl);
        }

        private void chkEnabled_CheckState(object sender, RoutedEventArgs e)
        {
            mainGrid.IsEnabled = (sender as System.Windows.Controls.CheckBox).IsChecked.Value;
        }
        private async void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            AppSettings.Config.Layout.EnableElevatorControl = chkEnabled.IsChecked.Value;
            await AppSettings.Save();
            
            DialogResult = true;
            Close();
        }
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }
    }
}

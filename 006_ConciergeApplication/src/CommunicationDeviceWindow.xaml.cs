/*
 * Lists the soft phone's cameras and speakers in drop-downs and preselects the saved defaults. On
 * OK it stores the chosen devices in the audio settings, applies the camera and ringer to the
 * phone's media, saves, and closes. Each combo box is filled in the same order as its device list,
 * so a selected index is used directly as a list index. The speaker and ringer boxes are both
 * filled from one speaker list.
 */
using ConciergeApplication.Settings;
using VelraVia;
using Ozeki.Media;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace ConciergeApplication
{
    /// <summary>
    /// Interaction logic for CommunicationDeviceWindow.xaml
    /// </summary>
    public partial class CommunicationDeviceWindow : Window
    {
        /// <summary>
        /// These lists are kept for the window's lifetime so OK can map a selected combo index back
        /// to the device listed at that position.
        /// </summary>
        List<VideoDeviceInfo> Camera;
        List<AudioDeviceInfo> Speaker;
        List<AudioDeviceInfo> Ringer;
        public CommunicationDeviceWindow()
        {
            InitializeComponent();
            Camera = ConciergeUI.Current.softPhone.Media.Cameras;
            // Speaker and Ringer refer to the same list, so both boxes hold the same devices at
            // the same positions; the loop below uses Speaker.Count for both.
            Speaker = Ringer = ConciergeUI.Current.softPhone.Media.Speakers;
            for (int i = 0; i < Camera.Count; i++)
            {
                cbCamera.Items.Add(Camera[i].Name);
            }
         
            for (int i = 0; i < Speaker.Count; i++)
            {
                cbRinger.Items.Add(Ringer[i].ProductName);
                cbSpeaker.Items.Add(Speaker[i].ProductName);
            }

            if (!string.IsNullOrEmpty(AppSettings.Config.Audio.DefaultCamera))
            {
                // The camera default is matched by MonikerString, the value OK stores. With no
                // match, FindIndex gives -1 and the box stays unselected.
                int result = Camera.FindIndex(x => x.MonikerString == AppSettings.Config.Audio.DefaultCamera);
                if (result > -1)
                {
                    cbCamera.SelectedIndex = result;
                }
            }
            if (!string.IsNullOrEmpty(AppSettings.Config.Audio.DefaultSpeaker) )
            {
                // Speaker and ringer defaults are matched by DeviceID, the value OK stores for
                // them.
                int result = Speaker.FindIndex(x => x.DeviceID == AppSettings.Config.Audio.DefaultSpeaker);
                if(result > -1)
                {
                    cbSpeaker.SelectedIndex = result;
                }
            }
            if (!string.IsNullOrEmpty(AppSettings.Config.Audio.DefaultRinger))
            {
                int result = Ringer.FindIndex(x => x.DeviceID == AppSettings.Config.Audio.DefaultRinger);
                if (result > -1)
                {
                    cbRinger.SelectedIndex = result;
                }
            }
        }

        private void cbMicrophone_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void cbCamera_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void cbSpeaker_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void cbRinger_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {

        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = false;
            Close();
        }

        private async void btnOk_Click(object sender, RoutedEventArgs e)
        {
            
            // An index of -1 means nothing is selected, so the stored default and the active
            // device stay as they were.
            if(cbCamera.SelectedIndex > -1)
            {
                // The setting keeps the MonikerString, while the phone is switched using the
                // DeviceID.
                AppSettings.Config.Audio.DefaultCamera = Camera[cbCamera.SelectedIndex].MonikerString;
                ConciergeUI.Current.softPhone.Media.ChangeCamera(Camera[cbCamera.SelectedIndex].DeviceID);
            }

            if (cbRinger.SelectedIndex > -1)
            {
                AppSettings.Config.Audio.DefaultRinger = Ringer[cbRinger.SelectedIndex].DeviceID;
                // The ringer choice is passed to ChangeSpeaker, while the speaker choice below is
                // only stored in settings.
                ConciergeUI.Current.softPhone.Media.ChangeSpeaker(Ringer[cbRinger.SelectedIndex]);
            }

            if (cbSpeaker.SelectedIndex > -1)
            {
                AppSettings.Config.Audio.DefaultSpeaker = Speaker[cbSpeaker.SelectedIndex].DeviceID;
            }

            // Settings are saved after all three choices are applied, and the dialog closes with a
            // true result.
            await AppSettings.Save();

            // close the form
            DialogResult = true;
            Close();
        }
    }
}

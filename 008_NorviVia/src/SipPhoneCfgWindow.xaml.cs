/*
 * Shows a dialog for editing a SipSettings object and displays a registration state that it never
 * changes. The Loaded handler copies the settings into the controls. The direct-IP checkbox
 * handlers enable or disable the registration fields. Start writes the control values back into
 * the same settings instance the caller passed in and closes with DialogResult true. Cancel closes
 * without writing anything, so the caller's object is left as it was.
 */
using System.Windows;

namespace NorviVia
{
    /// <summary>
    /// Interaction logic for SipPhoneCfgWindow.xaml
    /// </summary>
    public partial class SipPhoneCfgWindow : Window
    {
        /// <summary>
        /// The caller's own instance, not a copy, so edits made by btnStart_Click are visible to
        /// the caller.
        /// </summary>
        internal SipSettings _settings;
        private Ozeki.VoIP.RegState _sipRegistration;
        public SipSettings Settings { get => _settings; set => _settings = value; }
        private Ozeki.VoIP.RegState SipRegistration { get => _sipRegistration; set => _sipRegistration = value; }

        /// <summary>
        /// Filling the controls is deferred to Loaded rather than done here after
        /// InitializeComponent.
        /// </summary>
        public SipPhoneCfgWindow(SipSettings settings, Ozeki.VoIP.RegState regStatus)
        {
            InitializeComponent();
            _settings = settings;
            _sipRegistration = regStatus;
            Loaded += SipPhoneCfgWindow_Loaded;
        }

        private void SipPhoneCfgWindow_Loaded(object sender, RoutedEventArgs e)
        {
            cbDirectIpCall.IsChecked = _settings.IsDirectCalling;
            cbRegisterWithDomain.IsChecked = _settings.RegistrationRequired;
            tbUserName.Text = _settings.UserName;
            tbDisplayName.Text = _settings.DisplayName;
            tbAuthenticationId.Text = _settings.AuthenticationId;
            tbPassword.Password = _settings.RegisterPassword;
            tbDomain.Text = _settings.DomainHost;
            tbSIPPort.Text = _settings.DomainPort.ToString();
            // The registration state is shown as its ToString text and is read-only for this
            // window.
            tbRegistrationStatus.Text = _sipRegistration.ToString();
        }

        /// <summary>
        /// Direct IP calling needs no registrar, so the credential and domain fields are locked;
        /// display name and SIP port stay editable.
        /// </summary>
        private void cbDirectIpCall_Checked(object sender, RoutedEventArgs e)
        {
            cbRegisterWithDomain.IsEnabled = false;
            tbUserName.IsEnabled = false;
            tbAuthenticationId.IsEnabled = false;
            tbPassword.IsEnabled = false;
            tbDomain.IsEnabled = false;
        }

        /// <summary>
        /// Reverses exactly the controls disabled in cbDirectIpCall_Checked.
        /// </summary>
        private void cbDirectIpCall_Unchecked(object sender, RoutedEventArgs e)
        {
            cbRegisterWithDomain.IsEnabled = true;
            tbUserName.IsEnabled = true;
            tbAuthenticationId.IsEnabled = true;
            tbPassword.IsEnabled = true;
            tbDomain.IsEnabled = true;
        }

        /// <summary>
        /// DialogResult is never set on this path, so a ShowDialog caller gets false and the
        /// settings object is left unchanged.
        /// </summary>
        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void btnStart_Click(object sender, RoutedEventArgs e)
        {
            // Values are read even from disabled controls, so fields hidden by direct calling keep
            // whatever they last held.
            _settings.IsDirectCalling = cbDirectIpCall.IsChecked.Value;
            _settings.RegistrationRequired = cbRegisterWithDomain.IsChecked.Value;
            _settings.UserName = tbUserName.Text;
            _settings.DisplayName = tbDisplayName.Text;
            _settings.AuthenticationId = tbAuthenticationId.Text;
            _settings.RegisterPassword = tbPassword.Password;
            _settings.DomainHost = tbDomain.Text;
            int port;
            // Any text that is not a valid integer, such as "abc" or an empty box, falls back to
            // 5060 rather than to the class default.
            if (int.TryParse(tbSIPPort.Text, out port))
            {
                _settings.DomainPort = port;
            }
            else
            {
                _settings.DomainPort = 5060;
            }
            // Signals acceptance to a ShowDialog caller, which can then read the updated Settings.
            DialogResult = true;
            Close();
        }
    }
}

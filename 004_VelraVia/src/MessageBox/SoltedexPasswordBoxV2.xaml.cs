namespace VelraVia.MessageBox
{
    using System.Security;
    using System.Windows;

    /// <summary>
    /// Interaction logic for SoltedexPasswordBoxV2.xaml
    /// </summary>
    public partial class SoltedexPasswordBoxV2 : Window
    {
        /// <summary>
        /// The password typed, as the password box holds it; the caller disposes it.
        /// </summary>
        public SecureString Password { get; private set; } = new SecureString();

        public SoltedexPasswordBoxV2(string windowTitle, string title, string message, bool cancellable, double opacity)
        {
            this.InitializeComponent();

            this.Title = windowTitle;
            this.Opacity = opacity;
            this.txtMbTitle.Text = title;
            this.txtMbContent.Text = message;
            this.btnCancel.Visibility = cancellable ? Visibility.Visible : Visibility.Collapsed;
            this.Loaded += (s, e) => this.pwbPassword.Focus();
        }

        private void btnOk_Click(object sender, RoutedEventArgs e)
        {
            this.Password = this.pwbPassword.SecurePassword;
            this.DialogResult = true;
        }
    }
}

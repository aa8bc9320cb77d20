/*
 * A modal message window whose text, button labels and result are set by the constructor. The
 * shorter constructors reuse the title as the window title and pass an opacity of 1.
 */
namespace VelraVia.MessageBox
{
    using System.Windows;

    /// <summary>
    /// Interaction logic for SoltedexMessageBoxV2.xaml
    /// </summary>
    public partial class SoltedexMessageBoxV2 : Window
    {
        public SoltedexMessageBoxV2(string title, string message)
            : this(title, title, message, MessageBoxOption.OK, 1)
        {
        }

        public SoltedexMessageBoxV2(string title, string message, MessageBoxOption option)
            : this(title, title, message, option, 1)
        {
        }

        public SoltedexMessageBoxV2(string title, string message, MessageBoxOption option, double opacity)
            : this(title, title, message, option, opacity)
        {
        }

        /// <summary>
        /// ShowDialog gives true for OK or Yes and false for Cancel or No.
        /// </summary>
        public SoltedexMessageBoxV2(string windowTitle, string title, string message, MessageBoxOption option, double opacity)
        {
            this.InitializeComponent();

            this.Title = windowTitle;
            this.Opacity = opacity;
            this.txtMbTitle.Text = title;
            this.txtMbContent.Text = message;
            // YesNo labels the buttons Yes and No, and any other option labels them OK and Cancel.
            // Only OK hides the negative button, leaving a single choice.
            this.btnPositive.Content = option == MessageBoxOption.YesNo ? "Yes" : "OK";
            this.btnNegative.Content = option == MessageBoxOption.YesNo ? "No" : "Cancel";
            this.btnNegative.Visibility = option == MessageBoxOption.OK ? Visibility.Collapsed : Visibility.Visible;
        }

        private void btnPositive_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog, and ShowDialog then
            // returns this value.
            this.DialogResult = true;
        }

        private void btnNegative_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
        }
    }
}

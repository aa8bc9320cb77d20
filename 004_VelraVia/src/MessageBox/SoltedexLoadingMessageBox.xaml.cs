/*
 * Shows and hides a loading overlay. ShowLoading sets the text, makes the control visible and
 * starts loadingControl's animation. UpdateLoading changes only the text, and HideLoading stops
 * the animation before collapsing the control.
 */
namespace VelraVia.MessageBox
{
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SoltedexLoadingMessageBox.xaml: a loading overlay over its window.
    /// </summary>
    public partial class SoltedexLoadingMessageBox : UserControl
    {
        public SoltedexLoadingMessageBox()
        {
            this.InitializeComponent();
        }

        public void ShowLoading(string text)
        {
            this.txtLoading.Text = text;
            this.Visibility = Visibility.Visible;
            this.loadingControl.Start();
        }

        public void UpdateLoading(string text)
        {
            this.txtLoading.Text = text;
        }

        public void HideLoading()
        {
            this.loadingControl.Stop();
            this.Visibility = Visibility.Collapsed;
        }
    }
}

/*
 * Shows a message panel inside the window with up to three buttons and lets callers await which
 * one was pressed. The panel's Tag holds the shared state: each show sets it to 0, and each button
 * click sets it to that button's position, 1 to 3, and hides the panel. ShowDialogMessageBox shows
 * the panel, then checks Tag from a background task every 200 ms until it is above 0. It maps
 * position 1 to true, 3 to null and any other value to false. Button labels and visibility are set
 * from the MessageBoxButton value before each show.
 */
namespace VelraVia.MessageBox
{
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;

    /// <summary>
    /// Interaction logic for SoltedexWindowedMessageBox.xaml
    /// </summary>
    public partial class SoltedexWindowedMessageBox : UserControl
    {
        public SoltedexWindowedMessageBox()
        {
            this.InitializeComponent();

            // Hooking Loaded keeps the panel collapsed until one of the show methods is called.
            this.Loaded += this.SoltedexWindowedMessageBox_Loaded;
        }

        private void SoltedexWindowedMessageBox_Loaded(object sender, RoutedEventArgs e)
        {
            this.MessageBoxPanel.Visibility = Visibility.Collapsed;
        }

        private void btnPos_1_MessageBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // ShowDialogMessageBox reads Tag 1 as true. OK and Yes are placed in this position.
            this.MessageBoxPanel.Tag = 1;
            this.MessageBoxPanel.Visibility = System.Windows.Visibility.Collapsed;

            // clear the content
            this.txtMbTitle.Text = this.txtMbContent.Text = string.Empty;
        }

        private void btnPos_2_MessageBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Tag 2 maps to false. This position holds Close, Cancel or No, depending on the
            // layout.
            this.MessageBoxPanel.Tag = 2;
            this.MessageBoxPanel.Visibility = System.Windows.Visibility.Collapsed;

            // clear the content
            this.txtMbTitle.Text = this.txtMbContent.Text = string.Empty;
        }

        private void btnPos_3_MessageBox_Click(object sender, System.Windows.RoutedEventArgs e)
        {
            // Tag 3 maps to null. Only the YesNoCancel layout shows this button, labelled Cancel.
            this.MessageBoxPanel.Tag = 3;
            this.MessageBoxPanel.Visibility = System.Windows.Visibility.Collapsed;

            // clear the content
            this.txtMbTitle.Text = this.txtMbContent.Text = string.Empty;
        }

        /// <summary>
        /// This only hides the panel and leaves Tag unchanged, so a pending ShowDialogMessageBox
        /// keeps waiting for a value above 0.
        /// </summary>
        public void HideMessageBox()
        {
            this.MessageBoxPanel.Visibility = System.Windows.Visibility.Collapsed;
        }

        public void ShowMessageBox(string title, string content, MessageBoxButton? button = null)
        {
            // With no button choice, only the middle button shows, labelled Close. A dialog shown
            // this way therefore returns false when it is closed.
            if (button == null)
            {
                this.btnPos_1.Content = string.Empty;
                this.btnPos_2.Content = "Close";
                this.btnPos_3.Content = string.Empty;
                this.btnPos_1.Visibility = System.Windows.Visibility.Collapsed;
                this.btnPos_2.Visibility = System.Windows.Visibility.Visible;
                this.btnPos_3.Visibility = System.Windows.Visibility.Collapsed;
            }
            else if (button.HasValue)
            {
                switch (button)
                {
                    case MessageBoxButton.OK:
                        this.btnPos_1.Content = "OK";
                        this.btnPos_2.Content = string.Empty;
                        this.btnPos_3.Content = string.Empty;
                        this.btnPos_1.Visibility = System.Windows.Visibility.Visible;
                        this.btnPos_2.Visibility = System.Windows.Visibility.Collapsed;
                        this.btnPos_3.Visibility = System.Windows.Visibility.Collapsed;

                        break;

                    case MessageBoxButton.OKCancel:
                        this.btnPos_1.Content = "OK";
                        this.btnPos_2.Content = "Cancel";
                        this.btnPos_3.Content = string.Empty;
                        this.btnPos_1.Visibility = System.Windows.Visibility.Visible;
                        this.btnPos_2.Visibility = System.Windows.Visibility.Visible;
                        this.btnPos_3.Visibility = System.Windows.Visibility.Collapsed;

                        break;

                    case MessageBoxButton.YesNo:
                        this.btnPos_1.Content = "Yes";
                        this.btnPos_2.Content = "No";
                        this.btnPos_3.Content = string.Empty;
                        this.btnPos_1.Visibility = System.Windows.Visibility.Visible;
                        this.btnPos_2.Visibility = System.Windows.Visibility.Visible;
                        this.btnPos_3.Visibility = System.Windows.Visibility.Collapsed;

                        break;

                    case MessageBoxButton.YesNoCancel:
                        this.btnPos_1.Content = "Yes";
                        this.btnPos_2.Content = "No";
                        this.btnPos_3.Content = "Cancel";
                        this.btnPos_1.Visibility = System.Windows.Visibility.Visible;
                        this.btnPos_2.Visibility = System.Windows.Visibility.Visible;
                        this.btnPos_3.Visibility = System.Windows.Visibility.Visible;

                        break;
                }
            }

            // Resetting Tag to 0 marks the panel as open. Without the reset, a value left over
            // from an earlier click would end the next dialog's wait at once.
            this.MessageBoxPanel.Tag = 0;
            this.MessageBoxPanel.Visibility = System.Windows.Visibility.Visible;
            this.txtMbTitle.Text = title;
            this.txtMbContent.Text = content;
            this.btnPos_2.Focus();
        }

        /// <summary>
        /// Every button is hidden and Tag is left at 0, so the panel stays on screen until
        /// HideMessageBox or another show call changes it.
        /// </summary>
        public void ShowNotification(string title, string content)
        {
            this.btnPos_1.Visibility = System.Windows.Visibility.Collapsed;
            this.btnPos_2.Visibility = System.Windows.Visibility.Collapsed;
            this.btnPos_3.Visibility = System.Windows.Visibility.Collapsed;
            this.MessageBoxPanel.Tag = 0;
            this.MessageBoxPanel.Visibility = System.Windows.Visibility.Visible;
            this.txtMbTitle.Text = title;
            this.txtMbContent.Text = content;
        }

        public async Task<bool?> ShowDialogMessageBox(string title, string content, MessageBoxButton? button = null)
        {
            this.ShowMessageBox(title, content, button);

            // The wait runs on the thread pool so the UI thread stays free to handle the clicks.
            // Tag belongs to a UI element, so each check goes through Dispatcher.Invoke.
            await Task.Run(async () =>
            {
                while (true)
                {
                    bool exit = false;

                    this.Dispatcher.Invoke(() =>
                    {
                        if ((int)this.MessageBoxPanel.Tag > 0)
                        {
                            exit = true;
                        }
                    });

                    if (exit)
                    {
                        break;
                    }

                    // Because of this interval, the result can arrive up to about 200 ms after the
                    // click.
                    await Task.Delay(200);
                }
            });

            // Example: in the YesNoCancel layout, clicking Cancel sets Tag to 3 and returns null,
            // while clicking No sets 2 and returns false.
            if ((int)this.MessageBoxPanel.Tag == 1)
            {
                return true;
            }
            else if ((int)this.MessageBoxPanel.Tag == 3)
            {
                return null;
            }
            else
            {
                return false;
            }
        }
    }
}

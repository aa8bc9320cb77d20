using System;
using System.Windows;
using System.Windows.Media.Animation;

namespace VelraVia
{
    /// <summary>
    /// Interaction logic for LoadingScreen.xaml
    /// </summary>
    public partial class LoadingScreen : Window
    {
        public static LoadingScreen Current { get; set; }

        public LoadingScreen(string AppID, string title = "", bool beta = false)
        {
            // The most recently constructed instance replaces any earlier one as Current.
            Current = this;

            InitializeComponent();

            // Blur is enabled after InitializeComponent so it applies to the window once its
            // content exists.
            WindowBlur.SetIsEnabled(this, true);

            this.Title = title;
            this.lblSoftware.Content = AppID;

            //if current build is BETA then show the logo else hide it.
            if (beta)
            {
                this.imgBeta.Visibility = Visibility.Visible;
            }
            else
            {
                this.imgBeta.Visibility = Visibility.Hidden;
            }
        }

        //#########################################################################
        // Name: SetProgressBar
        // Purpose: This function sets the loading screen's text and animates the
        //   progress bar to the given value.
        //#########################################################################
        public void SetProgressBar(int progress, string text = "")
        {
            // The window is brought to the front on each update so other windows opening during
            // loading do not hide it.
            this.Activate();

            //set the loading text
            if (string.IsNullOrEmpty(text))
            {
                lblLoadingText.Content = "Loading Please Wait...";
            }
            else
            {
                lblLoadingText.Content = $"{text}...";
            }

            // Starting from the current value keeps the bar moving forward from where it is; if an
            // earlier animation is still running, the new one replaces it.
            DoubleAnimation pbStatusAnimation = new DoubleAnimation()
            {
                From = pbStatus.Value,
                To = progress,
                Duration = TimeSpan.FromMilliseconds(500)
            };

            //User Interface Tasks
            pbStatus.BeginAnimation(System.Windows.Controls.Primitives.RangeBase.ValueProperty, pbStatusAnimation);
        }
    } // Class end
}// Namespace end

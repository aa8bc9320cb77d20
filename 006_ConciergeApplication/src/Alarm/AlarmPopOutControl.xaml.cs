/*
 * Provides a clickable alarm button. While IsAlarm is true, its background flashes between
 * OrangeRed and Yellow and its alert image shows. Setting IsAlarm false hides the image, stops the
 * flash and returns the button to the "Soltedex Red" resource. Clicks are passed on through
 * Clicked.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ConciergeApplication.Alarm
{
    /// <summary>
    /// Interaction logic for AlarmPopOutControl.xaml
    /// </summary>
    public partial class AlarmPopOutControl : UserControl
    {
        bool _isAlarm;
        Storyboard myColorAnimatedButtonStoryboard;
        ColorAnimation colorAnimation;
        SolidColorBrush myBackgroundBrush = new SolidColorBrush();

        public event EventHandler Clicked;

        #region Constructors
        public AlarmPopOutControl()
        {
            InitializeComponent();
            try
            {
                // If the name is already registered, the exception is swallowed and construction
                // goes on.
                RegisterName("myAnimatedBrush", myBackgroundBrush);
            }
            catch
            {
            }
        }
        protected virtual void OnClicked()
        {
            Clicked?.Invoke(this, new EventArgs());
        }
        #endregion Constructors

        #region Private Methods
        public void TriggeredAlarm()
        {
        }
        private void EnableAnimationFade()
        {
            // The brush becomes the button background, so the storyboard, which finds it by name,
            // animates what is shown; each colour leg takes 500 ms and reverses forever.
            myBackgroundBrush.Color = Colors.Transparent;
            btn.Background = myBackgroundBrush;

            colorAnimation = new ColorAnimation
            {
                Duration = TimeSpan.FromMilliseconds(500),
                From = Colors.OrangeRed,
                To = Colors.Yellow,
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new SineEase(),
                AutoReverse = true
            };

            Storyboard.SetTargetName(colorAnimation, "myAnimatedBrush");
            Storyboard.SetTargetProperty(colorAnimation, new PropertyPath(SolidColorBrush.ColorProperty));

            myColorAnimatedButtonStoryboard = new Storyboard();
            myColorAnimatedButtonStoryboard.Children.Add(colorAnimation);

            myColorAnimatedButtonStoryboard.Begin(btn);
        }

        private void DisableAnimationFade()
        {
            // Null before the first alarm, in which case only the background is reset.
            if (myColorAnimatedButtonStoryboard != null)
            {
                myColorAnimatedButtonStoryboard.Stop();
                myColorAnimatedButtonStoryboard.Children.Clear();
            }

            // The resting colour when no alarm is pending is "Soltedex Red", not the original
            // button background.
            btn.Background = TryFindResource("Soltedex Red") as SolidColorBrush;
        }
        #endregion Private Methods
        #region Public Props
        public bool IsAlarm
        {
            get { return _isAlarm; }
            set
            {
                _isAlarm = value;
                // Each set runs the full enable or disable path, even when the value has not
                // changed.
                if (value)
                {
                    EnableAnimationFade();
                    imgAlert.Visibility = Visibility.Visible;
                }
                else
                {
                    imgAlert.Visibility = Visibility.Collapsed;

                    DisableAnimationFade();
                }
            }
        }
        #endregion Public Props
        #region Private Events
        private void Btn_Click(object sender, RoutedEventArgs e)
        {
            OnClicked();
        }
        #endregion Private Events
    }
}

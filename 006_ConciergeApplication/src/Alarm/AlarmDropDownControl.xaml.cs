/*
 * Shows a slide-down alarm panel over the screen, with a small alert box that peeks out while the
 * panel is up. Calls to AddAlarm, clicks on the alert box and the dismiss button all drive paired
 * animations: the panel's Margin slides between top 0 and -900, and the alert box's Y offset moves
 * between 0 and -150. The embedded alarmPanel reports pending alarms. Each report switches the
 * alert box between a flashing "ALARM!" state and a plain "Show Alarms" state and is passed on
 * through PendingAlarmEvents. ChangedVisibility tells listeners when the panel should be shown or
 * collapsed.
 */
using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;

namespace ConciergeApplication.Alarm
{
    /// <summary>
    /// Interaction logic for AlarmDropDownControl.xaml
    /// </summary>
    public partial class AlarmDropDownControl : UserControl
    {
        /// <summary>
        /// Passes on the pending flag from alarmPanel, but only after the alert box has been
        /// restyled for it.
        /// </summary>
        public event EventHandler<bool> PendingAlarmEvents;
        /// <summary>
        /// Raised with Visible as soon as the panel starts down, and with Collapsed only once the
        /// upward slide has completed.
        /// </summary>
        public event EventHandler<Visibility> ChangedVisibility;
        /// <summary>
        /// The flashing storyboard animates this brush and finds it by the name registered in the
        /// constructor, so this same instance must stay in use.
        /// </summary>
        SolidColorBrush myBackgroundBrush = new SolidColorBrush();
        Storyboard myColorAnimatedButtonStoryboard;
        ColorAnimation colorAnimation;
        /// <summary>
        /// Set when a slide starts, not when it ends, so it reports the target state while the
        /// panel is still moving.
        /// </summary>
        bool _isPanelDown;

        public AlarmDropDownControl()
        {
            InitializeComponent();
            try
            {
                // RegisterName throws if the name is already in the namescope; the empty catch
                // lets construction continue in that case.
                RegisterName("myAnimatedBrush", myBackgroundBrush);
            }
            catch
            {
            }
            Loaded += AlarmDropDownControl_Loaded;
        }
        #region Public Methods
        public async Task AddAlarm(int zone, string room, int type, string description, int triggeredState)
        {
            // The alert box hides and the panel slides down only when alarmPanel accepts the
            // alarm; a false result leaves the screen as it was.
            if (await alarmPanel.AddAlarm(zone, room, type, description, triggeredState))
            {
                AnimateAlertBox(false);
                AnimatePanelDown();
            }
        }
        public async Task AddAlarm(int zone, string room)
        {
            // Passes type -1, no description and triggered state 1, then takes the same path as
            // the full overload.
            if (await alarmPanel.AddAlarm(zone, room, -1, null, 1))
            {
                AnimateAlertBox(false);
                AnimatePanelDown();
            }
        }
        public void UpdateSensors()
        {
            alarmPanel.LoadSensors();
            alarmPanel.LoadDatabaseEvents();
        }
        private void btnDismiss_Click(object sender, RoutedEventArgs e)
        {
            // Dismisses on alarmPanel first, then flips the panel with the same logic as a click
            // on the alert box.
            alarmPanel.Dismiss();
            TogglePanel();
        }
        // reverse the current state
        public void TogglePanel()
        {
            // Margin returns the animated value, so Top is 0 only once a downward slide has
            // finished. In every other position the panel is pulled down; for example, halfway up
            // at Top -450, the next toggle sends it back down.
            if (Margin.Top == 0)
            {
                AnimateAlertBox(true);
                AnimatePanelUp();
            }
            else
            {
                AnimateAlertBox(false);
                AnimatePanelDown();
            }
        }

        /// <summary>
        /// lift up the panel off the screen
        /// </summary>
        public void AnimatePanelUp()
        {
            ConciergeUI.Current.DimBlackOutPanel(0);

            // Starting From the current Margin lets a slide that interrupts another continue from
            // where the panel is, and BeginAnimation replaces the running Margin animation.
            ThicknessAnimation slideAnimation = new ThicknessAnimation
            {
                From = Margin,
                To = new Thickness(0, -900, 0, 0),
                EasingFunction = new CircleEase(),

                Duration = TimeSpan.FromMilliseconds(750)
            };
            // Collapsed is reported only after the 750 ms slide, so the panel stays visible while
            // it moves off screen.
            slideAnimation.Completed += (sender, e) => OnChangedVisibility(Visibility.Collapsed);

            BeginAnimation(MarginProperty, slideAnimation);

            _isPanelDown = false;
        }

        /// <summary>
        /// pull down the panel onto the screen
        /// </summary>
        public void AnimatePanelDown()
        {
            // Visible is raised before the slide starts, so the panel can be shown while it moves
            // into view.
            OnChangedVisibility(Visibility.Visible);

            ConciergeUI.Current.DimBlackOutPanel(1.0);

            ThicknessAnimation slideAnimation = new ThicknessAnimation
            {
                From = Margin,
                To = new Thickness(0, 0, 0, 0),
                EasingFunction = new CircleEase(),
                Duration = TimeSpan.FromMilliseconds(750)
            };

            BeginAnimation(MarginProperty, slideAnimation);

            _isPanelDown = true;
        }

        /// <summary>
        /// slide out/in the alert notifier box, its slightly behind the main panel
        /// </summary>
        /// <param name="show"></param>
        public void AnimateAlertBox(bool show)
        {
            // Reads the offset from whatever transform is applied, even one still animating, so
            // the new animation starts from there; hiding from 0 runs 0 to -150.
            var previous = gridAlarmAlert.RenderTransform.Value.OffsetY;

            var translate = new TranslateTransform();
            // A new transform replaces the old one, which drops any animation still running on it.
            gridAlarmAlert.RenderTransform = translate;

            BackEase ease = new BackEase()
            {
                EasingMode = EasingMode.EaseInOut
            };

            // Showing slides to 0 over 1000 ms and hiding slides to -150 over 500 ms; BackEase
            // overshoots slightly at both ends.
            DoubleAnimation da = new DoubleAnimation()
            {
                From = previous,
                To = show ? 0 : -150,
                EasingFunction = ease,
                Duration = TimeSpan.FromMilliseconds(show ? 1000 : 500)
            };

            translate.BeginAnimation(TranslateTransform.YProperty, da);
        }

        /// <summary>
        /// display the notifier animation
        /// </summary>
        private void EnableAnimationFade()
        {
            // The brush is reset and made the fill, so the storyboard animates the brush the
            // rectangle actually shows.
            myBackgroundBrush.Color = Colors.Transparent;
            recAlertPanel.Fill = myBackgroundBrush;

            // Fades between OrangeRed and DarkRed in 500 ms each way, reversing and repeating
            // until stopped.
            colorAnimation = new ColorAnimation
            {
                Duration = TimeSpan.FromMilliseconds(500),
                From = Colors.OrangeRed,
                To = Colors.DarkRed,
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new SineEase(),
                AutoReverse = true
            };

            // Targets the brush by its registered name, which is resolved when the storyboard
            // begins on recAlertPanel.
            Storyboard.SetTargetName(colorAnimation, "myAnimatedBrush");
            Storyboard.SetTargetProperty(colorAnimation, new PropertyPath(SolidColorBrush.ColorProperty));

            myColorAnimatedButtonStoryboard = new Storyboard();
            myColorAnimatedButtonStoryboard.Children.Add(colorAnimation);

            myColorAnimatedButtonStoryboard.Begin(recAlertPanel);
        }
        private void DisableAnimationFade()
        {
            // Null until the first flash has started, so a call before then does nothing.
            if (myColorAnimatedButtonStoryboard != null)
            {
                myColorAnimatedButtonStoryboard.Stop();
                myColorAnimatedButtonStoryboard.Children.Clear();
            }
        }
        #endregion Public Methods

        #region Private Events
        private void AlarmDropDownControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Loaded runs again when the control is loaded again, so the handlers are attached once.
            alarmPanel.AlarmEventReceived -= AlarmPanel_AlarmEventReceived;
            alarmPanel.PendingAlarmEvents -= AlarmPanel_PendingAlarmEvents;
            alarmPanel.AlarmEventReceived += AlarmPanel_AlarmEventReceived;
            alarmPanel.PendingAlarmEvents += AlarmPanel_PendingAlarmEvents;

            // Reapplies the stored visibility; the flag starts false, so the alert box is Hidden
            // unless IsAlertButtonVisible was set true.
            gridAlarmAlert.Visibility = _isAlertButtonVisible ? Visibility.Visible : Visibility.Hidden;
        }
        private void AlarmPanel_PendingAlarmEvents(object sender, bool e)
        {
            // The alert box is restyled before the flag goes to outside subscribers.
            CheckNotificationStatus();

            OnPendingAlarmEvents(e);
        }

        private void AlarmPanel_AlarmEventReceived(object sender, AlarmControl.AlarmEvent e)
        {
        }

        protected virtual void OnPendingAlarmEvents(bool e)
        {
            PendingAlarmEvents?.Invoke(this, e);
        }
        protected virtual void OnChangedVisibility(Visibility e)
        {
            ChangedVisibility?.Invoke(this, e);
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// evaluate alarm status - all acknowledged or not
        /// </summary>
        private void CheckNotificationStatus()
        {
            // Any pending notification makes the box flash. At zero the flash stops and the fill
            // returns to the "Soltedex Red" resource, or to null if that resource is not found.
            if (alarmPanel.TotalNotificationCount > 0)
            {
                EnableAnimationFade();


                txtAlert.Text = "ALARM!";
            }
            else
            {
                DisableAnimationFade();


                recAlertPanel.Fill = TryFindResource("Soltedex Red") as SolidColorBrush;

                txtAlert.Text = "Show Alarms";
            }
        }

        private void BtnShowAlarm_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            TogglePanel();
        }
        #endregion Public Methods

        #region Public Props
        bool _isAlertButtonVisible;
        public bool IsAlertButtonVisible
        {
            get { return _isAlertButtonVisible; }
            set
            {
                // Hidden rather than Collapsed keeps the alert box's layout space.
                gridAlarmAlert.Visibility = value ? Visibility.Visible : Visibility.Hidden;
                _isAlertButtonVisible = value;
            }
        }

        public bool IsPanelDown
        {
            get { return _isPanelDown; }
            // Changes only the flag; no animation runs.
            set { _isPanelDown = value; }
        }
        #endregion Public Props
    }
}

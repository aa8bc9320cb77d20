/*
 * Draws one alarm-category tile with an icon and description chosen from an AlarmTypeEnum. It also
 * has a count bubble, a background that flashes while the count is positive, and a border whose
 * shade shows selection. Callers set AlarmType, NotificationCount and IsSelected, and each setter
 * writes straight to the named XAML elements. The Loaded handler replays the first two setters so
 * the visuals match the stored values. Releasing the left mouse button on the tile raises Clicked
 * with the tile's current alarm type.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using VelraVia;

namespace ConciergeApplication.Alarm
{
    /// <summary>
    /// Interaction logic for AlarmItemControl.xaml
    /// </summary>
    public partial class AlarmItemControl : UserControl
    {
        private Storyboard myColorAnimatedButtonStoryboard;
        private ColorAnimation colorAnimation;
        /// <summary>
        /// The storyboard reaches this brush through the registered name "myAnimatedBrush"; it
        /// becomes bg's fill while the tile flashes.
        /// </summary>
        private SolidColorBrush myBackgroundBrush = new SolidColorBrush();
        private DispatcherTimer alertFlashTimer;


        /// <summary>
        /// Carries the tile's AlarmType, not its notification count.
        /// </summary>
        public event EventHandler<AlarmTypeEnum> Clicked;

        #region Constructors
        public AlarmItemControl()
        {
            InitializeComponent();            

            alertFlashTimer = new DispatcherTimer
            {
                Interval = TimeSpan.FromSeconds(1)
            };
            alertFlashTimer.Tick += AlertFlashTimer_Tick;

            try
            {
                // A duplicate name makes RegisterName throw; the empty catch keeps construction
                // going.
                RegisterName("myAnimatedBrush", myBackgroundBrush);
            }
            catch
            {
            }
            Loaded += AlarmItemControl_Loaded;
        }
        #endregion
        #region Public Events
        protected virtual void OnClick(AlarmTypeEnum e)
        {
            // Copying to a local first means an unsubscribe between the null check and the call
            // cannot leave a null handler to invoke.
            EventHandler<AlarmTypeEnum> handler = Clicked;
            if (handler != null)
            {
                handler(this, e);
            }
        }
        #endregion
        #region Private Methods
        /// <summary>
        /// Flashes the tile background between "Soltedex Light Grey" and OrangeRed, 500 ms each way
        /// and repeating forever because of AutoReverse.
        /// </summary>
        private void EnableAnimationFade()
        {
            // Resetting and reassigning the brush makes it bg's fill again after NotificationCount
            // had swapped in the plain grey resource.
            myBackgroundBrush.Color = Colors.Transparent;
            bg.Fill = myBackgroundBrush;

            colorAnimation = new ColorAnimation
            {
                Duration = TimeSpan.FromMilliseconds(500),
                To = Colors.OrangeRed,
                RepeatBehavior = RepeatBehavior.Forever,
                EasingFunction = new SineEase(),
                AutoReverse = true
            };

            // The "Soltedex Light Grey" resource must resolve, because a missing resource makes x
            // null and x.Color throw. Its channels are copied into a new Color that starts the
            // fade.
            var x = TryFindResource("Soltedex Light Grey") as SolidColorBrush;
            var color = Color.FromArgb(x.Color.A, x.Color.R, x.Color.G, x.Color.B);
            colorAnimation.From = color;

            Storyboard.SetTargetName(colorAnimation, "myAnimatedBrush");
            Storyboard.SetTargetProperty(colorAnimation, new PropertyPath(SolidColorBrush.ColorProperty));

            myColorAnimatedButtonStoryboard = new Storyboard();
            myColorAnimatedButtonStoryboard.Children.Add(colorAnimation);

            // Begin on bg resolves the registered name to myBackgroundBrush.
            myColorAnimatedButtonStoryboard.Begin(bg);
        }

        private void DisableAnimationFade()
        {
            // No storyboard exists before the first positive count, so a zero count on a new tile
            // passes straight through.
            if (myColorAnimatedButtonStoryboard != null)
            {
                myColorAnimatedButtonStoryboard.Stop();
                myColorAnimatedButtonStoryboard.Children.Clear();
            }
        }

        void AlertFlashTimer_Tick(object sender, EventArgs e)
        {
        }
        #endregion Private Methods
        #region Private Event

        private void AlarmItemControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Running the setters again refreshes label, icon, bubble and flash from the stored
            // values on each load. With nothing set, the type is BedMat (0) and the count is 0.
            AlarmType = _alarmType;
            NotificationCount = _notificationCount;
        }
        #endregion

        #region Public Props

        AlarmTypeEnum _alarmType;
        public AlarmTypeEnum AlarmType
        {
            get { return _alarmType; }
            set
            {
                _alarmType = value;
                lblAlarm.Text = string.Format("{0}", _alarmType.GetEnumDescription());
                // BedMat, FCU, PullCord, UFH, Unknown and Other set no image, so the tile keeps
                // whatever icon it had before.
                switch (value)
                {
                    case AlarmTypeEnum.All:
                        img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/recent.png", UriKind.RelativeOrAbsolute));
                        break;
                    case AlarmTypeEnum.DoorBell:
                        img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/bell.png", UriKind.RelativeOrAbsolute));
                        break;
                    case AlarmTypeEnum.WindowContact:
                        img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/window.png", UriKind.RelativeOrAbsolute));
                        break;
                    case AlarmTypeEnum.Smoke:
                        img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/smoke-detector.png", UriKind.RelativeOrAbsolute));
                        break;
                    case AlarmTypeEnum.FireAlarm:
                        img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/fire-alarm.png", UriKind.RelativeOrAbsolute));
                        break;
                    case AlarmTypeEnum.Gas:
                        img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/gas.png", UriKind.RelativeOrAbsolute));
                        break;
                    case AlarmTypeEnum.WaterLeak:
                        img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/water-pipe.png", UriKind.RelativeOrAbsolute));
                        break;
                    case AlarmTypeEnum.Panic:
                        img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/panic.png", UriKind.RelativeOrAbsolute));
                        break;
                    case AlarmTypeEnum.CO2:
                        img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/carbon-dioxide.png", UriKind.RelativeOrAbsolute));
                        break;
                    case AlarmTypeEnum.Motion:
                        img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/motion.png", UriKind.RelativeOrAbsolute));
                        break;
                    case AlarmTypeEnum.DoorContact:
                        img.Source = new System.Windows.Media.Imaging.BitmapImage(new Uri("Images/door-sensor.png", UriKind.RelativeOrAbsolute));
                        break;
                    case AlarmTypeEnum.BedMat:
                    case AlarmTypeEnum.FCU:
                    case AlarmTypeEnum.PullCord:
                    case AlarmTypeEnum.UFH:
                    default:
                        break;
                }
            }
        }

        /// <summary>
        /// Backing store for NotificationCount; it is an auto-property, not a plain field.
        /// </summary>
        int _notificationCount { get; set; }
        public int NotificationCount
        {
            get { return _notificationCount; }
            set
            {
                _notificationCount = value;
                // Counts above 99 are capped in the bubble, so 150 shows "99" and 7 shows "7".
                // Zero and negatives hide the bubble, stop the flash and restore the grey fill.
                // Each positive set restarts the flash with a new storyboard.
                if (value > 0)
                {
                    if (value > 99)
                        lblCount.Content = "99";
                    else
                        lblCount.Content = value.ToString();
                    notificationBubble.Visibility = Visibility.Visible;

                    EnableAnimationFade();
                }
                else
                {
                    notificationBubble.Visibility = Visibility.Collapsed;

                    DisableAnimationFade();
                    // DisableAnimationFade leaves bg on the animated brush, so the plain grey
                    // resource is put back here.
                    bg.Fill = TryFindResource("Soltedex Light Grey") as SolidColorBrush;
                }
            }
        }

        bool _isSelected;
        public bool IsSelected
        {
            get { return _isSelected; }
            set
            {
                _isSelected = value;
                // Selection shows only as a darker border stroke; the fill is untouched.
                if (_isSelected)
                {
                    border.Stroke = TryFindResource("Soltedex Dark Grey") as SolidColorBrush;
                }
                else
                {
                    border.Stroke = TryFindResource("Soltedex Grey") as SolidColorBrush;
                }
            }
        }
        #endregion Public Props

        private void Rectangle_MouseLeftButtonUp(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Fires when the left button is released, not when it is pressed.
            OnClick(AlarmType);
        }
    }
}

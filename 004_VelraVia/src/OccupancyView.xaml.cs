/*
 * Shows one occupant's room, names, a coloured status banner and a daily occupancy chart. Setting
 * OccupantStatus to Occupied also marks the current chart slot and zeroes a counter. A one-second
 * System.Timers.Timer advances that counter while the status is not NotOccupied. Once the counter
 * has reached 60, the timer returns the status to NotOccupied through the dispatcher. Only the
 * three-argument constructor fills the labels and loads the chart.
 */
using LiveCharts;
using LiveCharts.Wpf;
using System;
using System.Linq;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace VelraVia
{
    /// <summary>
    /// Interaction logic for OccupancyView.xaml
    /// </summary>
    public partial class OccupancyView : UserControl
    {
        private OccupantStatusType _occupantStatus;

        /// <summary>
        /// None hides the banner with transparent colours and empty text; each other member pairs a
        /// fill, text colour and message.
        /// </summary>
        public enum OccupantStatusType
        {
            None = -1,
            NotOccupied = 0,
            Occupied = 1,
            Fallen = 2,
            NotMoved = 3
        }

        public OccupantStatusType OccupantStatus
        {
            get { return _occupantStatus; }
            set
            {
                // A value outside the five members matches no case and changes nothing. Only
                // Occupied zeroes _resetTimer, so Fallen or NotMoved count on from the current
                // value.
                switch (value)
                {
                    case OccupantStatusType.None:
                        {
                            _occupantStatus = value;
                            gridOccupantStatus.Fill = new SolidColorBrush(Colors.Transparent);
                            txtOccupantStatus.Foreground = new SolidColorBrush(Colors.Transparent);
                            txtOccupantStatus.Text = "";
                            break;
                        }
                    case OccupantStatusType.NotOccupied:
                        {
                            _occupantStatus = value;
                            gridOccupantStatus.Fill = new SolidColorBrush(Colors.Gray);
                            txtOccupantStatus.Foreground = new SolidColorBrush(Colors.White);
                            txtOccupantStatus.Text = "Not occupied";
                            break;
                        }
                    case OccupantStatusType.Occupied:
                        {
                            _occupantStatus = value;
                            gridOccupantStatus.Fill = new SolidColorBrush(Colors.LimeGreen);
                            txtOccupantStatus.Foreground = new SolidColorBrush(Colors.Black);
                            txtOccupantStatus.Text = "Occupied";
                            // Runs on every set to Occupied, repeats included, so each re-marks
                            // the chart and restarts the countdown.
                            SetChartOccupied();
                            _resetTimer = 0;
                            break;
                        }
                    case OccupantStatusType.Fallen:
                        {
                            _occupantStatus = value;
                            gridOccupantStatus.Fill = new SolidColorBrush(Colors.Yellow);
                            txtOccupantStatus.Foreground = new SolidColorBrush(Colors.Black);
                            txtOccupantStatus.Text = "Occupant fallen!";
                            break;
                        }
                    case OccupantStatusType.NotMoved:
                        {
                            _occupantStatus = value;
                            gridOccupantStatus.Fill = new SolidColorBrush(Colors.OrangeRed);
                            txtOccupantStatus.Foreground = new SolidColorBrush(Colors.White);
                            txtOccupantStatus.Text = "Occupant has not moved in a while";
                            break;
                        }
                }
            }
        }

        /// <summary>
        /// These setters replace only the generated field, not the element in the visual tree.
        /// </summary>
        public Expander ExpanderPanel
        {
            get { return expanderPanel; }
            set { expanderPanel = value; }
        }

        public DailyOccupancyChart OccupancyChart
        {
            get { return dailyChart; }
            set { dailyChart = value; }
        }

        /// <summary>
        /// Filled only by the three-argument constructor; later sets do not update the labels.
        /// </summary>
        public string RoomNumber { get; set; }

        public string FirstName { get; set; }

        public string Surname { get; set; }

        private int _width = 1350;

        private Timer timer;

        /// <summary>
        /// Written from the timer thread in Timer_Elapsed and from the UI thread in the
        /// OccupantStatus setter.
        /// </summary>
        private int _resetTimer = 0;

        public OccupancyView()
        {
            InitializeComponent();

            OccupantStatus = OccupantStatusType.NotOccupied;
            SetupTimer();
        }

        public OccupancyView(string plot, string firstname, string surname)
        {
            InitializeComponent();

            lblPlot.Content = RoomNumber = plot;
            lblFirstname.Content = FirstName = firstname;
            lblSurname.Content = Surname = surname;

            OccupantStatus = OccupantStatusType.NotOccupied;

            SetupTimer();
            // LoadChart is async void and not awaited, so the constructor returns before the chart
            // data has loaded.
            LoadChart();

            timer.Start();
        }

        private async void LoadChart()
        {
            await OccupancyChart.DisplayChartData(true);
        }

        /// <summary>
        /// Sets to 1 the first point, in series order, whose DateTime is at or after now, then
        /// redraws. SeriesCollection[0] must hold ChartValues of DateModel.
        /// </summary>
        public void SetChartOccupied()
        {
            (dailyChart.SeriesCollection[0].Values as ChartValues<DailyOccupancyChart.DateModel>).FirstOrDefault(c => c.DateTime >= DateTime.Now).Value = 1;
            dailyChart.UpdateChart();
        }

        /// <summary>
        /// Elapsed runs on a thread-pool thread, hence Dispatcher.Invoke for the status change,
        /// which touches WPF controls. Trace from Occupied: 60 ticks raise the counter from 0 to
        /// 60, and the 61st tick resets.
        /// </summary>
        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            if (OccupantStatus != OccupantStatusType.NotOccupied)
            {
                // At 60 ticks (about 60 seconds at the 1000 ms interval) the status falls back to
                // NotOccupied and the counter starts again for the next status.
                if (_resetTimer >= 60)
                {
                    _resetTimer = 0;
                    this.Dispatcher.Invoke(() =>
                    {
                        OccupantStatus = OccupantStatusType.NotOccupied;
                    });
                }
                else
                {
                    _resetTimer++;
                }
            }
        }

        /// <summary>
        /// Enabled = true starts the timer here, so a view built with the parameterless constructor
        /// counts as well. AutoReset repeats Elapsed every 1000 ms.
        /// </summary>
        private void SetupTimer()
        {
            timer = new System.Timers.Timer();
            timer.AutoReset = true;
            timer.Enabled = true;
            timer.Interval = 1000;
            timer.Elapsed += Timer_Elapsed;
        }
    }
}

/*
 * Shows a room occupancy list and two column charts, and turns bytes from a serial port into
 * occupancy status updates for one configured room. When the control loads it builds one row per
 * resident and fills both charts, then tries to open the port named in a config file. A repeating
 * timer tries again to open the port while it is missing or closed. Each received byte is sent to
 * the UI thread and passed to SetOccupancy along with the configured room number. SetOccupancy
 * finds the matching row by room number and sets its status.
 */
using ConciergeDatabase.v2.Settings;
using LiveCharts;
using LiveCharts.Wpf;
using static VelraVia.DailyOccupancyChart;
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Ports;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace ConciergeApplication.Occupancy
{
    /// <summary>
    /// Interaction logic for OccupancyTabControl.xaml
    /// </summary>
    public partial class OccupancyTabControl : UserControl
    {
        /// <summary>
        /// Gives the chart columns their values: Next(0, 12) returns a whole number from 0 to 11.
        /// </summary>
        private Random ran = new Random();
        /// <summary>
        /// Shared by all rooms, so only the first SetOccupancy call that finds a room clears that
        /// room's chart. Later matches, in that room or any other, leave their charts as they are.
        /// </summary>
        private bool isFirstRun = true;
        /// <summary>
        /// Retries the serial connection every 30 seconds. This is a System.Timers.Timer, so
        /// Elapsed runs on a thread-pool thread, not the UI thread.
        /// </summary>
        private Timer timer;
        /// <summary>
        /// Stays null until a config file with three valid lines and an integer baud rate is read.
        /// </summary>
        private SerialPort serial;

        public SeriesCollection SeriesCollection7Day { get; set; }
        public SeriesCollection SeriesCollection30Day { get; set; }
        public string[] Labels7Day { get; set; }
        public Func<double, string> YFormatter7Day { get; set; }
        public string[] Labels30Day { get; set; }
        public Func<double, string> YFormatter30Day { get; set; }

        public OccupancyTabControl()
        {
            InitializeComponent();

            this.Loaded += OccupancyTabControl_Loaded;

            // Setting Enabled to true already starts the timer, so the Start call below only
            // confirms it.
            timer = new Timer
            {
                AutoReset = true,
                Enabled = true,
                Interval = 30 * 1000,
            };
            timer.Elapsed += Timer_Elapsed;
            timer.Start();

            // Both chart panels start hidden, and their close buttons hide them again.
            grid7Day.Visibility = grid30Day.Visibility = Visibility.Hidden;
        }

        private void OccupancyTabControl_Loaded(object sender, RoutedEventArgs e)
        {
            // This first attempt runs when the control loads, before the timer's first 30-second
            // tick.
            InitSerial();

            // One row per resident of the directory, which SetOccupancy finds by plot number.
            lbOccupantsRoomDirectory.Items.Clear();
            foreach (var resident in ConciergeStateManager.ResidentData ?? new List<ConciergeDatabase.v2.Directory.ResidentData>())
                lbOccupantsRoomDirectory.Items.Add(new VelraVia.OccupancyView(resident._room.PlotNumber.ToString(), resident._resident.Firstname, resident._resident.Surname));

            // The seven weekday labels set how many columns the week chart has, because the values
            // array takes its length from them.
            Labels7Day = new[] { $"Monday", $"Tuesday", $"Wednesday", $"Thursday", $"Friday", $"Saturday", $"Sunday" };
            var values = new double[Labels7Day.Length];
            for (int i = 0; i < Labels7Day.Length; i++)
                values[i] = ran.Next(0, 12);
            var chartValues7Day = new ChartValues<double>();
            chartValues7Day.AddRange(values);

            SeriesCollection7Day = new SeriesCollection
            {
                new ColumnSeries
                {
                    Title = "Week View",
                    Values = chartValues7Day,
                    Fill = this.TryFindResource("Soltedex Grey") as SolidColorBrush,
                    Stroke = this.TryFindResource("Soltedex Red") as SolidColorBrush,
                    StrokeThickness = 2
                }
            };
            YFormatter7Day = value => value.ToString();

            // Labels and values are filled in the same loop, so label "1" matches the first column
            // and label "30" matches the thirtieth.
            Labels30Day = new string[30];
            var range30 = new double[30];
            for (int i = 0; i < range30.Length; i++)
            {
                Labels30Day[i] = (i + 1).ToString();
                range30[i] = ran.Next(0, 12);
            }
            var chartValues30Day = new ChartValues<double>();
            chartValues30Day.AddRange(range30);

            SeriesCollection30Day = new SeriesCollection
            {
                new ColumnSeries
                {
                    Title = "Month View",
                    Values = chartValues30Day,
                    Fill = this.TryFindResource("Soltedex Grey") as SolidColorBrush,
                    Stroke = this.TryFindResource("Soltedex Red") as SolidColorBrush,
                    StrokeThickness = 2
                }
            };
            YFormatter30Day = value => value.ToString();

            // DataContext is set last so the bindings read the series, labels and formatters after
            // they have been built.
            DataContext = this;
        }

        private void Timer_Elapsed(object sender, ElapsedEventArgs e)
        {
            // When no port exists yet, InitSerial is called and the handler stops there. When a
            // port exists but has closed, InitSerial is called as well.
            if (serial == null)
            {
                InitSerial();
                return;
            }

            if (!serial.IsOpen)
            {
                InitSerial();
            }
        }

        /// <summary>
        /// Room number read from the config file's third line. Every byte received is applied to
        /// this room.
        /// </summary>
        private string demoRoom;
        private void InitSerial()
        {
            try
            {
                // Returns straight away if the port is already open, so the timer's repeated calls
                // do nothing while the connection is up.
                if (serial == null || !serial.IsOpen)
                {
                    // The file is opened by relative path, so it is looked up in the process's
                    // current directory.
                    using (StreamReader reader = new StreamReader($"serial_config.cfg"))
                    {
                        string text = reader.ReadToEnd();
                        Console.WriteLine(text);
                        // Blank lines are dropped, and the first three remaining lines must be, in
                        // this order, serial_com=<port>, serial_baud=<integer> and
                        // room_number=<room>. Any extra lines are ignored.
                        string[] portConfigArr = text.Split(new[] { "\r\n", "\r", "\n" }, StringSplitOptions.RemoveEmptyEntries);
                        if (portConfigArr != null && portConfigArr.Length >= 3)
                        {
                            // Each line must split into exactly two parts. A missing value gives
                            // one part and an extra "=" gives three, and either one makes the
                            // method return without opening a port.
                            string[] serialConfig = portConfigArr[0].Split(new[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                            string[] baudConfig = portConfigArr[1].Split(new[] { "=" }, StringSplitOptions.RemoveEmptyEntries);
                            string[] roomConfig = portConfigArr[2].Split(new[] { "=" }, StringSplitOptions.RemoveEmptyEntries);

                            if (serialConfig == null || baudConfig == null) return;
                            if (serialConfig.Length != 2 || serialConfig[0] != "serial_com") return;
                            if (baudConfig.Length != 2 || baudConfig[0] != "serial_baud") return;
                            if (roomConfig.Length != 2 || roomConfig[0] != "room_number") return;

                            string config = serialConfig[1];
                            // If the baud value is not an integer, no port is created, but the
                            // room number is still stored below.
                            if (int.TryParse(baudConfig[1], out int result))
                            {
                                this.serial = new SerialPort(config, result);
                                serial.DataReceived += Sp_DataReceived;
                                serial.Open();
                            }
                            demoRoom = roomConfig[1];
                        }
                    }

                
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// SerialPort raises DataReceived on a secondary thread. Only one byte is read per event,
        /// and the list is changed through Dispatcher.Invoke.
        /// </summary>
        private void Sp_DataReceived(object sender, SerialDataReceivedEventArgs e)
        {
            int recvByte;
            try
            {
                recvByte = serial.ReadByte();

                this.Dispatcher.Invoke(() =>
                {
                    // The raw byte is cast directly to an OccupantStatusType value. For example,
                    // byte 2 becomes the enum member whose value is 2.
                    SetOccupancy(demoRoom, (VelraVia.OccupancyView.OccupantStatusType)recvByte);
                });

            }
            catch
            {
            }
        }

        /// <summary>
        /// Sets the occupancy value for a specific room or plot.
        /// </summary>
        /// <param name="plot"></param>
        /// <param name="status"></param>
        public void SetOccupancy(string plot, VelraVia.OccupancyView.OccupantStatusType status)
        {
            // Items are checked in list order, and only the first row whose RoomNumber matches
            // plot exactly is updated. If no row matches, nothing changes.
            for (int i = 0; i < lbOccupantsRoomDirectory.Items.Count; i++)
            {
                var element = lbOccupantsRoomDirectory.Items.GetItemAt(i);
                if (element is VelraVia.OccupancyView)
                {
                    VelraVia.OccupancyView occupancyView = element as VelraVia.OccupancyView;

                    if (occupancyView.RoomNumber == plot)
                    {
                        if (isFirstRun)
                        {
                            isFirstRun = false;
                            var values = occupancyView.OccupancyChart.SeriesCollection[0].Values;
                            for (int j = 0; j < values.Count; j++)
                            {
                                (values as ChartValues<DateModel>)[j].Value = 0;
                            }
                        }
                        occupancyView.OccupantStatus = status;
                        break;
                    }
                }
            }
        }

        private void btnClose7Day_Click(object sender, RoutedEventArgs e) => grid7Day.Visibility = Visibility.Hidden;

        private void btnClose30Day_Click(object sender, RoutedEventArgs e) => grid30Day.Visibility = Visibility.Hidden;
    }
}

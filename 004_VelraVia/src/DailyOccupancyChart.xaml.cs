using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using LiveCharts;
using LiveCharts.Configurations;
using LiveCharts.Wpf;

namespace VelraVia
{
    /// <summary>
    /// Interaction logic for DailyOccupancyChart.xaml
    /// </summary>
    public partial class DailyOccupancyChart : UserControl
    {
        /// <summary>
        /// One point of the day: the end of its hour and the occupancy seen in it.
        /// </summary>
        public class DateModel
        {
            public DateTime DateTime { get; set; }
            public double Value { get; set; }
        }

        public DailyOccupancyChart()
        {
            InitializeComponent();

            // The chart plots a DateModel at its place in the day, at the height of its Value.
            Charting.For<DateModel>(Mappers.Xy<DateModel>().X((model, index) => index).Y(model => model.Value));

            // The chart is bound through DataContext = this, so these properties have to be set
            // before that assignment, since they raise no change notifications.
            SeriesCollection = new SeriesCollection
            {
                new ColumnSeries
                {
                    Title = "2015",
                    Values = new ChartValues<double> { 10, 50, 39, 50 }
                }
            };

            //adding series will update and animate the chart automatically
            SeriesCollection.Add(new ColumnSeries
            {
                Title = "2016",
                Values = new ChartValues<double> { 11, 56, 42 }
            });

            //also adding values updates and animates the chart automatically
            SeriesCollection[1].Values.Add(48d);

            TimeOfDay = new[]
            {
                "Maria",
                "Susan",
                "Charles",
                "Frida"
            };

            // The "N" format shows numbers with group separators and two decimals, for example
            // 1234.5 becomes "1,234.50" under an en-US culture.
            Formatter = value => value.ToString("N");

            DataContext = this;
        }

        public SeriesCollection SeriesCollection { get; set; }
        public string[] TimeOfDay { get; set; }
        public Func<double, string> Formatter { get; set; }

        /// <summary>
        /// Puts today's hours in the first series, each point ending its hour; with reset true every
        /// hour starts at zero.
        /// </summary>
        public Task DisplayChartData(bool reset)
        {
            if (reset)
            {
                ChartValues<DateModel> values = new ChartValues<DateModel>();
                values.AddRange(Enumerable.Range(1, 24).Select(h => new DateModel { DateTime = DateTime.Today.AddHours(h) }));
                SeriesCollection[0].Values = values;
                TimeOfDay = values.Select(v => v.DateTime.AddHours(-1).ToString("HH:mm")).ToArray();
            }
            UpdateChart();
            return Task.CompletedTask;
        }

        /// <summary>
        /// Binds the chart again, so that it shows the values changed in place.
        /// </summary>
        public void UpdateChart()
        {
            DataContext = null;
            DataContext = this;
        }
    }
}

using System;
using System.Windows.Controls;
using LiveCharts;
using LiveCharts.Wpf;

namespace ConciergeApplication.Occupancy
{
    /// <summary>
    /// Interaction logic for DailyOccupancyChart.xaml
    /// </summary>
    public partial class DailyOccupancyChart : UserControl
    {
        public DailyOccupancyChart()
        {
            InitializeComponent();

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
    }
}

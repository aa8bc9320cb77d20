// Stand-in for the LiveCharts chart renderer, which is not served: it holds the chart types and
// members the concierge code calls, keeps the values it is given and draws nothing.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace LiveCharts
{
    /// <summary>
    /// The values of one series.
    /// </summary>
    public interface IChartValues : IList
    {
    }

    /// <summary>
    /// The values of one series, of any point type.
    /// </summary>
    public class ChartValues<T> : ObservableCollection<T>, IChartValues
    {
        public void AddRange(IEnumerable<T> values)
        {
            foreach (T value in values)
                Add(value);
        }
    }

    /// <summary>
    /// The series shown by one chart.
    /// </summary>
    public class SeriesCollection : ObservableCollection<Wpf.Series>
    {
    }

    /// <summary>
    /// The mappers that tell the charts how to plot each point type.
    /// </summary>
    public static class Charting
    {
        private static readonly Dictionary<Type, object> _configurations = new Dictionary<Type, object>();

        /// <summary>
        /// Keeps the mapper for points of type T, in place of any set before.
        /// </summary>
        public static void For<T>(object config)
        {
            _configurations[typeof(T)] = config;
        }
    }
}

namespace LiveCharts.Configurations
{
    /// <summary>
    /// Makes the mappers of point types.
    /// </summary>
    public static class Mappers
    {
        public static CartesianMapper<T> Xy<T>()
        {
            return new CartesianMapper<T>();
        }
    }

    /// <summary>
    /// Maps a point to its X and Y values.
    /// </summary>
    public class CartesianMapper<T>
    {
        private Func<T, int, double> _x;
        private Func<T, double> _y;

        /// <summary>
        /// Sets how X is read from a point and its index in the series.
        /// </summary>
        public CartesianMapper<T> X(Func<T, int, double> predicate)
        {
            _x = predicate;
            return this;
        }

        public CartesianMapper<T> Y(Func<T, double> predicate)
        {
            _y = predicate;
            return this;
        }
    }
}

namespace LiveCharts.Wpf
{
    /// <summary>
    /// One series of a chart.
    /// </summary>
    public abstract class Series : FrameworkElement
    {
        public string Title { get; set; }

        public IChartValues Values { get; set; }

        public Brush Fill { get; set; }

        public Brush Stroke { get; set; }

        public double StrokeThickness { get; set; }
    }

    /// <summary>
    /// A series drawn as columns.
    /// </summary>
    public class ColumnSeries : Series
    {
    }

    /// <summary>
    /// One axis of a chart, with its labels or the formatter of its values.
    /// </summary>
    public class Axis : FrameworkElement
    {
        public static readonly DependencyProperty LabelsProperty = DependencyProperty.Register(nameof(Labels), typeof(IList<string>), typeof(Axis));
        public static readonly DependencyProperty LabelFormatterProperty = DependencyProperty.Register(nameof(LabelFormatter), typeof(Func<double, string>), typeof(Axis));

        public IList<string> Labels
        {
            get { return (IList<string>)GetValue(LabelsProperty); }
            set { SetValue(LabelsProperty, value); }
        }

        public Func<double, string> LabelFormatter
        {
            get { return (Func<double, string>)GetValue(LabelFormatterProperty); }
            set { SetValue(LabelFormatterProperty, value); }
        }
    }

    /// <summary>
    /// A chart with an X and a Y axis.
    /// </summary>
    public class CartesianChart : Control
    {
        public static readonly DependencyProperty SeriesProperty = DependencyProperty.Register(nameof(Series), typeof(SeriesCollection), typeof(CartesianChart));

        public SeriesCollection Series
        {
            get { return (SeriesCollection)GetValue(SeriesProperty); }
            set { SetValue(SeriesProperty, value); }
        }

        public Collection<Axis> AxisX { get; } = new Collection<Axis>();

        public Collection<Axis> AxisY { get; } = new Collection<Axis>();
    }
}

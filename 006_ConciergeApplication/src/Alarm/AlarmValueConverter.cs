/*
 * Supplies two one-way binding converters: one turns an acknowledged flag into a tick image, the
 * other turns an alarm type into its description text. ConvertBack throws NotSupportedException in
 * both.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using VelraVia;

namespace ConciergeApplication.Alarm
{
    public class AckValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            // Any non-null value must be a bool or the cast throws; false yields null, so no image
            // appears.
            if ((bool)value)
                return new BitmapImage(new Uri("Images/checked.png", UriKind.RelativeOrAbsolute));
            return null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
    public class AlarmTypeValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
                return null;

            // Values of any other type return null instead of throwing.
            if (!(value is AlarmTypeEnum))
                return null;
            return ((AlarmTypeEnum)value).GetEnumDescription();
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

/*
 * Turns a boxed integer event code into display text for one-way WPF bindings by casting it to
 * EventType and passing it to Helpers.GetEnumDescription.
 */
using ConciergeDatabase.v2.Events;
using VelraVia;
using System;
using System.Globalization;
using System.Windows.Data;

namespace ConciergeApplication
{

    /// <summary>
    /// Defines an EventType value converter that will return the enum string value
    /// </summary>
    public class EventTypeValueConverter : IValueConverter
    {
        /// <inheritdoc />
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            { 
                return null;
            }

            // Anything but a boxed int, including a long or a numeric string, yields null rather
            // than a description.
            if (!(value is int))
                return null;

            return Helpers.GetEnumDescription((EventType)((int)value));
        }

        /// <inheritdoc />
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}

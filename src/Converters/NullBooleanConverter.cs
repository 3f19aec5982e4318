/*
 * One-way binding converter that returns true for any non-null bound value and false for null,
 * ignoring the target type and parameter.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Barter.Converters
{
    public class NullBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null ? true : false;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack throws, so bindings must not flow back through it.
            throw new NotSupportedException();
        }
    }
}

/*
 * One-way binding converter that returns true when the bound value is null and false for any other
 * value, whatever the target type or parameter.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Barter.Converters
{
    public class InverseNullBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value != null ? false : true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack throws, so bindings must not flow back through it.
            throw new NotSupportedException();
        }
    }
}

/*
 * Binding converter that negates a boolean for bool targets and works in one direction only.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Barter.Converters
{
    public class InverseBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Any target type other than bool is rejected. A null value then throws on the
            // unboxing cast below, and a non-bool value throws InvalidCastException.
            if (targetType != typeof(bool))
            {
                throw new InvalidOperationException("The target must be a boolean");
            }

            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ConvertBack throws, so a binding using this converter must be one-way.
            throw new NotSupportedException();
        }
    }
}

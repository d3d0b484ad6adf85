/*
 * Shows an element only while a double lies in the range 0 to 100; any other value, including a
 * non-double, hides it.
 */
using System;
using System.Globalization;
using System.Windows.Data;

namespace belreren.Classes
{
    [ValueConversion(typeof(double), typeof(System.Windows.Visibility))]
    public sealed class DoubleToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value is double)
            {
                var val = (double)value;
                // For example, 50 is Visible and 100.5 is Hidden; NaN fails both comparisons and
                // so is Visible.
                return val > 100 || val < 0 ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Visible;
            }
            return System.Windows.Visibility.Hidden;
        }

        /// <summary>
        /// Always returns 0, whatever the visibility.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => 0d;
    }
}

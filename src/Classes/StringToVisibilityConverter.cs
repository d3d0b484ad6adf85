using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using libmpv.Extensions;

namespace belreren.Classes
{
    [ValueConversion(typeof(string), typeof(Visibility))]
    public sealed class StringToVisibilityConverter : IValueConverter
    {
        public StringToVisibilityConverter() { }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            switch (value)
            {
                case string stringValue:
                    return stringValue.IsNullOrEmpty() ? Visibility.Collapsed : Visibility.Visible;
                default:
                    // Null and non-string values also collapse, because a type pattern never
                    // matches null.
                    return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Binding.DoNothing leaves the source untouched, so a two-way binding never writes back.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => Binding.DoNothing;
    }
}

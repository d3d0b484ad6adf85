/*
 * Maps a positive int to true, and maps true back to the binding's ConverterParameter.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace belreren.Classes
{
    [ValueConversion(typeof(int), typeof(bool))]
    public class IntegerToBoolConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A non-null value that is not a boxed int throws an InvalidCastException here.
            return value != null && (int)value > 0;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null || !(bool)value)
            {
                // UnsetValue leaves the source unchanged when the target becomes false.
                return DependencyProperty.UnsetValue;
            }

            return parameter;
        }
    }
}

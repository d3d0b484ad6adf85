/*
 * Applies Operation to the bound value with ConverterParameter as the second operand, both turned
 * into doubles with the invariant culture; missing inputs, failed conversions, unknown operations
 * and non-positive divisors all give Binding.DoNothing, so the target keeps its current value.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace belreren.Classes
{
    public sealed class MathConverter : IValueConverter
    {
        public MathOperation Operation { get; set; }

        private static readonly CultureInfo InvariantCulture = CultureInfo.InvariantCulture;

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return DoConvert(value, parameter, Operation);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return Binding.DoNothing;
        }

        private static object DoConvert(object value, object parameter, MathOperation operation)
        {
            // Binding.DoNothing is returned here instead of a default, so an unresolved binding or
            // a missing parameter never pushes 0 into the target.
            if (value == null ||
                parameter == null ||
                value == DependencyProperty.UnsetValue ||
                parameter == DependencyProperty.UnsetValue ||
                value == DBNull.Value ||
                parameter == DBNull.Value)
            {
                return Binding.DoNothing;
            }

            try
            {
                // For example, a value of 200 with parameter "0.5" and Multiply gives 100; a
                // parameter such as "abc" throws and is caught below.
                var dValue = ToDouble(value);
                var dParameter = ToDouble(parameter);

                switch (operation)
                {
                    case MathOperation.Add:
                        return dValue + dParameter;
                    case MathOperation.Divide:
                        // Zero and negative divisors are both refused: 10 divided by -2 gives
                        // DoNothing, not -5.
                        if (dParameter > 0)
                        {
                            return dValue / dParameter;
                        }
                        return Binding.DoNothing; // do not throw exception
                    case MathOperation.Multiply:
                        return dValue * dParameter;
                    case MathOperation.Subtract:
                        return dValue - dParameter;
                    default:
                        return Binding.DoNothing;
                }
            }
            catch
            {
                return Binding.DoNothing;
            }
        }

        // Convert generic input value to System.Double
        public static double ToDouble(object value)
        {
            if (value == null)
            {
                return 0;
            }

            // Values that do not implement IConvertible throw an InvalidCastException, which
            // DoConvert catches.
            return ((IConvertible)value).ToDouble(InvariantCulture);
        }
    }
}

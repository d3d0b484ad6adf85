// Stand-in for the libthemes theme library's NumericUpDown: written from this program's callers.
using System;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Input;

namespace libthemes.Controls
{
    public class NumericUpDown : TextBox
    {
        private double? _value;

        public NumericUpDown()
        {
            Minimum = double.MinValue;
            Maximum = double.MaxValue;
        }

        public double Minimum { get; set; }

        public double Maximum { get; set; }

        public double? Value
        {
            get { return _value; }
            set
            {
                _value = value.HasValue ? Math.Min(Math.Max(value.Value, Minimum), Maximum) : (double?)null;
                Text = _value.HasValue ? _value.Value.ToString(CultureInfo.CurrentCulture) : string.Empty;
            }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            double parsed;
            if (double.TryParse(Text, NumberStyles.Float, CultureInfo.CurrentCulture, out parsed))
                _value = Math.Min(Math.Max(parsed, Minimum), Maximum);
            else
                _value = null;
        }

        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            base.OnPreviewKeyDown(e);
            if (e.Key == Key.Up || e.Key == Key.Down)
            {
                Step(e.Key == Key.Up ? 1d : -1d);
                e.Handled = true;
            }
        }

        protected override void OnPreviewMouseWheel(MouseWheelEventArgs e)
        {
            base.OnPreviewMouseWheel(e);
            if (IsKeyboardFocusWithin)
            {
                Step(e.Delta > 0 ? 1d : -1d);
                e.Handled = true;
            }
        }

        protected override void OnLostKeyboardFocus(KeyboardFocusChangedEventArgs e)
        {
            base.OnLostKeyboardFocus(e);
            Value = _value;
        }

        private void Step(double delta)
        {
            Value = (_value ?? 0d) + delta;
            CaretIndex = Text.Length;
        }
    }
}

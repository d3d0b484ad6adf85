using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using belreren.Classes;
using libmpv;
using belreren.Config;
using System.Windows.Threading;

namespace belreren.Controls.Clock
{
    /// <summary>
    /// Interaction logic for DigitalClock.xaml
    /// </summary>
    public partial class DigitalClock : UserControl
    {
        public static readonly DependencyProperty ClockFontSizeProperty =
DependencyProperty.Register("ClockFontSize", typeof(double), typeof(DigitalClock),
new PropertyMetadata(26.667));

        public static readonly DependencyProperty HoursProperty =
        DependencyProperty.Register("Hours", typeof(int), typeof(DigitalClock),
        new PropertyMetadata(0));

        public static readonly DependencyProperty MinutesProperty =
        DependencyProperty.Register("Minutes", typeof(int), typeof(DigitalClock),
        new PropertyMetadata(0));

        public static readonly DependencyProperty SecondsProperty =
        DependencyProperty.Register("Seconds", typeof(int), typeof(DigitalClock),
        new PropertyMetadata(0));

        public double ClockFontSize
        {
            get => (double)GetValue(ClockFontSizeProperty);
            set => SetValue(ClockFontSizeProperty, value);
        }

        public int Hours
        {
            get => (int)GetValue(HoursProperty);
            set => SetValue(HoursProperty, value);
        }

        public int Minutes
        {
            get => (int)GetValue(MinutesProperty);
            set => SetValue(MinutesProperty, value);
        }

        public int Seconds
        {
            get => (int)GetValue(SecondsProperty);
            set => SetValue(SecondsProperty, value);
        }

        public DigitalClock()
        {
            InitializeComponent();
        }
    }
}

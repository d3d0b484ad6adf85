// Stand-in for the libthemes theme library's pulse loader (an indicator shown while it is active):
// written from this program's callers (LocalPlayer's RecordingPulse: IsActive, Margin, ToolTip).
using System.Windows;
using System.Windows.Controls;

namespace libthemes.Controls.Loaders
{
    public class PulseLoader : Border
    {
        public static readonly DependencyProperty IsActiveProperty =
            DependencyProperty.Register("IsActive", typeof(bool), typeof(PulseLoader),
                new PropertyMetadata(false, OnIsActiveChanged));

        public PulseLoader()
        {
            Visibility = Visibility.Collapsed;
        }

        public bool IsActive
        {
            get => (bool)GetValue(IsActiveProperty);
            set => SetValue(IsActiveProperty, value);
        }

        private static void OnIsActiveChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            ((PulseLoader)d).Visibility = (bool)e.NewValue ? Visibility.Visible : Visibility.Collapsed;
        }
    }
}

/*
 * Shows a single guide entry, with the entry and its text size exposed as dependency properties
 * that markup can bind; beyond these wrappers the class has no logic.
 */
using System.Windows;
using System.Windows.Controls;
using belreren.M3U.Xtream.Entities;

namespace belreren.Controls.Epg
{
    /// <summary>
    /// Interaction logic for GuideView.xaml
    /// </summary>
    public partial class GuideView : UserControl
    {
        public GuideView()
        {
            this.InitializeComponent();
        }

        public static readonly DependencyProperty EpgSourceProperty =
            DependencyProperty.Register(@"EpgSource", typeof(MagEpgItem),typeof(GuideView),
                new PropertyMetadata(null));
       

        /// <summary>
        /// The literal 18.0 keeps the default's type equal to the registered double type, which
        /// Register requires.
        /// </summary>
        public static readonly DependencyProperty EpgFontSizeProperty =
            DependencyProperty.Register(@"EpgFontSize", typeof(double), typeof(GuideView), new PropertyMetadata(18.0));


        public MagEpgItem EpgSource
        {
            get => (MagEpgItem) GetValue(EpgSourceProperty);
            set => this.SetValue(EpgSourceProperty, value);
        }

        public double EpgFontSize
        {
            get => (double) GetValue(EpgFontSizeProperty);
            set => this.SetValue(EpgFontSizeProperty, value);
        }
    }
}

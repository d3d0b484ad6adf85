/*
 * Declares a control that shows one channel's guide: its collection of guide items, a font size
 * and a channel name are dependency properties, so markup can set, style and bind them. A click on
 * its cancel button becomes a bubbling routed event that any ancestor element can handle.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using libmpv.Collections;
using belreren.M3U.Xtream.Entities;

namespace belreren.Controls.Epg
{
    /// <summary>
    /// Interaction logic for GuideChannelView.xaml
    /// </summary>
    public partial class GuideChannelView : UserControl
    {
        public GuideChannelView()
        {
            this.InitializeComponent();
        }
        
        #region Dependency property

        /// <summary>
        /// Registered with a null default, so the view has no items to show until a collection is
        /// assigned.
        /// </summary>
        public static readonly DependencyProperty GuideSourceProperty =
            DependencyProperty.Register(@"GuideSource", typeof(ObservableCollectionEx<MagEpgItem>), typeof(GuideChannelView),
                new PropertyMetadata(null));

        /// <summary>
        /// The default is the double literal 18.0 because a metadata default must match the
        /// registered type, and an int 18 here would make Register throw.
        /// </summary>
        public static readonly DependencyProperty GuideFontSizeProperty =
            DependencyProperty.Register(@"GuideFontSize", typeof(double), typeof(GuideChannelView), new PropertyMetadata(18.0));

        #endregion

        
        
        #region Router Events

        /// <summary>
        /// Bubble routing carries the event from this view up through its ancestors, so a
        /// containing element can handle CancelEpgClick without holding a reference to this view.
        /// </summary>
        public static readonly RoutedEvent CancelEpgClickEvent =
            EventManager.RegisterRoutedEvent(@"CancelEpgClick", RoutingStrategy.Bubble, typeof(RoutedEventHandler),
                typeof(GuideChannelView));
        
        #endregion




        #region property
        /// <summary>
        /// This wrapper only forwards to GetValue and SetValue, and bindings and styles use the
        /// dependency property directly, so logic added here would be skipped by them.
        /// </summary>
        public double GuideFontSize
        {
            get => (double)GetValue(GuideFontSizeProperty);
            set => this.SetValue(GuideFontSizeProperty, value);
        }

        public ObservableCollectionEx<MagEpgItem> GuideSource
        {
            get => (ObservableCollectionEx<MagEpgItem>) GetValue(GuideSourceProperty);
            set => this.SetValue(GuideSourceProperty, value);
        }

     
        public static readonly DependencyProperty EpgChannelNameProperty =
            DependencyProperty.Register(@"EpgChannelName", typeof(string), typeof(GuideChannelView),
                new PropertyMetadata(null));

        public string EpgChannelName
        {
            get => (string) GetValue(EpgChannelNameProperty);
            set => this.SetValue(EpgChannelNameProperty, value);
        }

        #endregion



        #region Event handler

        /// <summary>
        /// Lets code and markup subscribe with ordinary event syntax, while the handlers are kept
        /// in the element's routed handler store rather than in a delegate field.
        /// </summary>
        public event RoutedEventHandler CancelEpgClick
        {
            add => AddHandler(CancelEpgClickEvent, value);
            remove => RemoveHandler(CancelEpgClickEvent, value);
        }

        #endregion

        /// <summary>
        /// The args name this view as the source, so a handler higher up can tell which guide view
        /// asked to close.
        /// </summary>
        private void EpgCancelButtonOnClick(object sender, RoutedEventArgs e)
        {
            RaiseEvent(new RoutedEventArgs(CancelEpgClickEvent, this));
        }
}
}

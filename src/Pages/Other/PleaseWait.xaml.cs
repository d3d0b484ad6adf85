using System.Windows;
using System.Windows.Controls;

namespace belreren.Pages.Other
{
    /// <summary>
    /// The busy page laid over the window while something loads; the caller removes it.
    /// </summary>
    public partial class PleaseWait : Page
    {
        public PleaseWait()
        {
            InitializeComponent();
        }

        public event RoutedEventHandler CancelClick;

        /// <summary>Whether the busy indicator runs (callers stop it before they remove the page).</summary>
        public bool IsArcsActive
        {
            get => Arcs.IsIndeterminate;
            set => Arcs.IsIndeterminate = value;
        }

        private void CancelButton_OnClick(object sender, RoutedEventArgs e)
        {
            CancelClick?.Invoke(this, e);
        }
    }
}

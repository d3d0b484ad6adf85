/*
 * A PIN prompt shown inside the main window's PinDialog host, with Show working as an awaitable
 * modal call. Show clears a static result, fills the host with a new instance, blurs the window
 * and adds an Esc key handler. It then polls that result every 10 ms on a thread-pool thread until
 * a button handler sets it. Once set, it undoes the UI changes and returns the result.
 */
using libmpv.Extensions;
using belreren.Controls.MessageBox;
using belreren.Helpers;
using belreren.Pages.VideoPlayer;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace belreren.Controls.OpenDialog
{
    /// <summary>
    /// Interaction logic for PinDialog.xaml
    /// </summary>
    public partial class PinDialog : Page
    {
        /// <summary>
        /// Static so that Show's polling loop can see values written by instance handlers; every
        /// instance writes this same field.
        /// </summary>
        private static MsgBoxResult? _result;

        private readonly string _pinPassword;

        public PinDialog(string password)
        {
            InitializeComponent();
            _pinPassword = password;
        }

        public static async Task<MsgBoxResult> Show(string password, LocalPlayer localPlayer)
        {
            // Cleared first so a result left over from an earlier prompt cannot end this wait at
            // once.
            _result = null;
            DispatcherHelper.CheckInvokeOnUI(() =>
            {
                // Without a main window nothing is shown, but the wait below still runs until
                // _result is set.
                if (MainWindow.Instance == null) return;
                MainWindow.Instance.Blur.Radius = 10;
                MainWindow.Instance.HalfShowGrid.Visibility = Visibility.Visible;
                MainWindow.Instance.PinDialog.Visibility = Visibility.Visible;
                MainWindow.Instance.PinDialog.Content = new PinDialog(password);
                MainWindow.Instance.AddHandler(UIElement.PreviewKeyUpEvent,
                    new KeyEventHandler(Global.Instance.EscCancelPinDialog), true);
                MainWindow.Instance.PinDialog.Focus();
            });
            // The polling blocks a pool thread rather than the UI thread, so the button clicks can
            // still run and set _result.
            var result = await Task.Run(() =>
            {
                while (_result == null)
                    Task.Delay(10).Wait();
                return _result ?? MsgBoxResult.Cancel;
            });
            DispatcherHelper.CheckInvokeOnUI(() =>
            {
                // Delegates built from the same method and target compare equal, so this new
                // delegate removes the handler added earlier.
                MainWindow.Instance.RemoveHandler(UIElement.PreviewKeyUpEvent, new KeyEventHandler(Global.Instance.EscCancelPinDialog));
                MainWindow.Instance.PinDialog.Content = null;
                MainWindow.Instance.PinDialog.Visibility = Visibility.Collapsed;
                MainWindow.Instance.HalfShowGrid.Visibility = Visibility.Collapsed;
                MainWindow.Instance.Blur.Radius = 0;
            });
            return result;
        }

        private void Unlock_OnClick(object sender, RoutedEventArgs e)
        {
            var pin = PinBox.Password;
            // An empty entry never unlocks, even when the stored PIN is also empty; "1234" against
            // "1234" gives Yes, and anything else gives No.
            if (pin.Any() && pin == _pinPassword)
                _result = MsgBoxResult.Yes;
            else
                _result = MsgBoxResult.No;
        }

        internal void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            // Setting Cancel ends Show's wait with that result.
            _result = MsgBoxResult.Cancel;
        }
    }
}

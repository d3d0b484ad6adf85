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
        private static MsgBoxResult? _result;

        private readonly string _pinPassword;

        public PinDialog(string password)
        {
            InitializeComponent();
            _pinPassword = password;
        }

        public static async Task<MsgBoxResult> Show(string password, LocalPlayer localPlayer)
        {
            DispatcherHelper.CheckInvokeOnUI(() =>
            {
                if (MainWindow.Instance == null) return;
                MainWindow.Instance.Blur.Radius = 10;
                MainWindow.Instance.HalfShowGrid.Visibility = Visibility.Visible;
                MainWindow.Instance.PinDialog.Visibility = Visibility.Visible;
                MainWindow.Instance.PinDialog.Content = new PinDialog(password);
                EventManager.RegisterClassHandler(typeof(Window), UIElement.PreviewKeyUpEvent,
                    new KeyEventHandler(Global.Instance.EscCancel1), true);
                MainWindow.Instance.PinDialog.Focus();
            });
            return await Task.Run(() =>
            {
                while (_result == null)
                    Task.Delay(10).Wait();
                return _result ?? MsgBoxResult.Cancel;
            });
        }

        private void Unlock_OnClick(object sender, RoutedEventArgs e)
        {
            var pin = PinBox.Password;
            if (pin.Any() && pin == _pinPassword)
                _result = MsgBoxResult.Yes;
            else
                _result = MsgBoxResult.No;
        }

        private void Cancel_OnClick(object sender, RoutedEventArgs e)
        {
            _result = MsgBoxResult.Cancel;
        }
    }
}

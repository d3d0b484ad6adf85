using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace belreren.Controls.MessageBox
{
    /// <summary>
    /// A message shown as an overlay page on MainWindow; the task ends with the button the user chose.
    /// </summary>
    public partial class MessageBox : Page
    {
        private readonly TaskCompletionSource<MsgBoxResult> _result = new TaskCompletionSource<MsgBoxResult>();

        private MessageBox(string text, string caption, MsgBoxButtons buttons)
        {
            InitializeComponent();
            CaptionText.Text = caption;
            MessageText.Text = text;
            var isOk = buttons == MsgBoxButtons.OK;
            OkButton.Visibility = isOk ? Visibility.Visible : Visibility.Collapsed;
            YesButton.Visibility = isOk ? Visibility.Collapsed : Visibility.Visible;
            NoButton.Visibility = isOk ? Visibility.Collapsed : Visibility.Visible;
            CancelButton.Visibility = isOk ? Visibility.Collapsed : Visibility.Visible;
        }

        public static Task<MsgBoxResult> ShowAsync(Window owner, string text, string caption)
        {
            return ShowAsync(owner, text, caption, MsgBoxButtons.OK);
        }

        /// <summary>Shows the message over MainWindow (the owner, when given, is MainWindow too).</summary>
        public static Task<MsgBoxResult> ShowAsync(Window owner, string text, string caption, MsgBoxButtons buttons)
        {
            var messageBox = new MessageBox(text, caption, buttons);
            MainWindow.AddPage(messageBox);
            return messageBox._result.Task;
        }

        /// <summary>Hands the result back once the page has left ContentOnTop, so a caller's next RemovePage takes the page below.</summary>
        private void Close(MsgBoxResult result)
        {
            Unloaded += (s, e) => _result.TrySetResult(result);
            MainWindow.RemovePage();
        }

        private void OkButton_OnClick(object sender, RoutedEventArgs e) => Close(MsgBoxResult.Yes);

        private void YesButton_OnClick(object sender, RoutedEventArgs e) => Close(MsgBoxResult.Yes);

        private void NoButton_OnClick(object sender, RoutedEventArgs e) => Close(MsgBoxResult.No);

        private void CancelButton_OnClick(object sender, RoutedEventArgs e) => Close(MsgBoxResult.Cancel);
    }
}

/*
 * A form page for entering or editing an account's name, portal address, credentials, user agents,
 * HTTP proxy, request method and optional poster image, prefilled from an existing Account when
 * one is passed. The clear commands each blank one text box. The reveal icon swaps between two
 * password boxes and copies the text across on each swap. On confirmation the fields are checked
 * in a fixed order and the first failure is shown in a message box; otherwise a new Account is
 * raised through OkClick, while No and the close icon raise CancelClick. The poster path lives in
 * PosterPath, and its image is loaded on a thread-pool thread and then shown through the
 * dispatcher.
 */
using libmpv.Extensions;
using libmpv.VistaDialog;
using libthemes.Controls;
using Microsoft.Win32;
using belreren.Classes;
using belreren.Controls.MessageBox;
using belreren.Events;
using belreren.Extensions;
using belreren.Helpers;
using belreren.Language;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Threading;

namespace belreren.Controls.OpenDialog
{
    /// <summary>
    /// Interaction logic for Addm3UAccountDialog.xaml
    /// </summary>
    public partial class Addm3UAccountDialog : Page
    {
        public Addm3UAccountDialog(Account account, bool isEdit)
        {
            InitializeComponent();

            // Each command wraps the method below that blanks one text box.
            NameBoxClearCommand = new RelayCommand(NameBoxClear);
            AddressBoxClearCommand = new RelayCommand(AddressBoxClear);
            UsernameBoxClearCommand = new RelayCommand(UsernameBoxClear);
            UserAgentBoxClearCommand = new RelayCommand(UserAgentBoxClear);
            PlayerUserAgentBoxClearCommand = new RelayCommand(PlayerUserAgentBoxClear);
            HttpProxyBoxClearCommand = new RelayCommand(HttpProxyBoxClear);

            // The header depends only on isEdit, not on whether an account was passed.
            if (isEdit)
                TbHeader.Text = LanguageManager.GetLanguageValue("edit_account");
            else
                TbHeader.Text = LanguageManager.GetLanguageValue("add_account");

            if (account != null)
            {
                tbName.Text = account.Name;
                tbAddress.Text = account.Address;
                tbUser.Text = account.Username;
                // The password goes into both boxes so that whichever one is visible shows it.
                PasswordHidden.Text = account.Password;
                PasswordUnmask.Text = account.Password;
                tbUserAgent.Text = account.UserAgent;
                tbPlayerUserAgent.Text = account.PlayerUserAgent;
                tbHttpProxy.Text = account.HttpProxy;
                // Any method whose first character is not 'G' selects the second item. For example
                // "GET" gives 'G' and the first item, "POST" gives 'P' and the second, and an
                // empty string gives the default char and also the second.
                cbRequestMethod.SelectedItem = account.RequestMethod.FirstOrDefault() != 'G'
                    ? cbRequestMethod.Items[1]
                    : cbRequestMethod.Items[0];
                PosterPath = account.Poster;

                // Only a non-empty path starts a load; otherwise the placeholder viewbox stays
                // visible.
                if (PosterPath.Any())
                    Task.Run(async () =>
                    {
                        // ConfigureAwait(false) lets the continuation run off the UI thread, so
                        // the image and visibility changes are marshalled back through InvokeOnUI.
                        var poster = await PosterPath.LoadImage().ConfigureAwait(false);
                        DispatcherHelper.InvokeOnUI(() =>
                        {
                            PosterImage.Source = poster;
                            PosterImage.Visibility = Visibility.Visible;
                            ViewboxPoster.Visibility = Visibility.Hidden;
                        });
                    });
            }
            else
            {
                // A new account starts on the second item, the same one any non-'G' method
                // selects.
                cbRequestMethod.SelectedItem = cbRequestMethod.Items[1];
            }
        }

        public IRelayCommand NameBoxClearCommand { get; }

        public IRelayCommand AddressBoxClearCommand { get; }

        public IRelayCommand UsernameBoxClearCommand { get; }

        public IRelayCommand UserAgentBoxClearCommand { get; }

        public IRelayCommand PlayerUserAgentBoxClearCommand { get; }

        public IRelayCommand HttpProxyBoxClearCommand { get; }

        public event EventHandler CancelClick;
        public event AccountEventHandler OkClick;

        /// <summary>
        /// Holds the chosen image path, or an empty string after the default poster is restored,
        /// and is copied into Account.Poster on confirmation.
        /// </summary>
        private string PosterPath { get; set; }

        public void NameBoxClear()
        {
            tbName.Text = string.Empty;
        }

        public void AddressBoxClear()
        {
            tbAddress.Text = string.Empty;
        }

        public void UsernameBoxClear()
        {
            tbUser.Text = string.Empty;
        }

        public void UserAgentBoxClear()
        {
            tbUserAgent.Text = string.Empty;
        }

        public void PlayerUserAgentBoxClear()
        {
            tbPlayerUserAgent.Text = string.Empty;
        }

        public void HttpProxyBoxClear()
        {
            tbHttpProxy.Text = string.Empty;
        }

        private void Close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Closing raises the same CancelClick as the No button.
            CancelClick?.Invoke(this, new EventArgs());
        }

        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            Focus();
        }


        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            // Only PasswordUnmask is read below, so text typed into PasswordHidden while it is
            // showing has to be copied over first.
            if (PasswordHidden.Visibility == Visibility.Visible) PasswordUnmask.Text = PasswordHidden.Text;

            // Checks run as name, then address via IsValidPortal, then username, then password,
            // and only the first failure sets the message.
            string error = null;
            if (tbName.Text.IsNullOrEmpty())
            {
                error = LanguageManager.GetLanguageValue("account_name_required");
            }
            else if (!tbAddress.Text.IsValidPortal())
            {
                error = LanguageManager.GetLanguageValue("invalid_url");
            }
            else if (tbUser.Text.IsNullOrEmpty())
            {
                error = LanguageManager.GetLanguageValue("username_required");
            }
            else if (PasswordUnmask.Text.IsNullOrEmpty())
            {
                error = LanguageManager.GetLanguageValue("password_required");
            }

            if (!error.IsNullOrEmpty())
            {
                // The message box is awaited inside a local async method so that SetBlurEffect
                // runs only after the box closes. The whole sequence is queued on the UI thread at
                // Send priority.
                async void Action()
                {
                    await MessageBox.MessageBox.ShowAsync(null, error, "settings_error");
                    MainWindow.SetBlurEffect();
                }

                DispatcherHelper.InvokeOnUI(Action, DispatcherPriority.Send);
            }
            else
            {
                // The method is the selected item's content. If the content is not a string or is
                // empty, it falls back to "GET".
                var requestMethod = ((ComboBoxItem)cbRequestMethod.SelectedItem).Content as string;
                if (requestMethod.IsNullOrEmpty()) requestMethod = "GET";
                // The form does not collect the device fields (Mac, serial, device IDs, firmware,
                // model, time zone), so they are set to empty strings.
                var account = new Account
                {
                    Name = tbName.Text,
                    Poster = PosterPath,
                    Address = tbAddress.Text,
                    Mac = string.Empty,
                    Username = tbUser.Text,
                    Password = PasswordUnmask.Text,
                    SerialNumber = string.Empty,
                    DeviceID = string.Empty,
                    DeviceID2 = string.Empty,
                    Firmware = string.Empty,
                    StbModel = string.Empty,
                    TimeZone = string.Empty,
                    UserAgent = tbUserAgent.Text,
                    PlayerUserAgent = tbPlayerUserAgent.Text,
                    HttpProxy = tbHttpProxy.Text,
                    RequestMethod = requestMethod
                };
                // The new Account reaches the host only through this event, and nothing here
                // closes the page.
                OkClick?.Invoke(this, new AccountEventArgs(account));
            }
        }

        private void No_Click(object sender, RoutedEventArgs e)
        {
            CancelClick?.Invoke(this, new EventArgs());
        }

        /// <summary>
        /// Before each swap, the text of the visible box is copied into the box about to appear so
        /// edits carry over. The icon geometry and the button height (16 or 12) follow the state.
        /// </summary>
        private void RevealButtonIcon_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (PasswordHidden.Visibility != Visibility.Visible)
            {
                PasswordHidden.Text = PasswordUnmask.Text;
                PasswordHidden.Visibility = Visibility.Visible;
                PasswordUnmask.Visibility = Visibility.Hidden;
                RevealPathIcon.Data = (Geometry)FindResource("RevealOffIcon");
                RevealButtonIcon.Height = 16;
            }
            else
            {
                PasswordUnmask.Text = PasswordHidden.Text;
                PasswordUnmask.Visibility = Visibility.Visible;
                PasswordHidden.Visibility = Visibility.Hidden;
                RevealPathIcon.Data = (Geometry)FindResource("RevealIcon");
                RevealButtonIcon.Height = 12;
            }
        }

        private void RevealButtonIcon_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Hover highlight, undone in the MouseLeave handler below.
            RevealButtonIcon.Background = (SolidColorBrush)FindResource("SecondaryColor");
        }

        private void RevealButtonIcon_OnMouseLeave(object sender, MouseEventArgs e)
        {
            RevealButtonIcon.Background = (Brush)FindResource("TransparentColor");
        }

        private void DefaultPosterButton_OnClick(object sender, RoutedEventArgs e)
        {
            // An empty path makes the saved Account.Poster empty, and the image is cleared so the
            // placeholder shows again.
            PosterPath = string.Empty;
            PosterImage.Source = null;
            PosterImage.Visibility = Visibility.Collapsed;
            ViewboxPoster.Visibility = Visibility.Visible;
        }

        private void PosterButton_OnClick(object sender, RoutedEventArgs args)
        {
            var openFileDialog = new VistaOpenFileDialog { Multiselect = false };
            openFileDialog.Title = LanguageManager.GetLanguageValue("browse_account_logo");
            openFileDialog.RestoreDirectory = true;
            openFileDialog.Filter = "Image Files (.jpg;.png;)|*.jpg;*.png;*.jpeg;*.bmp;*.wmf;*.emf|All files (*.*)|*.*";
            // The file is taken only when the dialog returns true.
            if (openFileDialog.ShowDialog(MainWindow.Instance).Value)
            {
                PosterPath = openFileDialog.FileName;
                // This uses the same background load and UI hand-off as the constructor.
                Task.Run(async () =>
                {
                    var poster = await PosterPath.LoadImage().ConfigureAwait(false);
                    DispatcherHelper.InvokeOnUI(() =>
                    {
                        PosterImage.Source = poster;
                        PosterImage.Visibility = Visibility.Visible;
                        ViewboxPoster.Visibility = Visibility.Hidden;
                    });
                });
            }
        }
    }
}

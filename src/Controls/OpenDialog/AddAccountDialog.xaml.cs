/*
 * Backs a WPF page that collects the settings of one portal account, either blank for a new entry
 * or prefilled from an existing Account when editing. The constructor fills the fields and starts
 * loading any poster image in the background. The page builds an Account from the fields only when
 * OK passes the name, portal and MAC checks, and hands it to subscribers through OkClick. Closing
 * or cancelling raises CancelClick instead. The MAC can be shown in clear or masked form by
 * toggling between two linked text boxes.
 */
using System;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;
using System.Windows.Navigation;
using System.Windows.Threading;
using libthemes.Controls;
using libmpv.Extensions;
using libmpv.VistaDialog;
using belreren.Classes;
using belreren.Controls.MessageBox;
using belreren.Events;
using belreren.Extensions;
using belreren.Helpers;
using MessageBox = belreren.Controls.MessageBox.MessageBox;
using belreren.Language;
namespace belreren.Controls.OpenDialog
{
    public partial class AddAccountDialog : Page
    {
        /// <summary>
        /// A null account leaves the fields empty; isEdit only chooses the header text and has no
        /// effect on how the fields are filled.
        /// </summary>
        public AddAccountDialog(Account account, bool isEdit)
        {
            this.InitializeComponent();
            // Each command wraps the matching clear method below so that a command binding can
            // empty that single field.
            this.NameBoxClearCommand = new RelayCommand(this.NameBoxClear);
            this.MacUnmaskClearCommand = new RelayCommand(this.MacUnmaskClear);
            this.SnBoxClearCommand = new RelayCommand(this.SnBoxClear);
            this.DeviceIdBoxClearCommand = new RelayCommand(this.DeviceIdBoxClear);
            this.DeviceId2BoxClearCommand = new RelayCommand(this.DeviceId2BoxClear);
            this.FirmwareBoxClearCommand = new RelayCommand(this.FirmwareBoxClear);
            this.StbModelBoxClearCommand = new RelayCommand(this.StbModelBoxClear);
            this.TimeZoneBoxClearCommand = new RelayCommand(this.TimeZoneBoxClear);
            this.UserAgentBoxClearCommand = new RelayCommand(this.UserAgentBoxClear);
            this.PlayerUserAgentBoxClearCommand = new RelayCommand(this.PlayerUserAgentBoxClear);
            this.HttpProxyBoxClearCommand = new RelayCommand(this.HttpProxyBoxClear);
            if (isEdit)
            {
                this.TbHeader.Text = LanguageManager.GetLanguageValue("EditAccount");
            }
            else
            {
                this.TbHeader.Text = LanguageManager.GetLanguageValue("AddNewAccount");
            }

            if (account != null)
            {
                this.tbName.Text = account.Name;
                this.tbAddress.Text = account.Address;
                // Both MAC boxes get the same value, so the MAC shows correctly whichever box is
                // visible at the time.
                this.MacUnmask.Text = account.Mac;
                this.MacHidden.Text = account.Mac;
                this.tbSerialNumber.Text = account.SerialNumber;
                this.tbDeviceId.Text = account.DeviceID;
                this.tbDeviceId2.Text = account.DeviceID2;
                this.tbFirmware.Text = account.Firmware;
                this.tbStbModel.Text = account.StbModel;
                this.tbTimeZone.Text = account.TimeZone;
                this.tbUserAgent.Text = account.UserAgent;
                this.tbPlayerUserAgent.Text = account.PlayerUserAgent;
                this.tbHttpProxy.Text = account.HttpProxy;
                // Only the first character is tested: "GET" selects Items[0], while "POST" or an
                // empty string (FirstOrDefault gives '\0') selects Items[1], the same item a new
                // account gets by default.
                this.cbRequestMethod.SelectedItem = account.RequestMethod.FirstOrDefault() == 'G' ? this.cbRequestMethod.Items[0] : this.cbRequestMethod.Items[1];
                this.PosterPath = account.Poster;
                // PosterPath holds the account's poster path; an empty path keeps the default
                // poster view.
                if (this.PosterPath.Any())
                {
                    // The image loads off the UI thread, so the constructor returns before the
                    // poster appears; the WPF controls are then set back on the UI thread.
                    Task.Run(async () =>
                             {
                                 var posterSource = await this.PosterPath.LoadImage();
                                 DispatcherHelper.InvokeOnUI(() =>
                                                             {
                                                                 this.PosterImage.Source = posterSource;
                                                                 this.PosterImage.Visibility = Visibility.Visible;
                                                                 this.ViewboxPoster.Visibility = Visibility.Collapsed;
                                                             });
                             });
                }
            }
            else
            {
                // New accounts default to the second request-method item, the same one the edit
                // path picks for any method not starting with 'G'.
                this.cbRequestMethod.SelectedItem = this.cbRequestMethod.Items[1];
            }
        }
        public IRelayCommand NameBoxClearCommand { get; }
        public IRelayCommand MacUnmaskClearCommand { get; }
        public IRelayCommand SnBoxClearCommand { get; }
        public IRelayCommand DeviceIdBoxClearCommand { get; }
        public IRelayCommand DeviceId2BoxClearCommand { get; }
        public IRelayCommand FirmwareBoxClearCommand { get; }
        public IRelayCommand StbModelBoxClearCommand { get; }
        public IRelayCommand TimeZoneBoxClearCommand { get; }
        public IRelayCommand UserAgentBoxClearCommand { get; }
        public IRelayCommand PlayerUserAgentBoxClearCommand { get; }
        public IRelayCommand HttpProxyBoxClearCommand { get; }
        /// <summary>
        /// Private backing events lie behind the public add/remove accessors, so only this page can
        /// raise them.
        /// </summary>
        private event EventHandler CancelClickEvent;
        public event EventHandler CancelClick
        {
            add { this.CancelClickEvent += value; }
            remove { this.CancelClickEvent -= value; }
        }
        /// <summary>
        /// OkClick carries the built Account to the host; the page does not store or save the
        /// account itself.
        /// </summary>
        private event AccountEventHandler OkClickEvent;
        public event AccountEventHandler OkClick
        {
            add { this.OkClickEvent += value; }
            remove { this.OkClickEvent -= value; }
        }
        /// <summary>
        /// Holds the chosen poster file path; an empty string means the default poster, which is
        /// what DefaultPosterButton_OnClick sets.
        /// </summary>
        private string PosterPath { get; set; }
        public void NameBoxClear()
        {
            this.tbName.Text = string.Empty;
        }
        public void MacUnmaskClear()
        {
            this.MacUnmask.Text = string.Empty;
        }
        public void SnBoxClear()
        {
            this.tbSerialNumber.Text = string.Empty;
        }
        public void DeviceIdBoxClear()
        {
            this.tbDeviceId.Text = string.Empty;
        }
        public void DeviceId2BoxClear()
        {
            this.tbDeviceId2.Text = string.Empty;
        }
        public void FirmwareBoxClear()
        {
            this.tbFirmware.Text = string.Empty;
        }
        public void StbModelBoxClear()
        {
            this.tbStbModel.Text = string.Empty;
        }
        public void TimeZoneBoxClear()
        {
            this.tbTimeZone.Text = string.Empty;
        }
        public void UserAgentBoxClear()
        {
            this.tbUserAgent.Text = string.Empty;
        }
        public void PlayerUserAgentBoxClear()
        {
            this.tbPlayerUserAgent.Text = string.Empty;
        }
        public void HttpProxyBoxClear()
        {
            this.tbHttpProxy.Text = string.Empty;
        }
        private void Close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            // Closing the page with the mouse raises the same cancel notification as the No
            // button.
            this.CancelClickEvent?.Invoke(this, new EventArgs());
        }
        private void Grid_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus moves to the page once its grid has loaded.
            this.Focus();
        }
        private void Yes_Click(object sender, RoutedEventArgs e)
        {
            // While the masked box is visible it holds the latest edits, so its text is copied
            // back first; validation and the Account both read MacUnmask alone.
            if (this.MacHidden.Visibility == Visibility.Visible)
            {
                this.MacUnmask.Text = this.MacHidden.Text;
            }

            string content = null;
            // The checks run in order and only the first failure is reported: an empty name with a
            // bad portal URL shows just the name message.
            if (this.tbName.Text.IsNullOrEmpty())
            {
                content = LanguageManager.GetLanguageValue("EnterNameEmpty");
            }
            else if (!this.tbAddress.Text.IsValidPortal())
            {
                content = LanguageManager.GetLanguageValue("PortalUrlInvalidMsg");
            }
            else if (!this.MacUnmask.Text.IsValidMac())
            {
                content = LanguageManager.GetLanguageValue("MacAddressIsNotValid");
            }


            if (!content.IsNullOrEmpty())
            {
                // The message box is awaited on the UI thread at Send priority, and afterwards the
                // main window blur is set again.
                DispatcherHelper.InvokeOnUI(async () =>
                                            {
                                                await belreren.Controls.MessageBox.MessageBox.ShowAsync(null, content, "DownloadServices");
                                                MainWindow.SetBlurEffect();
                                            }, DispatcherPriority.Send);
                // Returning here keeps OkClick from firing, so the host only ever receives
                // accounts that passed all three checks.
                return;
            }

            // The selected item's Content is taken as the method string; an empty or non-string
            // content falls back to "GET".
            var requestMethod = ((ComboBoxItem)this.cbRequestMethod.SelectedItem).Content as string;
            if (requestMethod.IsNullOrEmpty())
            {
                requestMethod = "GET";
            }

            // Username and Password are always empty strings; every other field is taken as typed,
            // and the MAC comes from the checked MacUnmask text.
            var account = new Account
                          {
                              Name = this.tbName.Text,
                              Poster = this.PosterPath,
                              Address = this.tbAddress.Text,
                              Mac = this.MacUnmask.Text,
                              Username = string.Empty,
                              Password = string.Empty,
                              SerialNumber = this.tbSerialNumber.Text,
                              DeviceID = this.tbDeviceId.Text,
                              DeviceID2 = this.tbDeviceId2.Text,
                              Firmware = this.tbFirmware.Text,
                              StbModel = this.tbStbModel.Text,
                              TimeZone = this.tbTimeZone.Text,
                              UserAgent = this.tbUserAgent.Text,
                              PlayerUserAgent = this.tbPlayerUserAgent.Text,
                              HttpProxy = this.tbHttpProxy.Text,
                              RequestMethod = requestMethod
                          };
            // The second argument of AccountEventArgs is always null from this page.
            this.OkClickEvent?.Invoke(this, new AccountEventArgs(account, null));
        }
        private void No_Click(object sender, RoutedEventArgs e)
        {
            this.CancelClickEvent?.Invoke(this, new EventArgs());
        }
        /// <summary>
        /// Toggles between the plain MAC box and the masked one, copying the text across each time
        /// so no edit is lost when the view switches.
        /// </summary>
        private void RevealButtonMac_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (this.MacHidden.Visibility != Visibility.Visible)
            {
                this.MacHidden.Text = this.MacUnmask.Text;
                // The masked box gets both Text and Password set to the same value so its display
                // and stored text match.
                this.MacHidden.Password = this.MacUnmask.Text;
                this.MacHidden.Visibility = Visibility.Visible;
                // Hidden rather than Collapsed keeps the box's layout space, so the swap does not
                // shift the surrounding controls.
                this.MacUnmask.Visibility = Visibility.Hidden;
                this.RevealPathIcon.Data = (Geometry)this.FindResource("RevealIconEdit");
                // Each state uses its own icon and button height: 16 in masked view, 12 in plain
                // view.
                this.RevealButtonMac.Height = 16.0;
            }
            else
            {
                this.MacUnmask.Text = this.MacHidden.Text;
                this.MacUnmask.Visibility = Visibility.Visible;
                this.MacHidden.Visibility = Visibility.Hidden;
                this.RevealPathIcon.Data = (Geometry)this.FindResource("ConcealIconEdit");
                this.RevealButtonMac.Height = 12.0;
            }
        }
        private void RevealButtonMac_OnMouseEnter(object sender, MouseEventArgs e)
        {
            // Hover highlight for the reveal button; OnMouseLeave restores the normal background
            // resource.
            this.RevealButtonMac.Background = (SolidColorBrush)this.FindResource("ButtonMouseOver");
        }
        private void RevealButtonMac_OnMouseLeave(object sender, MouseEventArgs e)
        {
            this.RevealButtonMac.Background = (Brush)this.FindResource("ButtonBackground");
        }
        private void DefaultPosterButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Clearing the path means the next OK saves the account with no poster, and the
            // default poster view comes back.
            this.PosterPath = string.Empty;
            this.PosterImage.Source = null;
            this.PosterImage.Visibility = Visibility.Collapsed;
            this.ViewboxPoster.Visibility = Visibility.Visible;
        }
        private void PosterButton_OnClick(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new VistaOpenFileDialog { Multiselect = false, Title = "Select a poster image", RestoreDirectory = true, Filter = "Image Files (.jpg;.png;)|*.jpg;*.png;*.jpeg;*.bmp;*.wmf;*.emf|All files (*.*)|*.*" };
            // ShowDialog returns a nullable bool; Value is true only when the user confirmed a
            // file.
            if (openFileDialog.ShowDialog(MainWindow.Instance).Value)
            {
                // The path is stored straight away, so OK uses the new poster even if the preview
                // has not loaded yet.
                this.PosterPath = openFileDialog.FileName;
                // Loads the chosen image the same way as the constructor: decode in the
                // background, then set the controls on the UI thread.
                Task.Run(async () =>
                         {
                             var posterSource = await this.PosterPath.LoadImage();
                             DispatcherHelper.InvokeOnUI(() =>
                                                         {
                                                             this.PosterImage.Source = posterSource;
                                                             this.PosterImage.Visibility = Visibility.Visible;
                                                             this.ViewboxPoster.Visibility = Visibility.Collapsed;
                                                         });
                         });
            }
        }
        private void Hyperlink_OnRequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            // UseShellExecute lets the operating system open the link's URI with its default
            // handler, and Handled stops any further navigation handling by WPF.
            Process.Start(new ProcessStartInfo(e.Uri.AbsoluteUri) { UseShellExecute = true });
            e.Handled = true;
        }
    }
}

using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using libmpv.Extensions;
using libmpv.HttpWeb;
using belreren.Classes;
using belreren.Controls.OpenDialog;
using belreren.Events;
using belreren.Extensions;
using belreren.Language;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.Pages.Library;
using belreren.Pages.VideoPlayer;
using MessageBox = belreren.Controls.MessageBox.MessageBox;

namespace belreren.Pages.Other
{
    /// <summary>
    /// The account library: a tile (or a row) per account of the Database; adds, edits, removes and opens accounts
    /// of the three kinds (MAC portal, Xtream user and password, M3U playlist).
    /// </summary>
    public partial class LibraryPage : Page
    {
        private static LibraryPage _currentPage;

        private readonly Panel _accountsPanel;
        private readonly bool _isPageCustomization;
        private bool _isLoadDatabase;
        private CancellationTokenSource _openCancellation;

        /// <param name="isLoadDatabase">Read the accounts from db.txt (at start); else show those already read.</param>
        /// <param name="isPageCustomization">Set the window's title, search handler and add buttons once loaded.</param>
        public LibraryPage(bool isLoadDatabase, bool isPageCustomization)
        {
            InitializeComponent();
            _currentPage = this;
            _isLoadDatabase = isLoadDatabase;
            _isPageCustomization = isPageCustomization;
            _accountsPanel = MainWindow.ConfigMng.Instance.AccountView ? ListPanel : TilesPanel;
        }

        /// <summary>Shows the accounts again on the library page last made (the player calls it when it closes).</summary>
        public static void RefreshCurrentPage()
        {
            _currentPage?.RefreshAccounts();
        }

        private async void LibraryPage_OnLoaded(object sender, RoutedEventArgs e)
        {
            if (_isLoadDatabase)
            {
                _isLoadDatabase = false;
                await Database.LoadDatabaseAsync();
            }

            if (_isPageCustomization)
            {
                MainWindow.SetPageCustomization(new PageCustomization
                {
                    MainTitle = LanguageManager.GetLanguageValue("MainWindow.LibraryText"),
                    SearchBarEvent = SearchBox_TextChanged,
                    Buttons = CreateAddButtons()
                });
            }

            RefreshAccounts();
        }

        private void RefreshAccounts()
        {
            _accountsPanel.Children.Clear();

            IEnumerable<Account> accounts = Database.DataAccount;
            switch (MainWindow.ConfigMng.Instance.SortType)
            {
                case 1:
                    accounts = accounts.OrderBy(a => a.Name, StringComparer.CurrentCultureIgnoreCase);
                    break;
                case 2:
                    accounts = accounts.OrderByDescending(a => a.Name, StringComparer.CurrentCultureIgnoreCase);
                    break;
            }

            foreach (var account in accounts)
            {
                AddAccountElement(account);
            }

            FilterAccounts(MainWindow.GetSearchBarText());
            MainWindow.SetTitleCountItems(Database.DataAccount.Count);
        }

        private async void AddAccountElement(Account account)
        {
            var size = MainWindow.ConfigMng.Instance.AccountSize;
            if (MainWindow.ConfigMng.Instance.AccountView)
            {
                var row = new AccountInLibraryList { Acc = account, AccountName = account.Name, Height = size / 3 };
                row.OnRemoveClick += Account_OnRemoveClick;
                row.OnEditClick += Account_OnEditClick;
                row.OnShowPlayerClick += Account_OnShowPlayerClick;
                _accountsPanel.Children.Add(row);
                if (account.Poster.Any())
                {
                    row.AccountPoster = await LoadPosterAsync(account.Poster);
                }
            }
            else
            {
                var tile = new AccountInLibrary(account) { Width = size, Height = size, Margin = new Thickness(5) };
                tile.OnRemoveClick += Account_OnRemoveClick;
                tile.OnEditClick += Account_OnEditClick;
                tile.OnShowPlayerClick += Account_OnShowPlayerClick;
                _accountsPanel.Children.Add(tile);
                if (account.Poster.Any())
                {
                    tile.AccountPoster = await LoadPosterAsync(account.Poster);
                }
            }
        }

        private static async Task<ImageSource> LoadPosterAsync(string poster)
        {
            try
            {
                return await poster.LoadImage();
            }
            catch
            {
                // ignored: the tile keeps its default picture
            }

            return null;
        }

        private void SearchBox_TextChanged(object sender, TextChangedEventArgs e)
        {
            FilterAccounts(((TextBox)sender).Text);
        }

        private void FilterAccounts(string text)
        {
            foreach (FrameworkElement element in _accountsPanel.Children)
            {
                var name = element is AccountInLibrary tile ? tile.AccountName : ((AccountInLibraryList)element).AccountName;
                element.Visibility = text.IsNullOrEmpty() || name.IndexOf(text, StringComparison.CurrentCultureIgnoreCase) != -1
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            }
        }

        private FrameworkElement CreateAddButtons()
        {
            var buttons = new StackPanel { Orientation = Orientation.Horizontal };
            buttons.Children.Add(CreateAddButton("+ MAC", "AddNewAccount", PortalType.Mac));
            buttons.Children.Add(CreateAddButton("+ Xtream", "add_account", PortalType.UserPass));
            buttons.Children.Add(CreateAddButton("+ M3U", "AddPlaylist", PortalType.Playlist));
            return buttons;
        }

        private Button CreateAddButton(string content, string toolTipKey, PortalType type)
        {
            var button = new Button { Content = content, ToolTip = LanguageManager.GetLanguageValue(toolTipKey), Margin = new Thickness(3, 0, 3, 0) };
            button.Click += (s, e) => ShowAccountDialog(type, null);
            return button;
        }

        /// <summary>The kind of account its fields imply: a MAC address, else a user and password, else a playlist.</summary>
        private static PortalType GetAccountType(Account account)
        {
            if (account.Mac.Any())
            {
                return PortalType.Mac;
            }

            return account.Username.Any() && account.Password.Any() ? PortalType.UserPass : PortalType.Playlist;
        }

        /// <summary>Shows the dialog for the kind of account: a new one when <paramref name="account"/> is null, else an edit of it.</summary>
        private void ShowAccountDialog(PortalType type, Account account)
        {
            var isEdit = account != null;
            AccountEventHandler okClick = (s, e) => SaveAccount(account, e.Acc);
            Page dialog;
            switch (type)
            {
                case PortalType.Mac:
                {
                    var portalDialog = new AddAccountDialog(account, isEdit);
                    portalDialog.OkClick += okClick;
                    portalDialog.CancelClick += Dialog_OnCancelClick;
                    dialog = portalDialog;
                    break;
                }

                case PortalType.UserPass:
                {
                    var xtreamDialog = new Addm3UAccountDialog(account, isEdit);
                    xtreamDialog.OkClick += okClick;
                    xtreamDialog.CancelClick += Dialog_OnCancelClick;
                    dialog = xtreamDialog;
                    break;
                }

                default:
                {
                    var playlistDialog = new AddPlaylistAccountDialog(account, isEdit);
                    playlistDialog.OkClick += okClick;
                    playlistDialog.CancelClick += Dialog_OnCancelClick;
                    dialog = playlistDialog;
                    break;
                }
            }

            MainWindow.AddPage(dialog);
        }

        private async void SaveAccount(Account oldAccount, Account newAccount)
        {
            if (oldAccount == null)
            {
                await Database.AddAccountAsync(newAccount);
            }
            else
            {
                await Database.EditAccountAsync(oldAccount, newAccount);
            }

            MainWindow.RemovePage();
            RefreshAccounts();
        }

        private void Dialog_OnCancelClick(object sender, EventArgs e)
        {
            MainWindow.RemovePage();
        }

        private void Account_OnEditClick(object sender, AccountEventArgs e)
        {
            ShowAccountDialog(GetAccountType(e.Acc), e.Acc);
        }

        private async void Account_OnRemoveClick(object sender, AccountEventArgs e)
        {
            if (await Database.RemoveAccountAsync(e.Acc))
            {
                _accountsPanel.Children.Remove(e.Element);
                MainWindow.SetTitleCountItems(Database.DataAccount.Count);
            }
        }

        private async void Account_OnShowPlayerClick(object sender, AccountEventArgs e)
        {
            var account = e.Acc;
            _openCancellation = new CancellationTokenSource();
            var ct = _openCancellation.Token;
            var pleaseWait = new PleaseWait();
            pleaseWait.CancelClick += PleaseWait_OnCancelClick;
            MainWindow.AddPage(pleaseWait);

            PlaylistData data = null;
            Dictionary<string, List<M3UEntry>> liveData = null;
            var isLoaded = false;
            try
            {
                // M3UFile and the logo downloads take their proxy from PortalClient, whatever the account's kind.
                PortalClient.GetInstance().SetHttpProxy(account.HttpProxy);
                var requestMethod = account.RequestMethod.FirstOrDefault() == 'G' ? HttpRequestMethods.Get : HttpRequestMethods.Post;
                switch (GetAccountType(account))
                {
                    case PortalType.Mac:
                    {
                        var portal = PortalClient.GetInstance();
                        portal.SetMac(account.Mac);
                        portal.SetStbModel(account.StbModel);
                        portal.SetSerialNumber(account.SerialNumber);
                        portal.SetDeviceId(account.DeviceID);
                        portal.SetDeviceId2(account.DeviceID2);
                        portal.SetFirmware(account.Firmware);
                        portal.SetTimezoneCookie(account.TimeZone);
                        portal.SetUserAgent(account.UserAgent);
                        portal.SetHttpMethod(requestMethod);
                        data = await portal.LoadPortalAsync(account.Address, ct);
                        isLoaded = data.Msg.IsNullOrEmpty() && data.Entry != null && data.Entry.Count > 0;
                        if (isLoaded)
                        {
                            liveData = await portal.LoadGenreGroupsAsync(ct);
                        }
                        break;
                    }

                    case PortalType.UserPass:
                    {
                        var xtream = XtreamPortalClient.GetInstance();
                        xtream.SetRequestMethod(requestMethod);
                        xtream.SetUserAgent(account.UserAgent);
                        xtream.SetHttpProxy(account.HttpProxy);
                        data = await xtream.LoadPlaylistAsync(account.Address, null, account.Username, account.Password, ct);
                        isLoaded = data.Msg.IsNullOrEmpty() && data.AccountInfo != null;
                        break;
                    }

                    default:
                    {
                        var entries = account.Address.IsHttp()
                            ? await M3UFile.Instance.LoadFromUrlAsync(account.Address, account.UserAgent.TrimFast(), ct)
                            : await M3UFile.Instance.LoadFromFileAsync(account.Address, ct);
                        data = new PlaylistData(null, entries, null, null, null, PortalType.Playlist, null);
                        isLoaded = entries != null && entries.Count > 0;
                        break;
                    }
                }

                // The player writes an account's favourites to Favorites/{name}.json (Database.WriteFavoritesToFileAsync).
                data.FavoriteEntry = await Database.ReadFavoritesFromFileAsync(System.IO.Path.Combine("Favorites", account.Name.GetSafeFileName('_') + ".json"));
            }
            catch
            {
                // ignored: reported below as a failed load
            }

            pleaseWait.IsArcsActive = false;
            MainWindow.RemovePage();
            if (ct.IsCancellationRequested)
            {
                return;
            }

            if (!isLoaded)
            {
                var message = data != null && data.Msg.Any() ? data.Msg : LanguageManager.GetLanguageValue("Getcatalogerror");
                await MessageBox.ShowAsync(null, message, account.Name);
                return;
            }

            MainWindow.AddPage(new LocalPlayer(account, data, liveData));
        }

        private void PleaseWait_OnCancelClick(object sender, RoutedEventArgs e)
        {
            _openCancellation?.Cancel();
        }
    }
}

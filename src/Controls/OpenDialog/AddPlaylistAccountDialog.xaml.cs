/*
 * Collects a playlist account's name, location, user agents, HTTP proxy and optional poster,
 * prefilling them from an existing Account when one is given. Poster images are loaded on a pool
 * thread with Task.Run and only the assignment to the image control is sent back through
 * DispatcherHelper.InvokeOnUI. Confirming validates the name and location, builds a new Account
 * and raises OkClick. The close icon and the No button raise CancelClick, leaving the host to
 * react to either event.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using libmpv.Extensions;
using libmpv.VistaDialog;
using belreren.Classes;
using belreren.Events;
using belreren.Extensions;
using belreren.Helpers;
using belreren.Language;

namespace belreren.Controls.OpenDialog;

public partial class AddPlaylistAccountDialog
{
    public AddPlaylistAccountDialog(Account account, bool isEdit)
    {
        InitializeComponent();
        // Each clear method is exposed as a get-only command so bindings can reach it.
        NameBoxClearCommand = new RelayCommand(NameBoxClear);
        UserAgentBoxClearCommand = new RelayCommand(UserAgentBoxClear);
        PlayerUserAgentBoxClearCommand = new RelayCommand(PlayerUserAgentBoxClear);
        HttpProxyBoxClearCommand = new RelayCommand(HttpProxyBoxClear);

        // Only the header depends on isEdit; the fields are prefilled whenever account is
        // non-null, in either mode.
        if (isEdit)
            TbHeader.Text = LanguageManager.GetLanguageValue(nameof(LanguageKeys.EditPlaylist));
        else
            TbHeader.Text = LanguageManager.GetLanguageValue(nameof(LanguageKeys.AddPlaylist));
        if (account != null)
        {
            tbName.Text = account.Name;
            tbLocation.Text = account.Address;
            tbUserAgent.Text = account.UserAgent;
            tbPlayerUserAgent.Text = account.PlayerUserAgent;
            tbHttpProxy.Text = account.HttpProxy;
            PosterPath = account.Poster;
            // With an empty poster path nothing is loaded and the default placeholder stays as it
            // is.
            if (PosterPath.Any())
                _ = Task.Run(async () =>
                {
                    var poster = await PosterPath.LoadImage();
                    // Unlike PosterButton_OnClick, this path sets the image source without
                    // changing the Visibility of PosterImage or ViewboxPoster.
                    DispatcherHelper.InvokeOnUI(() => { PosterImage.Source = poster; });
                });
        }
    }

    public IRelayCommand NameBoxClearCommand { get; }
    public IRelayCommand UserAgentBoxClearCommand { get; }
    public IRelayCommand PlayerUserAgentBoxClearCommand { get; }
    public IRelayCommand HttpProxyBoxClearCommand { get; }

    /// <summary>
    /// Holds the chosen poster file path and is copied into the Account on confirm. An empty string
    /// means the default poster.
    /// </summary>
    private string PosterPath { get; set; }

    public void NameBoxClear()
    {
        tbName.Text = string.Empty;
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

    public event EventHandler CancelClick;
    public event AccountEventHandler OkClick;

    private void Close_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
    {
        CancelClick?.Invoke(this, new EventArgs());
    }

    private void Grid_Loaded(object sender, RoutedEventArgs e)
    {
        Focus();
    }

    private void ChooseButton_OnClick(object sender, RoutedEventArgs e)
    {
        var openFileDialog = new VistaOpenFileDialog
        {
            Title = LanguageManager.GetLanguageValue(nameof(LanguageKeys.SelectFile)),
            Multiselect = false,
            RestoreDirectory = true,
            Filter = $@"{LanguageManager.GetLanguageValue(nameof(LanguageKeys.All))} Files|*.*"
        };
        // The picker opens at the directory of the current location. A location that
        // Path.GetDirectoryName rejects throws, and the catch swallows it so the picker still
        // opens, only without a starting name.
        if (tbLocation.Text.Any())
            try
            {
                openFileDialog.FileName = Path.GetDirectoryName(tbLocation.Text);
            }
            catch
            {
                // ignored
            }

        // ShowDialog returns a nullable bool, and tbLocation changes only when it is true.
        if (openFileDialog.ShowDialog(MainWindow.Instance).Value) tbLocation.Text = openFileDialog.FileName;
    }

    private void Yes_Click(object sender, RoutedEventArgs e)
    {
        // 名称与地址不能为空
        string message = null;
        // The name is checked before the address, so only the first missing field is reported. For
        // example, if both are empty, the user sees NameCannotBeEmpty.
        if (tbName.Text.IsNullOrEmpty())
            message = LanguageManager.GetLanguageValue(nameof(LanguageKeys.NameCannotBeEmpty));
        else if (tbLocation.Text.IsNullOrEmpty())
            message = LanguageManager.GetLanguageValue(nameof(LanguageKeys.AddressCannotBeEmpty));

        if (!message.IsNullOrEmpty())
        {
            // The prompt runs at Send priority, and the main window blur is reapplied after the
            // prompt is dismissed. The return below stops before any Account is built.
            DispatcherHelper.InvokeOnUI(async () =>
            {
                await MessageBox.MessageBox.ShowAsync(null, message, LanguageManager.GetLanguageValue(nameof(LanguageKeys.Prompt)));
                MainWindow.SetBlurEffect();
            }, DispatcherPriority.Send);
            return;
        }

        // A fresh Account is built even when editing, so the passed-in account is never modified
        // here. Credential and device fields are blanked, and RequestMethod is fixed to "get".
        var account = new Account
        {
            Name = tbName.Text,
            Poster = PosterPath,
            Address = tbLocation.Text,
            Mac = string.Empty,
            Username = string.Empty,
            Password = string.Empty,
            SerialNumber = string.Empty,
            DeviceID = string.Empty,
            DeviceID2 = string.Empty,
            Firmware = string.Empty,
            StbModel = string.Empty,
            TimeZone = string.Empty,
            UserAgent = tbUserAgent.Text,
            PlayerUserAgent = tbPlayerUserAgent.Text,
            HttpProxy = tbHttpProxy.Text,
            RequestMethod = "get"
        };
        OkClick?.Invoke(this, new AccountEventArgs(account, null));
    }

    private void No_Click(object sender, RoutedEventArgs e)
    {
        CancelClick?.Invoke(this, new EventArgs());
    }

    /// <summary>
    /// Clearing PosterPath makes the next confirm save an empty Poster. The placeholder viewbox is
    /// shown in place of the image.
    /// </summary>
    private void DefaultPosterButton_OnClick(object sender, RoutedEventArgs e)
    {
        PosterPath = string.Empty;
        PosterImage.Source = null;
        PosterImage.Visibility = Visibility.Hidden;
        ViewboxPoster.Visibility = Visibility.Visible;
    }

    private void PosterButton_OnClick(object sender, RoutedEventArgs e)
    {
        var openFileDialog = new VistaOpenFileDialog
        {
            Title = LanguageManager.GetLanguageValue(nameof(LanguageKeys.SelectFile)),
            Multiselect = false,
            RestoreDirectory = true,
            Filter =
                $@"{LanguageManager.GetLanguageValue(nameof(LanguageKeys.Images))}(*.jpg;*.jpeg;*.gif;*.png;*.bmp)|*.jpg;*.jpeg;*.gif;*.png;*.bmp"
        };
        // If the picker is cancelled, the previous PosterPath and image remain.
        if (openFileDialog.ShowDialog(MainWindow.Instance).Value)
        {
            PosterPath = openFileDialog.FileName;
            _ = Task.Run(async () =>
            {
                var poster = await PosterPath.LoadImage();
                // Once the file has loaded, the image is shown and the placeholder is hidden,
                // which reverses DefaultPosterButton_OnClick.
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

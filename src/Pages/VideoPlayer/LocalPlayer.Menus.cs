/*
 * Handles the player page's menus, buttons and keyboard: opening a file or clipboard link, crop,
 * aspect ratio, clock position, subtitles, screenshots, repeat mode, picture sliders and scheduled
 * recording. Playlists load on a background task behind a cancellable wait page. LoadRemoteM3U
 * fills the live list and stores its source in _remoteM3USource, and LoadAccountInfo then reads
 * that source, so the two must run in that order. The category filter is applied afterwards on the
 * UI thread. Handlers that change a setting write it to the mpv player and often to
 * MainWindow.ConfigMng.Instance, and most report the change through NotificationMessage. Recording
 * schedules live in SchedulerService and are polled by _recTimer.
 */
using libmpv;
using libmpv.Extensions;
using belreren.Classes;
using belreren.Extensions;
using belreren.Helpers;
using belreren.Language;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.Pages.Other;
using belreren.Scheduling;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Color = System.Windows.Media.Color;
using DataFormats = System.Windows.DataFormats;
using MenuItem = System.Windows.Controls.MenuItem;
using MessageBox = System.Windows.MessageBox;
using OpenFileDialog = Microsoft.Win32.OpenFileDialog;
using Page = System.Windows.Controls.Page;
using Point = System.Windows.Point;
using RadioButton = System.Windows.Controls.RadioButton;
using Size = System.Windows.Size;
using TextBox = System.Windows.Controls.TextBox;
using Timer = System.Timers.Timer;

namespace belreren.Pages.VideoPlayer
{
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {

        /// <summary>
        /// Removes the entry the live list view has as current; with no current entry the list is
        /// left as it is.
        /// </summary>
        private void DeleteItem_OnClick(object sender, RoutedEventArgs e)
        {
            if (LiveSourceCollectionView.CurrentItem is M3UEntry entry)
            {
                _liveCollectionEntry.Remove(entry);
            }
        }

        /// <summary>
        /// Empties the live list; Clear is only called when the list holds at least one entry.
        /// </summary>
        private void DeleteAllItem_OnClick(object sender, RoutedEventArgs e)
        {
            if (_liveCollectionEntry.Count > 0)
            {
                _liveCollectionEntry.Clear();
            }
        }
        /// <summary>
        /// Lets the user pick one file and acts on its upper-cased extension. A playlist replaces
        /// the live list, and a subtitle file replaces the current subtitle. Any other format
        /// listed in Constants.DropFormats becomes a single entry that plays at once.
        /// </summary>
        private void OpenFile_Click(object sender, RoutedEventArgs e)
        {
            var ofd = new libmpv.VistaDialog.VistaOpenFileDialog()
            {
                Multiselect = false,
                Title = "Open one file",
                RestoreDirectory = true,
                Filter = Constants.OfdFormats
            };
            if (ofd.ShowDialog(MainWindow.Instance) == true)
            {
                var file = ofd.FileName;
                // Upper-casing lets the cases below match any spelling, e.g. "news.m3u8" gives
                // ".M3U8".
                var fileExt = file.SafeExtension().FastToUpper();
                switch (fileExt)
                {
                    case ".M3U":
                    case ".M3U8":
                    case ".TXT":
                        _liveCollectionEntry.Clear();
                        // Each load gets a new token source; the wait page's cancel handler and
                        // the background task both read it through the _magCancelToken field.
                        _magCancelToken = new CancellationTokenSource();
                        var pleaseWait = new PleaseWait();
#pragma warning disable 8601
                        pleaseWait.CancelClick += delegate (object o, RoutedEventArgs args)
#pragma warning restore 8601
                        {
                            _magCancelToken?.Cancel();
                            RemovePage();
                        };
                        AddPage(pleaseWait);
#pragma warning disable CS4014, EA4005
                        // Runs off the UI thread: the playlist loads first, then account info from
                        // the same source, and only then is the UI touched through the dispatcher.
                        // Because the token is passed to Task.Run, a cancel before the task starts
                        // keeps it from running at all; the cancel handler has already removed the
                        // wait page in that case.
                        Task.Run(async delegate
#pragma warning restore EA4005, CS4014
                        {
                            await LoadRemoteM3U(file, _magCancelToken.Token);
                            await LoadAccountInfo(_magCancelToken.Token);
                            DispatcherHelper.CheckBeginInvokeOnUI(delegate
                            {
                                // A cancel during loading ends here with the wait page removed,
                                // leaving whatever LoadRemoteM3U had already put in the list.
                                if (_magCancelToken.IsCancellationRequested)
                                {
                                    RemovePage();
                                    return;
                                }
                                // LiveCategoryView is rebuilt on each read, so CurrentItem is the
                                // category matching LastEntry's live entry, or null when there is
                                // none; with null no filter is set.
                                if (LiveCategoryView.CurrentItem is M3UEntry group)
                                {
                                    LiveSourceCollectionView.Filter = new Predicate<object>(item =>
                                    {

                                        if (item is M3UEntry entry)
                                        {
                                            // The "All" title shows every entry and the "None"
                                            // title only entries without a genre. Any other title
                                            // keeps entries whose GenreId contains the title,
                                            // ignoring case: group "Sports" keeps GenreId "Sports
                                            // HD".
                                            if (group.Title.Equals(Constants.AllGroupTitle, StringComparison.OrdinalIgnoreCase))
                                                return true;
                                            if (group.Title.Equals(Constants.NoneGroupTitle, StringComparison.OrdinalIgnoreCase))
                                            {
                                                return String.IsNullOrEmpty(entry.GenreId);
                                            }

                                            return entry.GenreId?.FastIndexOfIgnoreCase(group.Title, StringComparison.OrdinalIgnoreCase) != -1;
                                        }
                                        return false;
                                    });
                                }
                                RemovePage();
                            });
                        }, _magCancelToken.Token);

                        break;
                    case ".SRT":
                    case ".SSA":
                    case ".ASS":
                    case ".VTT":
                        // This needs media loaded. The old subtitle is removed before the new one
                        // is added, and LoadAllTracks refreshes the track lists so the new
                        // subtitle appears there.
                        if (_player.IsMediaLoaded)
                        {
                            _player.RemoveSubtitle();
                            _player.AddSubtitle(file);
                            NotificationMessage = $"{_playerContextMenuSubtitle} : {file.SafeFileName()}";
                            LoadAllTracks();
                        }
                        break;
                    default:
                        {
                            // A format counts when its string ends with the extension, compared
                            // ignoring case; a file of no listed format is ignored.
                            if (Constants.DropFormats.AnyEnumerable(format => format.EndsWith(fileExt, StringComparison.OrdinalIgnoreCase)))
                            {
                                var filename = file.SafeFileName();
                                _liveCollectionEntry.Clear();

                                // The single file gets index 0 and the Clipboard URL type, so it
                                // is played from its own path.
                                var playItem = new M3UEntry
                                {
                                    Index = 0,
                                    Title = filename,
                                    Url = file,
                                    LogoUrl = null,
                                    LogoSize = MainWindow.ConfigMng.Instance.LogoSize,
                                    Logo = _fileFolderBitmapLogo,
                                    LogoVisible = IsLogoEnabled ? Visibility.Visible : Visibility.Collapsed,
                                    Id = null,
                                    Series = null,
                                    StreamType = null,
                                    Description = null,
                                    GenreId = null,
                                    UseHttpTmpLink = 0,
                                    UrlType = UrlTypeEnum.Clipboard
                                };
                                _liveCollectionEntry.Add(playItem);
                                PlayAsync(playItem);
                            }
                            break;

                        }
                }
            }
        }

        // Loads a playlist from a file or a link into the live list (all its channels, no categories), as the
        // playlist accounts do.
        private async Task LoadRemoteM3U(string source, CancellationToken token)
        {
            // Stored before loading so LoadAccountInfo can read it afterwards, even when the load
            // yields nothing.
            _remoteM3USource = source;
            // An HTTP source is fetched with the STB user agent; anything else is read as a local
            // file.
            var entries = source.IsHttp()
                ? await M3UFile.Instance.LoadFromUrlAsync(source, _stbUserAgent, token)
                : await M3UFile.Instance.LoadFromFileAsync(source, token);
            // A null or empty result leaves the live list, its counters and the tabs as they were.
            if (entries != null && entries.Count > 0)
            {
                // Channels from outside an Xtream account play at their own address, as a pasted link does.
                if (AccountType == PortalType.UserPass)
                {
                    foreach (var entry in entries)
                        entry.UrlType = UrlTypeEnum.Clipboard;
                }
                // The collection and controls belong to the UI thread, so the list is replaced
                // there and the VOD tab, back button and channel count are updated with it. The
                // token is passed on to ReplaceRange.
                await DispatcherHelper.RunAsyncOnUI(() =>
                {
                    _liveCollectionEntry.ReplaceRange(entries, token);
                    VodTabItem.IsEnabled = false;
                    BackLiveCategory.Visibility = Visibility.Collapsed;
                    TotalChannelsBlock.Text = entries.Count.ToString();
                    ChannelsBlock.Visibility = Visibility.Visible;
                    TotalChannelsBlock.Visibility = Visibility.Visible;
                });
            }
        }

        /// <summary>
        /// Last playlist source handed to LoadRemoteM3U; LoadAccountInfo builds its account query
        /// from it.
        /// </summary>
        private string _remoteM3USource;

        // The EPG source of a playlist link from an Xtream server (get.php?username=..&password=..) is that server:
        // its player_api.php gives the account (status, expiry, connections) the account button shows.
        private async Task LoadAccountInfo(CancellationToken token)
        {
            var source = _remoteM3USource;
            var index = source.IsHttp() ? source.FastIndexOfIgnoreCase("get.php?") : -1;
            // Local files and links without "get.php?" or without "username=" leave AccountInfo
            // unchanged.
            if (index == -1 || source.FastIndexOfIgnoreCase("username=") == -1) return;
            var userInfo = await M3UFile.Instance.GetUserInfoAsync(source.UnsafeSubstring(0, index) + "player_api.php?" + source.UnsafeSubstring(index + 8), _stbUserAgent, token);
            // An empty answer or a cancelled request keeps the previous AccountInfo.
            if (userInfo != null && !token.IsCancellationRequested)
            {
                AccountInfo = userInfo;
            }
        }

        // The live categories; the current one is the category last opened (LastEntry), none in a stand-alone player.
        private ICollectionView LiveCategoryView
        {
            get
            {
                // Works on a copy of the categories, or on an empty list when there are none, so
                // this view never changes _liveCategory. If LastEntry is null or its live entry is
                // not in the copy, the view ends with no current item.
                var view = new ListCollectionView(new List<M3UEntry>(_liveCategory ?? new List<M3UEntry>()));
                view.MoveCurrentTo(LastEntry?[UrlTypeEnum.Live]);
                return view;
            }
        }

        private void OpenClipboard_Click(object sender, RoutedEventArgs e)
        {
            // Only plain text containing "://" or "resource\\" is treated as a link. Any other
            // clipboard content just moves focus to the player.
            if (Clipboard.ContainsText(TextDataFormat.Text))
            {
                var text = Clipboard.GetText(TextDataFormat.Text);
                var linkIndex = text.IndexOfAnyArray(new [] {"://", "resource\\"});
                if (linkIndex != -1)
                {
                    // Text containing "stream=" is given ".TXT", which has no case below. It
                    // therefore falls to the default branch and is played directly instead of
                    // being judged by its extension.
                    var ext = text.FastIndexOfIgnoreCase("stream=")!=-1?".TXT": text.SafeExtension();
                    var fileExt = ext.FastToUpper();
                    switch (fileExt)
                    {
                        // From the clipboard only ".M3U" is loaded as a playlist. The list is
                        // cleared and the view refreshed first, so the old channels disappear
                        // while the wait page shows.
                        case ".M3U":
                            _liveCollectionEntry.Clear();
                            LiveSourceCollectionView.Refresh();
                            _magCancelToken = new CancellationTokenSource();
                            var pleaseWait = new PleaseWait();
#pragma warning disable 8601
                            pleaseWait.CancelClick += delegate(object o, RoutedEventArgs args)
#pragma warning restore 8601
                            {
                                _magCancelToken?.Cancel();
                                RemovePage();
                            };
                            AddPage(pleaseWait);
#pragma warning disable CS4014
                            Task.Run(async delegate
#pragma warning restore CS4014
                            {
                                // Same chain as for a file: the playlist loads, then the account,
                                // then the category filter is applied on the UI thread.
                                await LoadRemoteM3U(text, _magCancelToken.Token);
                                await LoadAccountInfo(_magCancelToken.Token);
                                DispatcherHelper.CheckBeginInvokeOnUI(delegate
                                {
                                    if (_magCancelToken.IsCancellationRequested)
                                    {
                                        RemovePage();
                                        return;
                                    }
                                    if (LiveCategoryView.CurrentItem is M3UEntry group)
                                    {
                                        LiveSourceCollectionView.Filter = new Predicate<object>(item =>
                                        {

                                            if (item is M3UEntry entry)
                                            {
                                                if (group.Title.Equals(Constants.AllGroupTitle, StringComparison.OrdinalIgnoreCase))
                                                    return true;
                                                if (group.Title.Equals(Constants.NoneGroupTitle, StringComparison.OrdinalIgnoreCase))
                                                {
                                                    return String.IsNullOrEmpty(entry.GenreId);
                                                }

                                                return entry.GenreId?.FastIndexOfIgnoreCase(group.Title, StringComparison.OrdinalIgnoreCase) != -1;
                                            }
                                            return false;
                                        });
                                    }
                                    RemovePage();
                                });
                            }, _magCancelToken.Token);
                            break;
                        case ".SRT":
                        case ".SSA":
                        case ".ASS":
                        case ".VTT":
                            // The wait page here has no cancel button. The subtitle swap is posted
                            // back to the UI thread, which then removes the page.
                            if (_player.IsMediaLoaded)
                            {
                                var pleaseWait2 = new PleaseWait();
                                pleaseWait2.CancelButton.Visibility = Visibility.Collapsed;
                                AddPage(pleaseWait2);
                                Task.Run(delegate
                                {
                                    DispatcherHelper.CheckBeginInvokeOnUI(delegate
                                    {
                                        _player.RemoveSubtitle();
                                        _player.AddSubtitle(text);
                                        RemovePage();
                                    });
                                });
                            }
                            break;
                        default:
                            {
                                // Unlike an opened file, a pasted link is appended to the live
                                // list with index count plus one, without clearing it, and then
                                // played.
                                var title = text.SafeFileName();
                                var attrLogoSize = MainWindow.ConfigMng.Instance.LogoSize;
                                var logoVisibility = IsLogoEnabled ? Visibility.Visible : Visibility.Collapsed;
                                var index = _liveCollectionEntry.Count + 1;
                                DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    if (!logoVisibility.Equals(Visibility.Visible))
                                        return;
                                });
                                
                                var entry = new M3UEntry
                                {
                                    Index = index,
                                    Title = title,
                                    Url = text,
                                    LogoUrl = null,
                                    LogoSize = attrLogoSize,
                                    Logo = _fileFolderBitmapLogo,
                                    LogoVisible = logoVisibility,
                                    Id = null,
                                    Series = null,
                                    StreamType = null,
                                    Description = null,
                                    GenreId = null,
                                    UseHttpTmpLink = 0,
                                    UrlType = UrlTypeEnum.Clipboard
                                };
                                _liveCollectionEntry.Add(entry);
                                PlayAsync(entry);
                                break;
                            }
                    }
                }
            }

            // Focus returns to the player page in every case, whether or not the clipboard held a
            // usable link.
            PlayerPage.Focus();
        }

        private void CopyToClipboard_Click(object sender, RoutedEventArgs e)
        {
            // Copies only when the player's current address has at least one character, then shows
            // the localized notice.
            if (_player.CurrentUrl.Any())
            {
                Clipboard.SetData(DataFormats.Text, _player.CurrentUrl);
                var notify = LanguageManager.GetLanguageValue("CopyClipboardNotify");
                NotificationMessage = notify;
            }

        }

        private void VideoCropping_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem item)
            {
                var menuHeader = item.Header.ToString();

                // A crop already set is cleared on the player before the new one, taken from the
                // item's Uid, is applied. The header only serves for the notice and the check
                // marks.
                if (!_cropVideo.IsNullOrEmpty())
                {
                    _player.CropVideo = String.Empty;
                }
                _cropVideo = item.Uid;
                _player.CropVideo = _cropVideo;
                NotificationMessage = $"{_playerCropVideo} : {menuHeader}";
                VideoCropMenu(menuHeader);
                MainWindow.Log.Write($"Load player Crop Video {menuHeader} command.");
            }
        }

        private void AspectRatio_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem item)
            {
                // An item with an empty header stands for the default ratio, so
                // _contextMenuAspectDefault is used in its place.
                _lastAspectRatio = item.Header.ToString();
                if (_lastAspectRatio.IsNullOrEmpty())
                {
                    _lastAspectRatio = _contextMenuAspectDefault;
                }

                _player.AspectRatio = _lastAspectRatio;
                CheckedAspectMenu(_lastAspectRatio);
                NotificationMessage = $"{_playerAspectRatioString} : {_lastAspectRatio}";
                MainWindow.Log.Write($"Load player {_lastAspectRatio} aspect ratio command.");
            }
        }

        private void CycleAspectRatio_Click(object sender, RoutedEventArgs e)
        {
            // Index of the item that is both checked and enabled, or -1 when there is none.
            var index = AspectMenu.Items.IndexOfEnumerable(menu =>
            {
                if (menu is MenuItem item)
                {
                    return item.IsChecked && item.IsEnabled;
                }

                return false;
            });
            // The selection advances while the checked item is below index Count-3; otherwise, or
            // when nothing is checked, it restarts at item 0. With 10 items, index 6 moves to 7
            // and index 7 wraps to 0.
            if (index != -1 && index < (AspectMenu.Items.Count - 3))
            {
                ((MenuItem)AspectMenu.Items[index]).IsChecked = false;
                // If the next item is not a MenuItem, the old check is already cleared and none is
                // set, so the next press finds -1 and starts at item 0.
                if (AspectMenu.Items[index + 1] is MenuItem item)
                {
                    _lastAspectRatio = item.Header.ToString();
                    if (_lastAspectRatio.IsNullOrEmpty())
                    {
                        _lastAspectRatio = _contextMenuAspectDefault;
                    }
                    _player.AspectRatio = _lastAspectRatio;
                    item.IsChecked = true;
                    NotificationMessage = $"{_playerAspectRatioString} : {_lastAspectRatio}";
                    MainWindow.Log.Write($"Load player {_lastAspectRatio} aspect ratio command.");
                }
            }
            else
            {
                // The wrap sets every check mark through CheckedAspectMenu, whereas the advance
                // step above sets the two marks directly.
                if (AspectMenu.Items[0] is MenuItem item)
                {
                    _lastAspectRatio = item.Header.ToString();
                    if (_lastAspectRatio.IsNullOrEmpty())
                    {
                        _lastAspectRatio = "Default";
                    }

                    _player.AspectRatio = _lastAspectRatio;
                    CheckedAspectMenu(_lastAspectRatio);
                    NotificationMessage = $"{_playerAspectRatioString} : {_lastAspectRatio}";
                    MainWindow.Log.Write($"Load player {_lastAspectRatio} aspect ratio command.");
                }
            }
        }

        private void DClockMenu_Click(object sender, RoutedEventArgs e)
        {
            if (sender is MenuItem item)
            {
                // The item's Uid holds the position. 0 is top right, 1 bottom right, 2 top left
                // and 3 bottom left, each 50 in from the side and 50 from the top or 110 from the
                // bottom. 4 toggles the clock instead.
                var alignment = item.Uid.ParseInt();
                switch (alignment)
                {
                    case 0:
                        DigClock.HorizontalAlignment = HorizontalAlignment.Right;
                        DigClock.VerticalAlignment = VerticalAlignment.Top;
                        DigClock.Margin = new Thickness(0, 50, 50, 0);
                        break;
                    case 1:
                        DigClock.HorizontalAlignment = HorizontalAlignment.Right;
                        DigClock.VerticalAlignment = VerticalAlignment.Bottom;
                        DigClock.Margin = new Thickness(0, 0, 50, 110);
                        break;
                    case 2:
                        DigClock.HorizontalAlignment = HorizontalAlignment.Left;
                        DigClock.VerticalAlignment = VerticalAlignment.Top;
                        DigClock.Margin = new Thickness(50, 50, 0, 0);
                        break;
                    case 3:
                        DigClock.HorizontalAlignment = HorizontalAlignment.Left;
                        DigClock.VerticalAlignment = VerticalAlignment.Bottom;
                        DigClock.Margin = new Thickness(50, 0, 0, 110);
                        break;
                    case 4:
                        // Toggling returns before the config is written, so the saved alignment
                        // stays the last value chosen.
                        DigitalClockButton_Click(null, new RoutedEventArgs());
                        return;
                }

                var current = MainWindow.ConfigMng.Instance.DigitalClockAlignment;
                // Check marks move only when the menu exists and both the saved and the new value
                // are below 4. Any value other than 4 is then saved.
                if (DigClock.ContextMenu != null && (current < 4 && alignment < 4))
                {
                    ((MenuItem)DigClock.ContextMenu.Items[current]).IsChecked = false;
                    ((MenuItem)DigClock.ContextMenu.Items[alignment]).IsChecked = true;
                }
                MainWindow.ConfigMng.Instance.DigitalClockAlignment = alignment;
            }
        }

        private void VideoCropMenu(string src)
        {
            // The loop starts at item 1, so item 0 of the crop menu keeps its check state; each
            // other item is checked only when its header equals src exactly.
            for (int i = 1; i < CropMenu.Items.Count; i++)
            {
                if (CropMenu.Items[i] is MenuItem menu)
                {
                    var menuHeader = menu.Header.ToString();
                    menu.IsChecked = menuHeader == src;
                }
            }
        }

        private void CheckedAspectMenu(string src)
        {
            // Every item is compared, so a src matching no header leaves all items unchecked.
            for (int i = 0; i < AspectMenu.Items.Count; i++)
            {
                if (AspectMenu.Items[i] is MenuItem menu)
                {
                    var menuHeader = menu.Header.ToString();
                    menu.IsChecked = menuHeader == src;
                }
            }
        }

        /// <summary>
        /// Puts the page back into its idle state: overlays, menus, logo, timers, player, recording
        /// controls, slider and times.
        /// </summary>
        private void ResetPlayer()
        {
            // The info overlay timer is stopped and its text cleared with an empty string, the
            // same pair FileStreamInfo_Click uses.
            if (_streamInfoTimer != null && _streamInfoTimer.IsEnabled)
            {
                _streamInfoTimer.Stop();
                _player.ShowText(String.Empty, "0.0");
            }
            ItemSubDownload.IsEnabled = false;
            AspectMenu.IsEnabled = false;
            CropMenu.IsEnabled = false;
            IsBuffering = false;
            EpgNotification = null;
            LogoImg.Visibility = Visibility.Collapsed;
            LogoImg.Source = null;
            // Only a running position timer is stopped and logged.
            if (_positionUpdate != null && _positionUpdate.IsEnabled)
            {
                _positionUpdate.Stop();
                MainWindow.Log.Write("Event Stopped.");
            }
            _player.Stop();
            RecRemaining.Visibility = Visibility.Collapsed;
            TrackInfoClear();
            ToggleIsPlaying = false;
            VideoSlider.Value = 0;
            VideoSlider.Maximum = 100;
            MediaLoadedVisibility = Visibility.Collapsed;
            MenuRecording.IsEnabled = false;
            RecStart.IsChecked = false;
            try
            {
                // A failing brush lookup is ignored, and the remaining resets still run.
                RecPath.Fill = this.GetStoryboardResource<Brush>("Fill_OnOff");
            }
            catch
            {
                // ignored
            }

            // Both time texts get the placeholder shown while nothing is loaded.
            DurationTime =  PositionTime = "--:--:--";
        }


        // Leaves the player for the library: TeardownStateMachine is its body (stops playback, unhooks the events,
        // saves the settings, removes this page and refreshes the library). A page left this way is not finalized.
        private void Return()
        {
            GC.SuppressFinalize(this);
            var machine = default(TeardownStateMachine);
            machine.builder = AsyncVoidMethodBuilder.Create();
            machine.owner = this;
            // State -1 marks the machine as not yet started. Start runs it on this thread until
            // its first await; with a void builder there is no Task to await.
            machine.state = -1;
            machine.builder.Start(ref machine);
        }


        // The account information (UserInfoStateMachine is its body).
        private Task LoadUserInfo(CancellationToken token)
        {
            // Same start-up as Return but with a Task builder, so the caller receives builder.Task
            // and can await the end of the machine.
            var machine = default(UserInfoStateMachine);
            machine.builder = AsyncTaskMethodBuilder.Create();
            machine.player = this;
            machine.state = -1;
            machine.builder.Start(ref machine);
            return machine.builder.Task;
        }

        // True while a wait page (loading) covers the player.
        private bool IsWindowLoading => LoadingOnTop.Visibility == Visibility.Visible;

        // Fades the control bar out (F9: minimal controller).
        private Storyboard MediaControllerFader => GetStoryboardResource<Storyboard>("OpacityDownStoryboard").Clone();

        // Aspect ratio chosen with F1..F7: its index and its menu number (shown in the aspect button's tooltip).
        private int _playAspectCount;

        /// <summary>
        /// One more than _playAspectCount in each F1..F7 branch: F3 sets 2 and 3.
        /// </summary>
        private int MenuAspectCount { get; set; }

        // Whether P shows the current programme.
        private bool CurrentProgramEnabled { get; set; }

        // Remembers the series entry playing as the series list's last entry.
        private void SaveSerieDetail(M3UEntry entry)
        {
            // Does nothing when either LastEntry or the entry is null.
            if (LastEntry != null && entry != null)
            {
                LastEntry[UrlTypeEnum.Series] = entry;
            }
        }

        // Saves the settings as they are now (volume, picture, playlist width...).
        private Task SavePosition()
        {
            // SaveConfig runs on the thread pool, so the caller gets a Task instead of waiting for
            // the write on the UI thread.
            return Task.Run(() => MainWindow.ConfigMng.SaveConfig());
        }

        private void UIElement_OnPreviewMouseDown(object sender, MouseButtonEventArgs e)
        {
            // Any mouse press makes the page a focus scope and sets the page itself as that
            // scope's focused element.
            FocusManager.SetIsFocusScope(this, true);
            FocusManager.SetFocusedElement(this, this);
        }

        /// <summary>
        /// Shows a cancellable wait page while LoadUserInfo runs with a new token source.
        /// </summary>
        private async void UserInfoButton_Click(object sender, RoutedEventArgs e)
        {
            _magCancelToken = new CancellationTokenSource();
            var pleaseWait = new PleaseWait();
            pleaseWait.CancelClick += delegate(object o, RoutedEventArgs args)
            {
                _magCancelToken?.Cancel();
                RemovePage();
            };
            AddPage(pleaseWait);
            var token = _magCancelToken.Token;
            await LoadUserInfo(token);
            // After a cancel, the cancel handler has already removed the wait page, so the page is
            // removed here only when the load was not cancelled.
            if (!token.IsCancellationRequested)
                RemovePage();
        }

        private async void PlayerPage_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            var ctrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;
            // Keys the page's OnKeyDown has (its Ctrl combinations too) go on to it unhandled: one job each, as with the page focused.
            if (ctrl ? e.Key != Key.Q : e.Key is Key.Escape or Key.OemPeriod or Key.R or Key.X or Key.M or Key.I or Key.S or Key.A or Key.D or Key.Add or Key.Subtract or Key.F or Key.P)
                return;
            // Keys without a case reach default and return without Handled, so they pass on along
            // the event route.
            switch (e.Key)
            {
                case Key.Escape:
                    Return();
                    break;
                case Key.OemPeriod:
                case Key.Delete:
                    StopButton_Click(null, new RoutedEventArgs());
                    break;
                // L works only while no wait page is showing. It toggles the playlist, records a
                // playing series episode as the last series entry, and saves the settings.
                case Key.L:
                    if (!IsWindowLoading)
                    {
                        ClickTogglePlaylist();
                        if (CurrentEntry?.UrlType == UrlTypeEnum.Series)
                            SaveSerieDetail(CurrentEntry);
                        // Handled before the await returns to the event route, or OnKeyDown toggles the list back.
                        e.Handled = true;
                        await SavePosition();
                    }

                    break;
                case Key.R:
                    if (!IsWindowLoading && _player.IsPlaying && !_player.IsRecording)
                    {
                        RecordingStart_Click(null, new RoutedEventArgs());
                    }
                    break;
                // N opens the recording schedule panel and sets the record toggle to the opposite
                // of the pulse state.
                case Key.N:
                    if (!IsWindowLoading && _player.IsPlaying)
                    {
                        RecordingStart_Click(null, new RoutedEventArgs());
                        RecStart.IsChecked = !RecordingPulse.IsActive;
                    }

                    break;
                // X stops a running recording; if none is running, it takes a screenshot while
                // playing.
                case Key.X:
                    if (_player.IsRecording)
                    {
                        RecordingStop_Click(null, new RoutedEventArgs());
                    }
                    else if (_player.IsPlaying)
                    {
                        OnTakeScreenshotClick(null, new RoutedEventArgs());
                    }
                    break;
                // F9 fades the control bar with a fresh copy of the storyboard, and only while
                // playing with the media controls shown.
                case Key.F9:
                    if (_player.IsPlaying && MediaLoadedVisibility == Visibility.Visible)
                    {
                        MediaControllerFader.Begin(BottomBar);
                        MainWindow.Log.Write("Load player Minimal Controller Visibility command.");
                    }

                    break;
                case Key.Space:
                    TogglePlay_Click(null, new RoutedEventArgs());
                    break;

                // F1..F7 set the player ratio, the menu checks, the tooltip and a notice, each
                // only with media loaded. F1 gives the player Constants.AspectDefault but checks
                // the menu item labelled _contextMenuAspectDefault.
                case Key.F1:
                    if (_player.IsMediaLoaded)
                    {
                        _playAspectCount = 0;
                        MenuAspectCount = 1;
                        AspectPath.ToolTip = $"{_playerAspectRatioString} {MenuAspectCount}";
                        _player.AspectRatio = Constants.AspectDefault;
                        CheckedAspectMenu(_contextMenuAspectDefault);
                        NotificationMessage = $"{_playerAspectRatioString} : {_contextMenuAspectDefault}";
                        MainWindow.Log.Write("Load player Original aspect ratio command.");
                    }
                    break;
                case Key.F2:
                    if (_player.IsMediaLoaded)
                    {
                        _playAspectCount = 1;
                        MenuAspectCount = 2;
                        _player.AspectRatio = "4:3";
                        CheckedAspectMenu("4:3");
                        AspectPath.ToolTip = $"{_playerAspectRatioString} {MenuAspectCount}";
                        NotificationMessage = $"{_playerAspectRatioString} : 4:3";
                        MainWindow.Log.Write("Load player 4:3 aspect ratio command.");
                    }
                    break;
                case Key.F3:
                    if (_player.IsMediaLoaded)
                    {
                        _playAspectCount = 2;
                        MenuAspectCount = 3;
                        _player.AspectRatio = "16:9";
                        CheckedAspectMenu("16:9");
                        AspectPath.ToolTip = $"{_playerAspectRatioString} {MenuAspectCount}";
                        NotificationMessage = $"{_playerAspectRatioString} : 16:9";
                        MainWindow.Log.Write("Load player 16:9 aspect ratio command.");

                    }
                    break;
                case Key.F4:
                    if (_player.IsMediaLoaded)
                    {
                        _playAspectCount = 3;
                        MenuAspectCount = 4;
                        _player.AspectRatio = "16:10";
                        CheckedAspectMenu("16:10");
                        AspectPath.ToolTip = $"{_playerAspectRatioString} {MenuAspectCount}";
                        NotificationMessage = $"{_playerAspectRatioString} : 16:10";
                        MainWindow.Log.Write("Load player 16:10 aspect ratio command.");
                    }
                    break;
                case Key.F5:
                    if (_player.IsMediaLoaded)
                    {
                        _playAspectCount = 4;
                        MenuAspectCount = 5;
                        _player.AspectRatio = "2.35:1";
                        CheckedAspectMenu("2.35:1");
                        AspectPath.ToolTip = $"{_playerAspectRatioString} {MenuAspectCount}";
                        NotificationMessage = $"{_playerAspectRatioString} : 2.35:1";
                        MainWindow.Log.Write("Load player 2.35:1 aspect ratio command.");
                    }
                    break;
                case Key.F6:
                    if (_player.IsMediaLoaded)
                    {
                        _playAspectCount = 5;
                        MenuAspectCount = 6;
                        _player.AspectRatio = "2.55:1";
                        CheckedAspectMenu("2.55:1");
                        AspectPath.ToolTip = $"{_playerAspectRatioString} {MenuAspectCount}";
                        NotificationMessage = $"{_playerAspectRatioString} : 2.55:1";
                        MainWindow.Log.Write("Load player 2.55:1 aspect ratio command.");
                    }
                    break;
                case Key.F7:
                    if (_player.IsMediaLoaded)
                    {
                        MenuAspectCount = 7;
                        _playAspectCount = 6;
                        // F7 uses the player's own width and height, rounded, as the ratio: 1920
                        // by 1080 gives "1920:1080". The menu then shows the default item checked.
                        var width = (double)_player.Width;
                        var height = (double)_player.Height;
                        _player.AspectRatio = $"{Math.Round(width)}:{Math.Round(height)}";

                        CheckedAspectMenu(_contextMenuAspectDefault);
                        AspectPath.ToolTip = $"{_playerAspectRatioString} {MenuAspectCount}";
                        NotificationMessage = $"{_playerAspectRatioString} : {_contextMenuAspectDefault}";
                        MainWindow.Log.Write("Load player Autofit aspect ratio command.");
                    }
                    break;
                case Key.M:
                    if (_player.IsMediaLoaded)
                    {
                        MenuMuteButton.IsChecked = !MenuMuteButton.IsChecked;
                    }
                    break;
                case Key.I:
                    if (_player.IsMediaLoaded)
                    {
                        MenuDebug.IsChecked = !MenuDebug.IsChecked;
                    }
                    break;
                case Key.S:
                    if (_player.IsMediaLoaded && (_player.IsPlaying || _player.IsPaused))
                    {
                        _player.Stop();
                    }

                    break;
                case Key.T:
                    OnTakeScreenshotClick(null, e);
                    break;
                case Key.A:
                    CycleAspectRatio_Click(null, e);
                    break;
                case Key.D:
                    MenuDigitalClock.IsChecked = !MenuDigitalClock.IsChecked;
                    break;
                // Volume moves in steps of 5, and the slider takes the volume the player then
                // reports.
                case Key.Add when _player.IsMediaLoaded:
                    _player.Volume += 5;
                    VolumeSlider.Value = _player.Volume;
                    break;
                case Key.Subtract when _player.IsMediaLoaded:
                    _player.Volume -= 5;
                    VolumeSlider.Value = _player.Volume;
                    break;
                case Key.O when _player.IsMediaLoaded:
                    OnOpenSubtitleClick(null, e);
                    break;
                case Key.F when _player.IsMediaLoaded:
                    MenuFullScreen.IsChecked = !MenuFullScreen.IsChecked;
                    break;
                // P flips whether the current programme shows: on shows the stored _epgItemTemp,
                // off clears it, and the menu check follows either way. Nothing happens while no
                // entry is current.
                case Key.P:
                    if (CurrentEntry != null)
                    {
                        CurrentProgramEnabled = !CurrentProgramEnabled;
                        if (CurrentProgramEnabled)
                        {
                            EpgNotification = _epgItemTemp;
                            MenuCurrentEpg.IsChecked = CurrentProgramEnabled;
                        }
                        else
                        {
                            EpgNotification = null;
                            MenuCurrentEpg.IsChecked = CurrentProgramEnabled;
                        }
                    }
                    break;
                // Ctrl+Q closes the main window; with Ctrl held, no other key gets past the gate
                // above.
                case Key.Q when ctrl:
                    MainWindow.Instance.Close();
                    break;
                // W moves focus to the account button, but only once account information has been
                // loaded.
                case Key.W:
                    if (AccountInfo != null)
                    {
#pragma warning disable 8602
                        UserInfoButton.Focus();
#pragma warning restore 8602
                    }
                    break;
                default:
                    return;
            }
            // A key handled here does not reach the page's OnKeyDown as well.
            e.Handled = true;
        }


        private void FileStreamInfo_Click(object sender, RoutedEventArgs e)
        {
            // Works as a toggle. With media loaded and the timer idle, it starts the timer and
            // shows the info. Otherwise a running timer is stopped and the text cleared. With no
            // media and no running timer, nothing happens.
            if (_player.IsMediaLoaded && !_streamInfoTimer.IsEnabled)
            {
                _streamInfoTimer.Start();
                _player.ShowInfo();
            }
            else
            {
                if (_streamInfoTimer.IsEnabled)
                {
                    _streamInfoTimer.Stop();
                    _player.ShowText(String.Empty, "0.0");
                }
            }
        }

        private void OnTakeScreenshotClick(object sender, RoutedEventArgs e)
        {
            // The flag keeps a second capture from starting while one is under way; finally resets
            // it even if TakeSnapshot throws.
            if (IsCaptureInProgress)
                return;
            if (!_player.IsPlaying)
                return;
            IsCaptureInProgress = true;

            try
            {
                // With no folder configured, a default of "Snapshots\webp" under the user's
                // documents folder is set and kept in the config for later captures.
                if (MainWindow.ConfigMng.Instance.SnapshotsLocation.IsNullOrEmpty())
                {
                    MainWindow.ConfigMng.Instance.SnapshotsLocation = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), "Snapshots", "webp");
                }

                // The file path is built in that folder by GetCaptureFilePath from the capture
                // prefix and the PNG extension.
                _player.TakeSnapshot(MainWindow.ConfigMng.Instance.SnapshotsLocation.GetCaptureFilePath(Strings.CaptureMedia, Strings.Png));
                NotificationMessage = LanguageManager.GetLanguageValue("CaptureSuccessNotify");
            }
            catch (Exception exception)
            {
                var info = LanguageManager.GetLanguageValue("CaptureErrorNotify");
                // On failure the notice shows the localized error text, the exception type and its
                // message, joined by "<br />".
                NotificationMessage = $"{info}<br />{exception.GetType().ToString()}<br />{exception.Message}";
            }
            finally
            {
                IsCaptureInProgress = false;
            }
        }

        private void OnOpenSubtitleClick(object sender, RoutedEventArgs e)
        {
            // Without a player or without loaded media, the dialog is not shown.
            if (_player == null || !_player.IsMediaLoaded)
                return;
            var ofdSub = new libmpv.VistaDialog.VistaOpenFileDialog()
            {
                Multiselect = false,
                Title = "Open subtitle file",
                RestoreDirectory = true,
                Filter = "Subrip subtitle (*.srt)|*.srt|Substation alpha (*.ssa)|*.ssa|Advance substation alpha (*.ass)|*.ass|WebVTT (*.vtt)|*.vtt"
            };
            if (ofdSub.ShowDialog(MainWindow.Instance) == true)
            {
                var fileName = ofdSub.FileName;
                _player.RemoveSubtitle();
                _player.AddSubtitle(fileName);
                NotificationMessage = $"{_playerContextMenuSubtitle} : {fileName.SafeFileName()}";
                LoadAllTracks();
            }
        }



        /// <summary>
        /// Each tick polls SchedulerService. With no tasks left, the timer stops and the countdown
        /// is hidden. Otherwise CheckSchedules says whether to start or stop now, and the controls
        /// change only through DispatcherHelper.CheckInvokeOnUI.
        /// </summary>
        private void OnRecTimerOnTick(object sender, EventArgs e)
        {
            if (!SchedulerService.HasScheduledTasks())
            {
                _recTimer.Stop();
                DispatcherHelper.CheckInvokeOnUI(() =>
                {
                    RecRemaining.Visibility = Visibility.Hidden;
                });
                return;
            }

            var action = SchedulerService.CheckSchedules();

            switch (action)
            {
                // Starting records, lights the pulse and the record toggle together, and sets the
                // pulse tooltip to the stop text. The timer keeps running, so a later tick can
                // return StopRecording.
                case ScheduledAction.StartRecording:
                    DispatcherHelper.CheckInvokeOnUI(() =>
                    {
                        RecRemaining.Visibility = Visibility.Hidden;
                        StartRecording();
                        RecordingPulse.IsActive = RecStart.IsChecked = true;
                        RecordingPulse.ToolTip = LanguageManager.GetLanguageValue("RecordTooltipStop");
                    });
                    break;
                // Stopping finishes the recording and stops the timer, which ends this schedule.
                case ScheduledAction.StopRecording:
                    DispatcherHelper.CheckInvokeOnUI(() =>
                    {
                        RecRemaining.Visibility = Visibility.Hidden;
                        FinishRecording();
                        _recTimer.Stop();
                    });
                    break;
                default:
                    break;
            }
            
        }

        private void RepeatButton_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The mode cycles Off, One, All, Off; any stored value other than Off or One goes
                // to Off. The property, the saved config value, the icon and the notice change
                // together.
                switch (MainWindow.ConfigMng.Instance.RepeatMode)
                {
                    case (int)RepeatModeKind.RepeatOff:
                        RepeatMode = RepeatModeKind.RepeatOne;
                        MainWindow.ConfigMng.Instance.RepeatMode = (int)RepeatModeKind.RepeatOne;
                        RepeatPath.Data = this.GetStoryboardResource<Geometry>("Clip_OnDemandRepeatOne");
                        NotificationMessage = _repeatOneString;
                        MainWindow.Log.Write("Repeat Clicked Repeat One.");
                        break;
                    case (int)RepeatModeKind.RepeatOne:
                        RepeatMode = RepeatModeKind.RepeatAll;
                        MainWindow.ConfigMng.Instance.RepeatMode = (int)RepeatModeKind.RepeatAll;
                        RepeatPath.Data = this.GetStoryboardResource<Geometry>("Clip_OnDemandRepeat");
                        NotificationMessage = _repeatAllString;
                        MainWindow.Log.Write("Repeat Clicked Repeat All.");
                        break;
                    default:
                        RepeatMode = RepeatModeKind.RepeatOff;
                        MainWindow.ConfigMng.Instance.RepeatMode = (int)RepeatModeKind.RepeatOff;
                        RepeatPath.Data = this.GetStoryboardResource<Geometry>("Clip_OnDemandRepeatOff");
                        NotificationMessage = _repeatOffString;
                        MainWindow.Log.Write("Repeat Clicked Repeat Off.");
                        break;
                }
                // Only RepeatOne sets the player's Loop, to int.MaxValue; All and Off set 0.
                _player.Loop = RepeatMode == RepeatModeKind.RepeatOne ? int.MaxValue : 0;
            }
            catch
            {
                // ignored
            }
        }

        /// <summary>
        /// The record button toggles while playing: it opens the schedule panel when not recording
        /// and stops the recording when one runs. When not playing it does nothing.
        /// </summary>
        private void RecStart_Click(object sender, RoutedEventArgs e)
        {
            if (_player.IsPlaying && !_player.IsRecording)
            {
                RecordingStart_Click(null, new RoutedEventArgs());
                return;
            }

            if (_player.IsPlaying && _player.IsRecording)
            {
                RecordingStop_Click(null, new RoutedEventArgs());
            }
        }

        private void CancelRecButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Fades the schedule panel out with a fresh copy of the storyboard.
            this.GetStoryboardResource<Storyboard>("QuickEaseStoryboard")
                .Clone()
                .Begin(RecSchedule);
            // A schedule without a start clears all schedules, stops the timer and hides the
            // countdown. A schedule without an end drops only the pending stop action.
            if (!RecSchedule.IsStart)
            {
                _recTimer.Stop();
                RecRemaining.Visibility = Visibility.Collapsed;
                SchedulerService.ClearSchedules();
            }

            if (!RecSchedule.IsEnd)
            {
                SchedulerService.RemoveAction(ScheduledAction.StopRecording);
            }
        }

        private void OkRecButton_OnClick(object sender, RoutedEventArgs e)
        {
            this.GetStoryboardResource<Storyboard>("QuickEaseStoryboard")
                .Clone()
                .Begin(RecSchedule);
            var start = RecSchedule.StartDate;
            var end = RecSchedule.EndDate;
            // A schedule already running is cleared first, so OK replaces it instead of adding a
            // second one.
            if (_recTimer.IsEnabled)
            {
                _recTimer.Stop();
                RecRemaining.Visibility = Visibility.Collapsed;
                SchedulerService.ClearSchedules();
            }
            var now = DateTime.Now;
            DateTime? endTime = null;
            if (RecSchedule.IsEnd)
            {
                // The end counts only if it lies after the current minute: at 14:30, an end of
                // 14:30 today is dropped and 14:31 is kept. The date comes from EndDate, the hour
                // and minute from EndHour and EndMinute.
                if (end.Date > now.Date || end.Date == now.Date && (RecSchedule.EndHour > now.Hour || RecSchedule.EndHour == now.Hour && RecSchedule.EndMinute > now.Minute))
                {
                    endTime = new DateTime(end.Year, end.Month, end.Day, RecSchedule.EndHour, RecSchedule.EndMinute, 0);
                }
            }

            if (RecSchedule.IsStart)
            {
                // The start may equal the current minute: at 14:30, a start of 14:30 today is
                // accepted. A valid start is scheduled at that time and shown in RecRemaining.
                if (start.Date > now.Date || start.Date == now.Date && (RecSchedule.StartHour > now.Hour || RecSchedule.StartHour == now.Hour && RecSchedule.StartMinute >= now.Minute))
                {
                    var startTime = new DateTime(start.Year, start.Month, start.Day, RecSchedule.StartHour, RecSchedule.StartMinute, 0);
                    SchedulerService.ScheduleRecording(startTime,endTime);
                    RecRemaining.Text = $"{Strings.StartPrefix}{startTime.ToString(CultureInfo.InvariantCulture)}";
                    _recTimer.Start();
                    RecRemaining.Visibility = Visibility.Visible;
                }
                else
                {
                    // A start already past, with a valid end, records from now until the end. With
                    // no valid end nothing is scheduled, and without IsStart nothing is scheduled
                    // at all.
                    if (endTime.HasValue)
                    {
                        SchedulerService.ScheduleRecording(now, endTime);
                        RecRemaining.Visibility = Visibility.Visible;
                        _recTimer.Start();
                    }
                }
            }

        }

        private void RecordingStart_Click(object sender, RoutedEventArgs e)
        {
            if (_player.IsPlaying && !_player.IsRecording)
            {
                // The schedule and SchedulerService are reset only when no schedule timer runs, so
                // an active schedule stays in the panel for editing.
                if (!_recTimer.IsEnabled)
                {
                    RecSchedule.SetNewSchedule();
                    SchedulerService.ClearSchedules();
                }

                // Opacity is set to 0 first so the storyboard brings the panel in from hidden.
                RecSchedule.Opacity = 0;
                this.GetStoryboardResource<Storyboard>("Normal_IsVisible")
                    .Clone()
                    .Begin(RecSchedule);
            }
        }

        private void SubDownload_Click(object sender, RoutedEventArgs e)
        {
            if (_player.IsMediaLoaded)
            {
                if (CurrentEntry != null)
                {
                    // The search text prefers the title the player reports and falls back to the
                    // entry's title; with no current entry the previous search text is kept.
                    SubDownloader.SubSearchText = !_player.MediaTitle.IsNullOrEmpty() ? _player.MediaTitle : CurrentEntry.Title;
                }
                SubDownloader.Opacity = 0;
                this.GetStoryboardResource<Storyboard>("Normal_IsVisible")
                    .Clone()
                    .Begin(SubDownloader);
            }
        }

        private void CancelSubDownloader_OnClick(object sender, RoutedEventArgs e)
        {
            // Fades the subtitle downloader out with a fresh copy of the storyboard.
            this.GetStoryboardResource<Storyboard>("QuickEaseStoryboard")
                .Clone()
                .Begin(SubDownloader);
        }

        private void OkDownloadFinished(object sender, Controls.Subtitles.DownloadedSubEventArgs e)
        {
            // A downloaded subtitle replaces the current one only while media is loaded and the
            // path is not empty.
            if (_player.IsMediaLoaded)
            {
                if (!e.FilePath.IsNullOrEmpty())
                {
                    _player.RemoveSubtitle();
                    _player.AddSubtitle(e.FilePath);
                    NotificationMessage = $"{_playerContextMenuSubtitle} : {e.FilePath.SafeFileName()}";
                    LoadAllTracks();
                }
            }
        }

        private void RecordingStop_Click(object sender, RoutedEventArgs e)
        {
            // The record controls reset whatever the player state. The recording itself stops only
            // while playing and recording, and the schedule timer stops in every case.
            RecStart.IsChecked = false;
            RecordingPulse.IsActive = false;
            RecRemaining.Visibility = Visibility.Collapsed;
            if (_player.IsPlaying && _player.IsRecording)
            {
                _player.StopRecording();
                NotificationMessage = LanguageManager.GetLanguageValue("RecordSaveNotify");
                try
                {
                    RecPath.Fill = this.GetStoryboardResource<Brush>("Fill_OnOff");
                }
                catch
                {
                    // ignored
                }
            }
            _recTimer.Stop();
            if (SchedulerService.HasScheduledTasks())
            {
                SchedulerService.ClearSchedules();
            }
        }

        private void EqualizerButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Opens the equalizer popup when closed and closes it when open.
            EqualizerPopup.IsOpen = !EqualizerPopup.IsOpen;
        }

        private void ContrastSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // The cast to long truncates toward zero, so 12.7 gives 12 and -3.9 gives -3. The
            // config keeps the slider's unrounded value.
            _player.Contrast = (long)e.NewValue;
            MainWindow.ConfigMng.Instance.Contrast = e.NewValue;
        }

        private void BrightnessSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same truncation and saving as the contrast slider.
            _player.Brightness = (long)e.NewValue;
            MainWindow.ConfigMng.Instance.Brightness = e.NewValue;
        }

        private void SaturationSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same truncation and saving as the contrast slider.
            _player.Saturation = (long)e.NewValue;
            MainWindow.ConfigMng.Instance.Saturation = e.NewValue;
        }

        private void HueSlider_OnValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Same truncation and saving as the contrast slider.
            _player.Hue = (long)e.NewValue;
            MainWindow.ConfigMng.Instance.Hue = e.NewValue;
        }

        private void ContrastButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Resets contrast to 0 in all three places it is kept: player, slider and config.
            _player.Contrast = 0;
            ContrastSlider.Value = 0;
            MainWindow.ConfigMng.Instance.Contrast = 0;
        }

        private void BrightnessButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Resets brightness to 0 on the player, the slider and the config.
            _player.Brightness = 0;
            BrightnessSlider.Value = 0;
            MainWindow.ConfigMng.Instance.Brightness = 0;
        }

        private void SaturationButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Resets saturation to 0 on the player, the slider and the config.
            _player.Saturation = 0;
            SaturationSlider.Value = 0;
            MainWindow.ConfigMng.Instance.Saturation = 0;
        }
    }
}

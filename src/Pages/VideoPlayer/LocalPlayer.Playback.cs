/*
 * Drives playback on the local player page. Menu, button, keyboard-help and grid handlers pick an
 * entry and send it to PlayAsync, which cleans the URL and forwards it through OpenEntry to
 * OpenUrlAsync. Events raised by _player feed state back into the page: MediaLoaded shows and logs
 * track data, MediaPaused and MediaResumed stop and start the _positionUpdate timer, and
 * MediaFinished applies RepeatMode and may step to the next row of the list that held
 * CurrentEntry. Shared state includes CurrentEntry, IsOpeningUrl and the _modeVod/_modeSeries
 * counters, which grow with each URL-less selection. InitializeEvent has to run before any of the
 * player handlers can fire, because it is what subscribes them.
 */
#region

    using System;
    using System.Collections.Generic;
    using System.Runtime.CompilerServices;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using System.Windows.Media.Animation;
    using System.Windows.Threading;
    using libmpv.Extensions;
    using libmpv.Player;
    using belreren.Helpers;
    using belreren.Language;
    using belreren.M3U;
    using belreren.M3U.Models;
    using belreren.M3U.Xtream.Entities;
    using static belreren.MainWindow;

#endregion

// ReSharper disable ArrangeRedundantParentheses

#pragma warning disable 168
#pragma warning disable 219
namespace belreren.Pages.VideoPlayer;

/// <summary>
///     Interaction logic for LocalPlayer.xaml
/// </summary>
public partial class LocalPlayer
{
    /// <summary>
    /// Localized word added after the PiP label in AlwaysTopIcon_Click when PiP is on. It is read
    /// once, as the page is constructed.
    /// </summary>
    private readonly string _playerOnString = LanguageManager.GetLanguageValue(Strings.PlayerOn);

    /// <summary>
    /// Counterpart of _playerOnString, shown when the new screen state is not PiP.
    /// </summary>
    private readonly string _playerOffString = LanguageManager.GetLanguageValue(Strings.PlayerOff);

    /// <summary>
    /// Only an unchecked item is acted on, so clicking the already selected subtitle does nothing.
    /// Other checked items are unchecked by an ordinal Header comparison, which means an item whose
    /// header equals the clicked one keeps its check. The item's Uid is what the player receives as
    /// the track.
    /// </summary>
    private void SubTrack_Click(object sender, RoutedEventArgs e)
    {
        if (!(sender is MenuItem { IsChecked: false } item)) return;
        var header = (string)item.Header;
        SubTrackMenu.Items.ForEachEnumerable(mnu =>
        {
            if (mnu is MenuItem { IsChecked: true } menuItem && !((string)menuItem.Header).Equals(header, StringComparison.Ordinal)) menuItem.IsChecked = false;
        });

        item.IsChecked = true;
        DispatcherHelper.CheckBeginInvokeOnUI(() =>
        {
            // The Uid is captured from the clicked item, so the player gets the id of the item as
            // it was clicked.
            _player.SubtitleTrack = item.Uid;
        });
    }

    /// <summary>
    /// Works like SubTrack_Click but matches items by Uid instead of Header. The chosen Uid is
    /// written to ConfigMng.Instance.AudioDevice before it is applied to the player.
    /// </summary>
    private void AudioDevice_Click(object sender, RoutedEventArgs e)
    {
        if (!(sender is MenuItem { IsChecked: false } item)) return;
        var uid = item.Uid;
        AudioDeviceMenu.Items.ForEachEnumerable(it =>
        {
            if (it is MenuItem { IsChecked: true } menuItem && !menuItem.Uid.Equals(uid, StringComparison.Ordinal)) menuItem.IsChecked = false;
        });

        item.IsChecked = true;
        ConfigMng.Instance.AudioDevice = uid;
        DispatcherHelper.CheckBeginInvokeOnUI(() =>
        {
            _player.AudioDevice = uid;
        });
    }

    /// <summary>
    /// Empties the video, audio and subtitle track menus. Before each Clear, the Click handler is
    /// detached from every MenuItem, so items that have been removed stay unsubscribed from this
    /// page. A menu that is already empty is skipped entirely, and its IsEnabled state is left as
    /// it was.
    /// </summary>
    private void TrackInfoClear()
    {
        var countVideo = VideoTrackMenu.Items.Count;
        if (countVideo > 0)
        {
            for (var i = 0; i < countVideo; i++)
                if (VideoTrackMenu.Items[i] is MenuItem item)
                    item.Click -= VideoTrack_Click;

            VideoTrackMenu.Items.Clear();
            VideoTrackMenu.IsEnabled = false;
        }

        var countAudio = AudioTrackMenu.Items.Count;
        if (countAudio > 0)
        {
            for (var i = 0; i < countAudio; i++)
                if (AudioTrackMenu.Items[i] is MenuItem item)
                    item.Click -= AudioTrack_Click;

            AudioTrackMenu.Items.Clear();
            AudioTrackMenu.IsEnabled = false;
        }

        var countSubtitle = SubTrackMenu.Items.Count;
        // The early return affects only the subtitle menu, because the video and audio menus have
        // already been handled above.
        if (countSubtitle <= 0) return;
        for (var i = 0; i < countSubtitle; i++)
            if (SubTrackMenu.Items[i] is MenuItem item)
                item.Click -= SubTrack_Click;

        SubTrackMenu.Items.Clear();
        SubTrackMenu.IsEnabled = false;
    }

    /// <summary>
    /// Runs when the player reports the end of the media, and branches on RepeatMode. RepeatOne
    /// sets Loop to int.MaxValue only when Loop is 0, so an existing loop count is kept. RepeatAll
    /// delegates to HandleRepeatAll. RepeatOff may start the next row of the list that contained
    /// the finished entry.
    /// </summary>
    private async void PlayerOnMediaFinished(object sender, EventArgs e)
    {
        switch (RepeatMode)
        {
            case RepeatModeKind.RepeatOne:
            {
                if (_player.Loop == 0) _player.Loop = int.MaxValue;

                break;
            }
            case RepeatModeKind.RepeatAll:
                HandleRepeatAll();
                break;
            case RepeatModeKind.RepeatOff:
            {
                // Clears any loop left over from RepeatOne, so the finished entry is not played
                // again.
                if (_player.Loop > 0) _player.Loop = 0;

                // Membership is checked in the order live, vod, series, favorite. An entry found
                // in none of these falls back to its own UrlType. A null CurrentEntry yields null,
                // which matches no case, so nothing further plays.
                var currentEntry = CurrentEntry;
                // The list the entry was played from (an Xtream episode is a Vod entry in the series list, an M3U film one in the live list).
                switch (currentEntry == null ? (UrlTypeEnum?)null
                        : _liveCollectionEntry.Contains(currentEntry) ? UrlTypeEnum.Live
                        : _vodCollectionEntry.Contains(currentEntry) ? UrlTypeEnum.Vod
                        : _seriesCollectionEntry.Contains(currentEntry) ? UrlTypeEnum.Series
                        : _favoriteCollectionEntry.Contains(currentEntry) ? UrlTypeEnum.Favorite : currentEntry.UrlType)
                {
                    case UrlTypeEnum.Live:
                    {
                        if (LiveDataGrid.Items.Count > 0)
                        {
                            // Moving past the last row leaves the collection view with no current
                            // item, so the pattern check fails and playback ends at the bottom of
                            // the list instead of wrapping. An item whose Url is empty is also
                            // skipped.
                            LiveSourceCollectionView.MoveCurrentToNext();
                            if (LiveSourceCollectionView.CurrentItem is M3UEntry item && item.Url.Any()) PlayAsync(item);
                        }

                        break;
                    }
                    case UrlTypeEnum.Vod:
                    {
                        if (VodDataGrid.Items.Count > 0)
                        {
                            VodSourceCollectionView.MoveCurrentToNext();
                            if (VodSourceCollectionView.CurrentItem is M3UEntry item && item.Url.Any()) PlayAsync(item);
                        }

                        break;
                    }
                    case UrlTypeEnum.Series:
                    {
                        if (SeriesDataGrid.Items.Count > 0)
                        {
                            SeriesSourceCollectionView.MoveCurrentToNext();

                            if (SeriesSourceCollectionView.CurrentItem is M3UEntry item && item.Url.Any()) PlayAsync(item);
                        }

                        break;
                    }
                    case UrlTypeEnum.Favorite:
                    {
                        if (FavoriteDataGrid.Items.Count > 0)
                        {
                            FavoriteSourceCollectionView.MoveCurrentToNext();

                            if (FavoriteSourceCollectionView.CurrentItem is M3UEntry item && item.Url.Any()) PlayAsync(item);
                        }

                        break;
                    }
                }

                break;
            }
        }
    }

    /// <summary>
    /// The error text is shown on screen only when the error mode is not Api. The EPG time table is
    /// cleared for every error. The page returns through Return when the error dialog's result is
    /// false.
    /// </summary>
    private async void PlayerOnMediaError(object sender, MpvErrorEventArgs e)
    {
        if (e.ErrorMode != ErrorMode.Api) _player.ShowText($"Error: {e.Error}");

        EpgTimeTableView.ClearInfo();

        if (!(await DialogHostHelper.ShowPlaybackErrorDialog($"{e.Message}{e.ErrorDescription}"))) Return();
    }

    /// <summary>
    /// Shows the title and formatted duration as on-screen text for InfoDuration, converted to
    /// long. It then starts a MediaLoadedState struct with a fresh AsyncVoidMethodBuilder and state
    /// -1. Start runs the struct's first step on this thread before returning, so that step happens
    /// before DumpTrackInfo. Tracks are logged only when CurrentEntry is set.
    /// </summary>
    private void PlayerOnMediaLoaded(object sender, EventArgs e)
    {
        _player.ShowText($"{CurrentEntry?.Title}\n{_player.Duration.ConvertSecToTime()}", Convert.ToInt64(ConfigMng.Instance.InfoDuration));
        var machine = default(MediaLoadedState);
        machine.builder = AsyncVoidMethodBuilder.Create();
        machine.player = this;
        machine.state = -1;
        machine.builder.Start(ref machine);
        if (CurrentEntry is null) return;
        DumpTrackInfo(_player.Duration);
    }

    /// <summary>
    /// Writes one log line for the media title, duration and URL. It then writes one line per track
    /// as "group key, track key: value", walking the nested TrackList. A null TrackList logs
    /// nothing beyond the first line.
    /// </summary>
    private void DumpTrackInfo(double duration)
    {
        Log.Write($"Loaded: {_player.MediaTitle} {duration.ConvertSecToTime()} {_player.CurrentUrl}");
        _player.TrackList?.ForEachEnumerable(tracks => tracks.Value.ForEachEnumerable(track => Log.Write($"{tracks.Key} {track.Key}: {track.Value}")));
    }

    /// <summary>
    /// Timer tick that copies the player's state into the bound properties. IsBuffering follows
    /// IsPausedForCache, but it is written false only when it is currently true. Duration and
    /// position are copied in seconds, and their text forms come from ConvertSecToTime.
    /// </summary>
    private void PositionUpdateOnTick(object sender, EventArgs e)
    {
        DispatcherHelper.InvokeOnUI(() =>
        {
            if (_player.IsPausedForCache)
                IsBuffering = true;
            else
                if (IsBuffering) IsBuffering = false;
            DurationPlayer = _player.Duration;
            PositionPlayer = _player.Position;
            DurationTime = DurationPlayer.ConvertSecToTime();
            PositionTime = PositionPlayer.ConvertSecToTime();
        });
    }

    /// <summary>
    /// While media is loaded, each tick refreshes the stream-info overlay. Once nothing is loaded,
    /// the timer stops itself and the overlay is cleared with the same "keyboard_control" call that
    /// StopButton_Click uses.
    /// </summary>
    private void StreamInfoTimerOnTick(object? sender, EventArgs e)
    {
        DispatcherHelper.CheckInvokeOnUI(() =>
        {
            if (_player.IsMediaLoaded)
            {
                _player.ShowInfo();
                return;
            }

            _streamInfoTimer.Stop();
            _player.ShowText(string.Empty, "keyboard_control");
        });
    }

    /// <summary>
    /// The position timer restarts with playback. ToggleIsPlaying and the resumed notification
    /// change only when ToggleIsPlaying was false, so repeated resume events produce a single
    /// message.
    /// </summary>
    private void PlayerOnMediaResumed(object sender, EventArgs e)
    {
        _positionUpdate?.Start();
        DispatcherHelper.CheckBeginInvokeOnUI(() =>
        {
            if (!ToggleIsPlaying)
            {
                ToggleIsPlaying = true;
                NotificationMessage = _playerPlaybackResumedString;
            }
        });
    }

    /// <summary>
    /// Mirror of PlayerOnMediaResumed: the position timer stops while paused, and the paused
    /// message appears only when the page still showed the playing state.
    /// </summary>
    private void PlayerOnMediaPaused(object sender, EventArgs e)
    {
        _positionUpdate?.Stop();
        DispatcherHelper.CheckBeginInvokeOnUI(() =>
        {
            if (ToggleIsPlaying)
            {
                ToggleIsPlaying = false;
                NotificationMessage = _playerPlaybackPausedString;
            }
        });
    }

    /// <summary>
    /// The notification is chosen from the state before the switch: a page that is not fullscreen
    /// gets the fullscreen message, otherwise the restore message. _screenState stores
    /// SwitchState's result, and ToggleFullscreenState is derived from it. The page is then made a
    /// focus scope that focuses itself.
    /// </summary>
    private void ToggleFullscreen()
    {
        GridResizeGrip.Visibility = Visibility.Hidden;
        NotificationMessage = !ToggleFullscreenState ? _playerFullscreenString : _playerRestoreScreenString;
        _screenState = (int)SwitchState(ContentStateKind.Fullscreen);
        ToggleFullscreenState = _screenState == (int)ContentStateKind.Fullscreen;
        FocusManager.SetIsFocusScope(this, true);
        FocusManager.SetFocusedElement(this, this);
    }

    public void SearchBoxClear() => FilterText = string.Empty;

    /// <summary>
    /// Packs the entry and the cancellation token into an EpgTimeTableStateMachine and starts it
    /// through an AsyncVoidMethodBuilder with state -1. The caller receives nothing to await. Start
    /// runs the first step before this method returns.
    /// </summary>
    [AsyncStateMachine(typeof(EpgTimeTableStateMachine))]
    private void UpdateEpgTimeTable(M3UEntry entry, CancellationToken token)
    {
        var machine = default(EpgTimeTableStateMachine);
        machine.MethodBuilder = AsyncVoidMethodBuilder.Create();
        machine.Owner = this;
        machine.Entry = entry;
        machine.CancelToken = token;
        machine.State = -1;
        machine.MethodBuilder.Start(ref machine);
    }

    /// <summary>
    /// The clone supplies the URL and the equality test, while the original entry is what OpenEntry
    /// receives. Every listed UrlType has its URL cut by FixUrl; any other type is only trimmed.
    /// Nothing opens for a null or empty URL, or for an http URL that fails IsValidUrl.
    /// </summary>
    private async void PlayAsync(M3UEntry entry)
    {
        var collectionEntry = entry.Clone();
        var url = entry.UrlType switch
        {
            UrlTypeEnum.TvArchive or UrlTypeEnum.Live => FixUrl(collectionEntry.Url),
            UrlTypeEnum.Vod or UrlTypeEnum.Series => FixUrl(collectionEntry.Url),
            UrlTypeEnum.Favorite => FixUrl(collectionEntry.Url),
            _ => collectionEntry.Url?.TrimFast()
        };
        if (url is null || url.IsNullOrEmpty() || (url.IsHttp() && !url.IsValidUrl())) return;

        // While IsOpeningUrl is true, every listed type is dropped. Listed types also skip an
        // entry that Equals CurrentEntry, so selecting the playing entry again does not reopen it.
        // Only the default case opens without either check.
        var play = !IsOpeningUrl;
        switch (collectionEntry.UrlType)
        {
            case UrlTypeEnum.Favorite:
                if (play && !Equals(CurrentEntry, collectionEntry))
                {
                    OpenEntry(url, entry);
                }

                break;
            case UrlTypeEnum.TvArchive:
            case UrlTypeEnum.Live:
                if (play)
                {
                    if (!Equals(CurrentEntry, collectionEntry))
                    {
                        OpenEntry(url, entry);
                    }
                }

                break;
            case UrlTypeEnum.Vod:
                if (play && !Equals(CurrentEntry, collectionEntry))
                {
                    OpenEntry(url, entry);
                }

                break;
            case UrlTypeEnum.Series:
                if (play && !Equals(CurrentEntry, collectionEntry))
                {
                    OpenEntry(url, entry);
                }

                break;
            default:
                OpenEntry(url, entry);
                break;
        }
    }

    /// <summary>Opens the entry (the play path: OpenUrlAsync); <paramref name="url"/> is the entry's checked address.</summary>
    private void OpenEntry(string url, M3UEntry entry) => OpenUrlAsync(entry, this);

    /// <summary>
    /// Start of a slider drag. The position timer is stopped so that PositionUpdateOnTick cannot
    /// overwrite PositionPlayer while the thumb moves. The player is paused, and a 500 ms timer
    /// pushes PositionPlayer into the player, so the picture follows the drag. That timer is
    /// created on the first press and reused, stopped and restarted, on later presses.
    /// </summary>
    private void VideoSlider_PreviewMouseDown(object sender, MouseButtonEventArgs e)
    {
        // Called without a null check, so _positionUpdate must already exist by the time the
        // slider is pressed.
        _positionUpdate.Stop();

        if (_contentUpdate is null)
        {
            _contentUpdate = new DispatcherTimer { Interval = new TimeSpan(0, 0, 0, 0, 500), IsEnabled = false };
            _contentUpdate.Tick += (s, ev) => { DispatcherHelper.CheckBeginInvokeOnUI(() => { _player.Position = PositionPlayer; }); };
        }
        else
        {
            _contentUpdate.Stop();
        }

        _player.Pause();
        _contentUpdate.Start();
    }

    /// <summary>
    /// End of a drag. The final slider value is applied at once instead of waiting for the next 500
    /// ms tick. The seek timer then stops, and playback and position updates resume, whatever the
    /// play state was before the drag.
    /// </summary>
    private void VideoSlider_PreviewMouseUp(object sender, MouseButtonEventArgs e)
    {
        _player.Position = PositionPlayer;
        _contentUpdate?.Stop();
        _player.Resume();
        _positionUpdate.Start();
    }

    /// <summary>
    /// The new mute state is the inverse of the player's own IsMuted, not of ToggleIsMuted, so the
    /// button and message follow the player.
    /// </summary>
    private void ToggleMute_Click(object sender, RoutedEventArgs e)
    {
        ToggleIsMuted = !_player.IsMuted;
        _player.IsMuted = ToggleIsMuted;
        NotificationMessage = ToggleIsMuted ? _playerMutedString : _playerUnmutedString;
    }

    /// <summary>
    /// This only calls Pause or Resume. ToggleIsPlaying and the notification are updated by the
    /// MediaPaused and MediaResumed handlers.
    /// </summary>
    private void TogglePlay_Click(object sender, RoutedEventArgs e)
    {
        if (_player.IsPlaying)
            _player.Pause();
        else
            _player.Resume();
    }

    /// <summary>
    /// Replays RecallEntry through the normal PlayAsync checks. Nothing happens when RecallEntry is
    /// null.
    /// </summary>
    private void RecallPlay_Click(object sender, RoutedEventArgs e)
    {
        if (RecallEntry is not null) PlayAsync(RecallEntry);
    }

    /// <summary>
    /// Acts on the current row of the selected tab. A row is skipped when it has the same Index as
    /// CurrentEntry while the player is playing. Live and Vod rows without a URL are passed to
    /// their ItemSelected methods instead of being played.
    /// </summary>
    private void PlaySelectedCurrent()
    {
        M3UEntry? entry;
        if (LiveTabItem.IsSelected)
        {
            if (LiveDataGrid.Items.Count > 0)
            {
                entry = LiveSourceCollectionView.CurrentItem as M3UEntry;
                // The last clause reduces to "same Index and not playing", so a current entry that
                // is stopped gets started again.
                if (entry != null && (CurrentEntry == null || entry.Index != CurrentEntry.Index || (entry.Index == CurrentEntry.Index && !_player.IsPlaying)))
                {
                    if (entry.Url.IsNullOrEmpty())
                    {
                        LiveItemSelected(entry.Id, entry.Title);
                    }
                    else
                    {
                        PlayAsync(entry);
                    }
                }
            }
        }
        else if (VodTabItem.IsSelected)
        {
            if (VodDataGrid.Items.Count > 0)
            {
                entry = VodSourceCollectionView.CurrentItem as M3UEntry;
                if (entry != null && (CurrentEntry == null || entry.Index != CurrentEntry.Index || (entry.Index == CurrentEntry.Index && !_player.IsPlaying)))
                {
                    if (entry.Url.IsNullOrEmpty())
                    {
                        // _modeVod is passed as the mode and then increased by one, so the next
                        // URL-less Vod selection uses the following mode.
                        VodItemSelected(entry.Id, entry.Title, _modeVod);
                        _modeVod++;
                    }
                    else
                    {
                        PlayAsync(entry);
                    }
                }
            }
        }
        else if (SeriesTabItem.IsSelected)
        {
            if (SeriesDataGrid.Items.Count > 0)
            {
                entry = SeriesSourceCollectionView.CurrentItem as M3UEntry;
                if (entry != null && (CurrentEntry == null || entry.Index != CurrentEntry.Index || (entry.Index == CurrentEntry.Index && !_player.IsPlaying)))
                {
                    // Series handling depends on AccountType. UserPass drills in while _modeSeries
                    // is below 3 and the row has no URL, passing Id twice. Mac drills in when the
                    // row has no URL or _modeSeries is below 4, passing StreamType as the second
                    // argument. All other cases play the row. Example: a Mac account at
                    // _modeSeries 2 drills in even for a row that has a URL.
                    if (AccountType == belreren.M3U.Models.PortalType.UserPass && _modeSeries < 3 && entry.Url.IsNullOrEmpty())
                    {
                        SeriesItemSelected(entry.Id, entry.Id, entry.Title, _modeSeries);
                        _modeSeries++;
                    }
                    else
                    {
                        if (AccountType == belreren.M3U.Models.PortalType.Mac && (entry.Url.IsNullOrEmpty() || _modeSeries < 4))
                        {
                            SeriesItemSelected(entry.Id!, entry.StreamType, entry.Title, _modeSeries);
                            _modeSeries++;
                        }
                        else
                            PlayAsync(entry);
                    }
                }
            }
        }
        else if (FavoriteTabItem.IsSelected)
        {
            if (FavoriteDataGrid.Items.Count > 0)
            {
                entry = FavoriteSourceCollectionView.CurrentItem as M3UEntry;
                // Favorites have no URL-less branch, so a row that passes the Index check always
                // goes to PlayAsync.
                if (entry != null)
                    if (CurrentEntry == null || (entry.Index != CurrentEntry.Index || (entry.Index == CurrentEntry.Index && !_player.IsPlaying)))
                        PlayAsync(entry);
            }
        }
    }

    /// <summary>
    /// Steps the selected tab's list forward by one row, wrapping from the last row to the first,
    /// and scrolls the row into view. It then plays the row, or with isPlay false only shows its
    /// title. Example: with 5 rows at position 4, 5 - 1 &gt; 4 is false, so the view moves to the
    /// first row; at position -1 it moves to row 0.
    /// </summary>
    private void MoveCurrent(bool isPlay)
    {
        M3UEntry? entry;
        if (LiveTabItem.IsSelected)
        {
            if (LiveDataGrid.Items.Count > 0)
            {
                if (LiveDataGrid.Items.Count - 1 > LiveSourceCollectionView.CurrentPosition)
                    LiveSourceCollectionView.MoveCurrentToNext();
                else
                    LiveSourceCollectionView.MoveCurrentToFirst();
                entry = LiveSourceCollectionView.CurrentItem as M3UEntry;
                if (entry != null)
                {
                    LiveDataGrid.ScrollIntoView(entry);
                    if (!isPlay)
                        NotificationMessage = entry.Title;
                    else
                        PlayAsync(entry);
                }
            }
        }
        else if (VodTabItem.IsSelected)
        {
            if (VodDataGrid.Items.Count > 0)
            {
                if (VodDataGrid.Items.Count - 1 > VodSourceCollectionView.CurrentPosition)
                    VodSourceCollectionView.MoveCurrentToNext();
                else
                    VodSourceCollectionView.MoveCurrentToFirst();
                entry = VodSourceCollectionView.CurrentItem as M3UEntry;
                if (entry != null)
                {
                    VodDataGrid.ScrollIntoView(entry);
                    if (!isPlay)
                        NotificationMessage = entry.Title;
                    else
                        PlayAsync(entry);
                }
            }
        }
        else if (SeriesTabItem.IsSelected)
        {
            if (SeriesDataGrid.Items.Count > 0)
            {
                if (SeriesDataGrid.Items.Count - 1 > SeriesSourceCollectionView.CurrentPosition)
                    SeriesSourceCollectionView.MoveCurrentToNext();
                else
                    SeriesSourceCollectionView.MoveCurrentToFirst();
                entry = SeriesSourceCollectionView.CurrentItem as M3UEntry;
                if (entry != null)
                {
                    SeriesDataGrid.ScrollIntoView(entry);
                    if (!isPlay)
                        NotificationMessage = entry.Title;
                    else
                        PlayAsync(entry);
                }
            }
        }
        else if (FavoriteTabItem.IsSelected)
        {
            if (FavoriteDataGrid.Items.Count > 0)
            {
                if (FavoriteDataGrid.Items.Count - 1 > FavoriteSourceCollectionView.CurrentPosition)
                    FavoriteSourceCollectionView.MoveCurrentToNext();
                else
                    FavoriteSourceCollectionView.MoveCurrentToFirst();
                entry = FavoriteSourceCollectionView.CurrentItem as M3UEntry;
                if (entry != null)
                {
                    FavoriteDataGrid.ScrollIntoView(entry);
                    if (!isPlay)
                        NotificationMessage = entry.Title;
                    else
                        PlayAsync(entry);
                }
            }
        }
    }


    /// <summary>
    /// Unlike MoveCurrent, this does not wrap. At position 0, or with no current row (position -1),
    /// nothing moves, plays or is announced.
    /// </summary>
    private void PreviousCurrent(bool isPlay)
    {
        M3UEntry? entry;
        if (LiveTabItem.IsSelected)
        {
            if (LiveDataGrid.Items.Count > 0 && LiveSourceCollectionView.CurrentPosition > 0)
            {
                LiveSourceCollectionView.MoveCurrentToPrevious();
                entry = LiveSourceCollectionView.CurrentItem as M3UEntry;
                if (entry != null)
                {
                    LiveDataGrid.ScrollIntoView(entry);
                    if (!isPlay)
                        NotificationMessage = entry.Title;
                    else
                        PlayAsync(entry);
                }
            }
        }
        else if (VodTabItem.IsSelected)
        {
            if (VodDataGrid.Items.Count > 0 && VodSourceCollectionView.CurrentPosition > 0)
            {
                VodSourceCollectionView.MoveCurrentToPrevious();
                entry = VodSourceCollectionView.CurrentItem as M3UEntry;
                if (entry != null)
                {
                    VodDataGrid.ScrollIntoView(entry);
                    if (!isPlay)
                        NotificationMessage = entry.Title;
                    else
                        PlayAsync(entry);
                }
            }
        }
        else if (SeriesTabItem.IsSelected)
        {
            if (SeriesDataGrid.Items.Count > 0 && SeriesSourceCollectionView.CurrentPosition > 0)
            {
                SeriesSourceCollectionView.MoveCurrentToPrevious();
                entry = SeriesSourceCollectionView.CurrentItem as M3UEntry;
                if (entry != null)
                {
                    SeriesDataGrid.ScrollIntoView(entry);
                    if (!isPlay)
                        NotificationMessage = entry.Title;
                    else
                        PlayAsync(entry);
                }
            }
        }
        else if (FavoriteTabItem.IsSelected)
        {
            if (FavoriteDataGrid.Items.Count > 0 && FavoriteSourceCollectionView.CurrentPosition > 0)
            {
                FavoriteSourceCollectionView.MoveCurrentToPrevious();
                entry = FavoriteSourceCollectionView.CurrentItem as M3UEntry;
                if (entry != null)
                {
                    FavoriteDataGrid.ScrollIntoView(entry);
                    if (!isPlay)
                        NotificationMessage = entry.Title;
                    else
                        PlayAsync(entry);
                }
            }
        }
    }

    /// <summary>
    /// Both buttons always play. Next wraps past the end of the list, and Previous stops at the
    /// first row.
    /// </summary>
    private void NextButton_Click(object sender, RoutedEventArgs e)
    {
        MoveCurrent(true);
    }

    private void PreviousButton_Click(object sender, RoutedEventArgs e)
    {
        PreviousCurrent(true);
    }

    /// <summary>
    /// Repeat is turned off and CurrentEntry cleared first. With RepeatOff and a null CurrentEntry,
    /// PlayerOnMediaFinished picks no list, so an end event raised during teardown starts nothing.
    /// CurrentEntry is cleared again at the end, after ResetPlayer.
    /// </summary>
    private void StopButton_Click(object sender, RoutedEventArgs e)
    {
        RepeatMode = RepeatModeKind.RepeatOff;
        CurrentEntry = null;

        if (_player is not null)
        {
            // An active recording is stopped through its own click handler before the player is
            // reset.
            if (_player.IsMediaLoaded && _player.IsRecording) RecordingStop_Click(null, new RoutedEventArgs());

            if (_streamInfoTimer.IsEnabled)
            {
                _streamInfoTimer.Stop();
                _player.ShowText(string.Empty, "keyboard_control");
            }

            // The stopped message is shown only when something was actually playing.
            if (_player.IsPlaying)
            {
                Log.Write("Stopped playback.");
                NotificationMessage = _playerPlaybackStoppedString;
            }

            _positionUpdate.Stop();
            ResetPlayer();
            FullChannelName.Text = string.Empty;
        }

        // The play state, logos and EPG list are reset even when _player is null.
        ToggleIsPlaying = false;
        LogoImg.Visibility = Visibility.Hidden;
        NotificationsEpgInfo.LogoImage.Visibility = Visibility.Hidden;
        LogoImg.Source = null;
        NotificationsEpgInfo.LogoImage.Source = null;
        EpgViewInfo.LogoChannelView.Source = null;
        EpgViewInfo.LogoChannelView.Visibility = Visibility.Hidden;
        CurrentEntry = null;
        EpgListItems?.Clear();
    }

    private void Fullscreen_Click(object sender, RoutedEventArgs e)
    {
        ToggleFullscreen();
    }

    /// <summary>
    /// SwitchState is asked for PiP, and its result drives three things: ToggleFullscreenState is
    /// recomputed, the resize grip is visible only in PiP, and the notification reads the PiP label
    /// followed by the on or off word.
    /// </summary>
    private void AlwaysTopIcon_Click(object sender, RoutedEventArgs e)
    {
        _screenState = (int)SwitchState(ContentStateKind.PiP);
        ToggleFullscreenState = _screenState == (int)ContentStateKind.Fullscreen;
        GridResizeGrip.Visibility = _screenState == (int)ContentStateKind.PiP ? Visibility.Visible : Visibility.Collapsed;
        string styleState = _screenState == (int)ContentStateKind.PiP ? _playerOnString : _playerOffString;
        NotificationMessage = $"{_playerPiPString} {styleState}";
    }

    private void BackGrid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
    {
        Return();
    }

    private void BackAccounts_Click(object sender, RoutedEventArgs e)
    {
        Return();
    }

    private void CancelInfoKeyboardControl_OnClick(object sender, RoutedEventArgs e)
    {
        // The null-conditional call skips the animation when the storyboard resource is not found.
        GetStoryboardResource<Storyboard>("CollapsedStoryboard")?.Begin(KeyboardControlInfo);
    }

    /// <summary>
    /// Any visibility other than Visible plays VisibleStoryboard on the keyboard help panel.
    /// Visible reuses the cancel handler, which collapses the panel.
    /// </summary>
    private void InfoKeyboardControl_Click(object sender, RoutedEventArgs e)
    {
        switch (KeyboardControlInfo.Visibility)
        {
            default:
                GetStoryboardResource<Storyboard>("VisibleStoryboard")?.Begin(KeyboardControlInfo);
                break;
            case Visibility.Visible:
                CancelInfoKeyboardControl_OnClick(sender, new RoutedEventArgs());
                break;
        }
    }

    private void CancelTimeTable_OnClick(object sender, RoutedEventArgs e) => GetStoryboardResource<Storyboard>("CollapsedStoryboard")?.Begin(EpgTimeTableView);

    /// <summary>
    /// Builds a TvArchive entry for the chosen programme and plays it. The URL "auto
    /// /media/&lt;real_id&gt;.mpg" is cut by FixUrl in PlayAsync to "/media/&lt;real_id&gt;.mpg".
    /// The title falls back to the current entry's title, or to an empty string, when the programme
    /// has no name. Index is set to one past the live list count.
    /// </summary>
    private void EpgTimeTableView_OnTimeTableSelectedItem(object sender, RoutedEventArgs e)
    {
        if (e.OriginalSource is MagEpgDataTableItem tableItem)
        {
            var entry = new M3UEntry
            {
                Index = _liveCollectionEntry.Count + 1,
                Title = tableItem.name.IsNullOrEmpty() ? CurrentEntry?.Title ?? string.Empty : tableItem.name,
                Url = $"auto /media/{tableItem.real_id}.mpg",
                LogoUrl = CurrentEntry?.LogoUrl ?? string.Empty,
                LogoSize = ConfigMng.Instance.LogoSize,
                Logo = _fileFolderBitmapLogo,
                LogoVisible = IsLogoEnabled == false ? Visibility.Collapsed : Visibility.Visible,
                Id = tableItem.ch_id,
                Series = null,
                StreamType = null,
                Description = null,
                GenreId = tableItem.category,
                UseHttpTmpLink = 0,
                UrlType = UrlTypeEnum.TvArchive
            };
            PlayAsync(entry);
        }
    }

    /// <summary>
    /// Toggles the EPG info panel. It opens only when EpgListItems has items, with a heading that
    /// uses CurrentEntry's title or, when there is none, the player's media title.
    /// </summary>
    private void EpgButton_Click(object sender, RoutedEventArgs e)
    {
        if (EpgViewInfo.Visibility == Visibility.Visible)
            CancelButton_OnClick(sender, new RoutedEventArgs());
        else if (EpgListItems is not null && EpgListItems.Count > 0)
        {
            EpgViewInfo.EpgChannelName = $"Program Guide For {(CurrentEntry is not null ? CurrentEntry.Title : _player.MediaTitle)}";
            GetStoryboardResource<Storyboard>("VisibleStoryboard")?.Begin(EpgViewInfo);
        }
    }

    private void CancelButton_OnClick(object sender, RoutedEventArgs e) => GetStoryboardResource<Storyboard>("CollapsedStoryboard")?.Begin(EpgViewInfo);

    /// <summary>
    /// Toggles the time table, which opens only when it has EPG data. The heading is built from a
    /// localized prefix and the channel name, and the selection defaults to "Today" when no date
    /// has been chosen.
    /// </summary>
    private void TimeTableButton_Click(object sender, RoutedEventArgs e)
    {
        switch (EpgTimeTableView.Visibility)
        {
            case Visibility.Visible:
                CancelTimeTable_OnClick(sender, new RoutedEventArgs());
                break;
            default:
                if (EpgTimeTableView.EpgData.Count > 0)
                {
                    var nameDialog = LanguageManager.GetLanguageValue("Program Guide For ");
                    var chName = CurrentEntry is not null ? CurrentEntry.Title : _player.MediaTitle;
                    EpgTimeTableView.EpgChannelName = $"{nameDialog} {chName}";
                    if (EpgTimeTableView.SelectedEpgData.IsNullOrEmpty())
                    {
                        EpgTimeTableView.SelectedEpgData = "Today";
                        EpgTimeTableView.IsCheckedToday = true;
                    }

                    GetStoryboardResource<Storyboard>("VisibleStoryboard")?.Begin(EpgTimeTableView);
                }

                break;
        }
    }

    /// <summary>
    /// Drops everything before the first space and trims what remains; a URL with no space is only
    /// trimmed. Example: "auto /media/7.mpg" has its space at index 4, so the slice " /media/7.mpg"
    /// trims to "/media/7.mpg".
    /// </summary>
    private static string FixUrl(string url)
    {
        var indexOf = url.IndexOfQuick(' ');
        if (indexOf != -1) return url.UnsafeSubstring(indexOf, url.Length - indexOf).TrimFast();
        return url.TrimFast();
    }

    /// <summary>
    /// Subscribes the five player events to this page's handlers, then applies the user agent and
    /// network timeout. The proxy is applied only when HttpProxy is non-null and IsHttp. Each call
    /// subscribes again, so a second call makes every handler run twice per event.
    /// </summary>
    private void InitializeEvent()
    {
        _player.MediaPaused += PlayerOnMediaPaused;
        _player.MediaResumed += PlayerOnMediaResumed;
        _player.MediaLoaded += PlayerOnMediaLoaded;
        _player.MediaError += PlayerOnMediaError;
        _player.MediaFinished += PlayerOnMediaFinished;
        _player.UserAgent = _playerUserAgent;
        _player.NetworkTimeout = ConfigMng.Instance.NetworkTimeout;
        if (HttpProxy is not null && HttpProxy.IsHttp()) _player.HttpProxy = HttpProxy;
    }

    private void FavoriteDragDropBehavior_OnDropInitiated(object sender, EventArgs e)
    {
        if (FavoriteDataGrid.ItemsSource is not null)
        {
            // DropInitiatedState renumbers the reordered favourites and saves them.
            var machine = default(DropInitiatedState);
            machine.builder = AsyncVoidMethodBuilder.Create();
            machine.player = this;
            machine.state = -1;
            machine.builder.Start(ref machine);
        }
    }

    /// <summary>
    /// Requires exactly one selected row, where the other grids accept any selection. If the
    /// favourite's GenreId names a loaded group in _liveDict, the first live entry there with an
    /// ordinally equal Title is cloned and played instead of the favourite. Any exception is
    /// swallowed, so a failure simply plays nothing.
    /// </summary>
    private void FavoriteDataGrid_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        try
        {
            if (sender is DataGrid { SelectedItems.Count: 1 })
            {
                if (FavoriteSourceCollectionView.CurrentItem is M3UEntry entry)
                {
                    if (!entry.GenreId.IsNullOrEmpty() && _liveDict.Count > 0 && _liveDict.TryGetValue(entry.GenreId, out List<M3UEntry>? entries) && entries is { Count: > 0 })
                    {
                        string title = entry.Title;
                        M3UEntry? filteredFavorite = entries.Find(item => item.Title.Equals(title, StringComparison.Ordinal));
                        if (filteredFavorite is not null) entry = filteredFavorite.Clone();
                    }

                    PlayAsync(entry);
                }
            }
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// A URL-less row is stored in LastEntry[Live] before LiveItemSelected expands it. Rows that
    /// have a URL are played. Exceptions are swallowed.
    /// </summary>
    private void LiveDataGrid_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        try
        {
            if (sender is DataGrid { SelectedItems.Count: > 0 })
            {
                if (LiveSourceCollectionView.CurrentItem is M3UEntry entry)
                {
                    if (entry.Url.IsNullOrEmpty())
                    {
                        LastEntry[UrlTypeEnum.Live] = entry;
                        LiveItemSelected(entry.Id, entry.Title);
                    }
                    else
                    {
                        PlayAsync(entry);
                    }
                }
            }
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// For a URL-less row, LastEntry[Vod] is set only while _modeVod is 1, so only the row picked
    /// at that mode is remembered. _modeVod then advances by one.
    /// </summary>
    private void VodDataGrid_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        try
        {
            if (sender is DataGrid { SelectedItems.Count: > 0 })
            {
                if (VodSourceCollectionView.CurrentItem is M3UEntry entry)
                {
                    if (entry.Url.IsNullOrEmpty())
                    {
                        if (_modeVod == 1) LastEntry[UrlTypeEnum.Vod] = entry;

                        VodItemSelected(entry.Id, entry.Title, _modeVod);
                        _modeVod++;
                    }
                    else
                    {
                        PlayAsync(entry);
                    }
                }
            }
        }
        catch
        {
            // ignored
        }
    }

    /// <summary>
    /// Uses the same AccountType and _modeSeries rules as PlaySelectedCurrent, and also stores the
    /// row in LastEntry[Series] when _modeSeries is 1 on either drill-in path. Exceptions are
    /// swallowed.
    /// </summary>
    private void SeriesDataGrid_PreviewMouseDoubleClick(object sender, MouseButtonEventArgs e)
    {
        try
        {
            if (sender is DataGrid { SelectedItems.Count: > 0 })
            {
                if (SeriesSourceCollectionView.CurrentItem is M3UEntry entry)
                {
                    if (AccountType == belreren.M3U.Models.PortalType.UserPass && _modeSeries is < 3 && entry.Url.IsNullOrEmpty())
                    {
                        if (_modeSeries == 1) LastEntry[UrlTypeEnum.Series] = entry;

                        SeriesItemSelected(entry.Id, entry.Id, entry.Title, _modeSeries);
                        _modeSeries++;
                    }
                    else
                    {
                        if (AccountType == belreren.M3U.Models.PortalType.Mac && (entry.Url.IsNullOrEmpty() || _modeSeries < 4))
                        {
                            if (_modeSeries == 1) LastEntry[UrlTypeEnum.Series] = entry;

                            SeriesItemSelected(entry.Id, entry.StreamType, entry.Title, _modeSeries);
                            _modeSeries++;
                        }
                        else
                        {
                            PlayAsync(entry);
                        }
                    }
                }
            }
        }
        catch
        {
            // ignored
        }
    }

// ReSharper restore ArrangeRedundantParentheses
}

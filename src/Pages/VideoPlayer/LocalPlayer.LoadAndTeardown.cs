/*
 * Holds the small scope objects and async state machines that the local player page uses to load a
 * dropped playlist into the live list, refill the VOD list, pick tracks, export favorites, load
 * subtitles, add live entries and genre folders, and tear the page down. Each state machine's
 * MoveNext runs one step at a time. The state field is -1 while running, 0 or 1 while suspended at
 * an await, and -2 once finished. List changes go through DispatcherHelper to the UI, and the
 * loaders read the page's _magCancelToken. Teardown cancels, disposes and nulls that token.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using Player.Ui;
using belreren.Classes;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using belreren.Pages.Other;

namespace belreren.Pages.VideoPlayer
{
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {
        private sealed partial class DroppedPlaylistLoader
        {
            internal partial struct PlaylistLoadStateMachine : IAsyncStateMachine
            {
                /// <summary>
                /// State codes: 0 means suspended on the file load, 1 means suspended on the UI
                /// update, -2 means done; any other value starts from the top.
                /// </summary>
                public int State;
                public AsyncTaskMethodBuilder Builder;
                public DroppedPlaylistLoader Owner;
                /// <summary>
                /// Scope shared with the UI callback; it carries the loaded entries into
                /// ApplyLiveEntries and is released by setting it to null when the machine
                /// finishes.
                /// </summary>
                private LiveListUpdateScope Context;
                private TaskAwaiter<List<M3UEntry>> ListAwaiter;
                private TaskAwaiter Awaiter;

                /// <summary>
                /// Loads the playlist file named by the owner's Context.Title, pushes a non-empty
                /// result into the live list on the UI thread, then removes the wait page.
                /// </summary>
                void IAsyncStateMachine.MoveNext()
                {
                    var scope = Owner;
                    try
                    {
                        // State 1 means resuming after the UI update, so the load steps are
                        // skipped and only that awaiter's result is collected.
                        if (State != 1)
                        {
                            TaskAwaiter<List<M3UEntry>> listAwaiter;
                            if (State != 0)
                            {
                                // The scope is created once per run and holds the page owner, so
                                // ApplyLiveEntries can reach the player after the machine has
                                // returned to the caller.
                                Context = new LiveListUpdateScope { owner = scope };
                                listAwaiter = M3UFile.Instance
                                    .LoadFromFileAsync(scope.Context.Title, scope.Context.Player._magCancelToken.Token)
                                    .GetAwaiter();
                                // When the load is still pending, the awaiter is saved in a field
                                // and the machine returns; the builder calls MoveNext again with
                                // State 0 once the task completes.
                                if (!listAwaiter.IsCompleted)
                                {
                                    State = 0;
                                    ListAwaiter = listAwaiter;
                                    Builder.AwaitUnsafeOnCompleted(ref listAwaiter, ref this);
                                    return;
                                }
                            }
                            else
                            {
                                listAwaiter = ListAwaiter;
                                // The stored awaiter is cleared and State is set to -1 before
                                // GetResult, so a fault thrown here is reported from a consistent
                                // state.
                                ListAwaiter = default;
                                State = -1;
                            }

                            Context.entries = listAwaiter.GetResult();
                            // A null or empty list leaves the live list unchanged but still falls
                            // through to remove the wait page.
                            if (Context.entries != null && Context.entries.Count > 0)
                            {
                                var uiAwaiter = DispatcherHelper.RunAsyncOnUI(new Action(Context.ApplyLiveEntries)).GetAwaiter();
                                if (!uiAwaiter.IsCompleted)
                                {
                                    State = 1;
                                    Awaiter = uiAwaiter;
                                    Builder.AwaitUnsafeOnCompleted(ref uiAwaiter, ref this);
                                    return;
                                }

                                uiAwaiter.GetResult();
                            }
                        }
                        else
                        {
                            var uiAwaiter = Awaiter;
                            Awaiter = default;
                            State = -1;
                            uiAwaiter.GetResult();
                        }

                        // This is reached for both an empty and a non-empty result; an exception
                        // thrown by the load or the UI step jumps to the catch instead and leaves
                        // the wait page in place.
                        DispatcherHelper.InvokeOnUI(new Action(scope.RemoveWaitPage));
                    }
                    catch (Exception ex)
                    {
                        State = -2;
                        Context = null;
                        Builder.SetException(ex);
                        return;
                    }

                    State = -2;
                    Context = null;
                    Builder.SetResult();
                }

                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                    Builder.SetStateMachine(stateMachine);
                }
            }
        }

        private sealed class VodPlaylistContext
        {
            public PlaylistData Playlist;
            public VodCategoryLoadContext Loader;

            /// <summary>
            /// Puts the playlist's entries into the VOD collection and scrolls to the first one, or
            /// sets _modeVod to 1 when there is nothing usable, then closes the wait dialog and
            /// makes sure the playlist panel is shown.
            /// </summary>
            internal async Task RefreshVodAsync()
            {
                if (Playlist?.Entry != null && Playlist.Entry.Count > 0)
                {
                    // Only a concrete List<M3UEntry> is accepted; a non-empty Entry of any other
                    // list type is handled like an empty one.
                    var entries = Playlist.Entry as List<M3UEntry>;
                    if (entries != null)
                    {
                        // ReplaceRange takes the page's _magCancelToken, so a cancelled load can
                        // stop the replacement partway.
                        Loader.Player._vodCollectionEntry.ReplaceRange(entries, Loader.Player._magCancelToken.Token);
                        if (Loader.Player.VodTabItem.IsSelected)
                            Loader.Player.AnimationTabItem(Loader.Player.VodDataGrid);
                        Loader.Player.VodSourceCollectionView.Refresh();
                        // entries[0] is safe here because Count > 0 was checked above.
                        Loader.Player.VodDataGrid.ScrollIntoView(entries[0]);
                    }
                    else
                    {
                        Loader.Player._modeVod = 1;
                    }
                }
                else
                {
                    Loader.Player._modeVod = 1;
                }

                // This short yield happens on every path, so the dialog is torn down only after
                // the list work above has been queued.
                await Task.Delay(5);

                Loader.PleaseWait.IsArcsActive = false;
                Loader.Player.RemovePage();
                // The toggle runs only when the right panel is hidden, so calling it can never
                // close a panel that is already open.
                if (Loader.Player.RightPanel.Visibility != Visibility.Visible)
                    Loader.Player.ClickTogglePlaylist();
            }
        }

        private sealed class TrackSelectionScope
        {
            public string trackName;
            public LocalPlayer player;

            /// <summary>
            /// Used per menu item: it checks the item whose Header equals trackName and unchecks
            /// the rest, so exactly the matching entry ends up checked. The Header must be a string
            /// or null for the cast to succeed.
            /// </summary>
            internal void UpdateMenuChecked(object item)
            {
                if (item is MenuItem menuItem)
                    menuItem.IsChecked = (string)menuItem.Header == trackName;
            }

            internal void ApplyVideoTrack()
            {
                player._player.VideoTrack = trackName;
            }
        }

        private sealed class FavoritesExportContext
        {
            public List<MagChannel> channels;

            /// <summary>
            /// Writes the running index back into the source entry, then copies its title, URL,
            /// logo, id, genre and temp-link flag into a new MagChannel in the export list.
            /// </summary>
            internal void AddChannel(M3UEntry entry, int index)
            {
                entry.Index = index;
                channels.Add(new MagChannel
                {
                    name = entry.Title,
                    cmd = entry.Url,
                    logo = entry.LogoUrl,
                    id = entry.Id,
                    tv_genre_id = entry.GenreId,
                    use_http_tmp_link = entry.UseHttpTmpLink
                });
            }
        }

        private sealed class DownloadScope
        {
            public PleaseWait waitDialog;
            public DownloadSource source;

            /// <summary>
            /// Gets subtitle text either directly or by download, turns it into a file path,
            /// applies it on the UI thread when a path exists, and always closes the wait dialog at
            /// the end unless an exception is thrown first.
            /// </summary>
            internal async Task DownloadAndSaveAsync()
            {
                // With loadMode 1, url already holds a local file path and is used as-is; any
                // other mode downloads the text at url.
                var content = source.loadMode == 1
                    ? source.url
                    : await UpdateApplication.DownloadString(source.url, null);

                if (libmpv.Extensions.StringExtensions.Any(content))
                {
                    var subtitle = new SubtitleFileScope { Owner = this, SubtitlePath = null };

                    // Downloaded text is saved under the base directory with a "sub_" prefix; for
                    // example, name "en.srt" becomes BaseDirectory\sub_en.srt, and an existing
                    // file of that name is overwritten.
                    if (source.loadMode != 1)
                    {
                        subtitle.SubtitlePath = Path.Combine(MainWindow.BaseDirectory, "sub_" + source.name);
                        File.WriteAllText(subtitle.SubtitlePath, content);
                    }
                    else if (File.Exists(content))
                    {
                        subtitle.SubtitlePath = content;
                    }

                    if (libmpv.Extensions.StringExtensions.Any(subtitle.SubtitlePath))
                        DispatcherHelper.InvokeOnUI(new Action(subtitle.ApplySubtitle));
                }

                DispatcherHelper.InvokeOnUI(new Action(CloseWaitDialog));
            }

            /// <summary>
            /// Runs on the UI thread because it changes the dialog's animation and removes the page
            /// from the player.
            /// </summary>
            internal void CloseWaitDialog()
            {
                waitDialog.IsArcsActive = false;
                source.player.RemovePage();
            }
        }

        /// <summary>
        /// Builds the track menus on the UI thread through an async-void builder. Failures
        /// therefore go to the builder rather than back to a caller.
        /// </summary>
        [StructLayout(LayoutKind.Auto)]
        private struct LoadAllTracksStateMachine : IAsyncStateMachine
        {
            public int state;
            public AsyncVoidMethodBuilder builder;
            public LocalPlayer owner;
            private TaskAwaiter uiAwaiter;

            void IAsyncStateMachine.MoveNext()
            {
                try
                {
                    TaskAwaiter awaiter;
                    // Any state other than 0 is a fresh start; state 0 resumes after the UI call
                    // that was awaited.
                    if (state != 0)
                    {
                        awaiter = DispatcherHelper.RunAsyncOnUI(new Action(owner.LoadTrackMenus)).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            state = 0;
                            uiAwaiter = awaiter;
                            builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }
                    }
                    else
                    {
                        awaiter = uiAwaiter;
                        uiAwaiter = default;
                        state = -1;
                    }

                    awaiter.GetResult();
                }
                catch (Exception ex)
                {
                    state = -2;
                    builder.SetException(ex);
                    return;
                }

                state = -2;
                builder.SetResult();
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                builder.SetStateMachine(stateMachine);
            }
        }

        [StructLayout(LayoutKind.Auto)]
        private struct TeardownStateMachine : IAsyncStateMachine
        {
            public int state;
            public AsyncVoidMethodBuilder builder;
            public LocalPlayer owner;
            private TaskAwaiter delayAwaiter;

            /// <summary>
            /// Shuts the player page down once: it clears data, cancels work, stops timers and the
            /// player, resets the UI, saves the config, unhooks handlers, waits 100 ms, then
            /// returns the main window to its normal content.
            /// </summary>
            void IAsyncStateMachine.MoveNext()
            {
                var page = owner;
                try
                {
                    TaskAwaiter awaiter;
                    if (state != 0)
                    {
                        // _isReturn makes the teardown run once. A second call, including one made
                        // while the first is waiting on the delay, finishes at once.
                        if (page._isReturn)
                        {
                            state = -2;
                            builder.SetResult();
                            return;
                        }

                        // The flag is set before any cleanup, so a call made during the cleanup
                        // that follows already sees it.
                        page._isReturn = true;
                        page._liveDict?.Clear();
                        page._epgDictionary?.Clear();
                        page.ItemSubDownload.IsEnabled = false;
                        page.IsBuffering = false;
                        page.EpgNotification = null;
                        page.LogoImg.Visibility = Visibility.Collapsed;
                        page.LogoImg.Source = null;
                        page.ChannelListButton.IsChecked = false;

                        // Each token is cancelled before it is disposed, so pending operations see
                        // the cancellation. Setting the field to null lets later ?. uses skip it.
                        page._playCancelToken?.Cancel();
                        page._playCancelToken?.Dispose();
                        page._playCancelToken = null;
                        page._magCancelToken?.Cancel();
                        page._magCancelToken?.Dispose();
                        page._magCancelToken = null;
                        page._logoCancelToken?.Cancel();
                        page._logoCancelToken?.Dispose();
                        page._logoCancelToken = null;

                        page._clockTimer?.Stop();
                        page._contentUpdate?.Stop();
                        page._positionUpdate?.Stop();
                        page._mouseMoveTimer?.Stop();
                        page._streamInfoTimer?.Stop();

                        // The player is stopped before its handlers are removed and Quit is
                        // called, so a stop event can still reach the page handlers. The handlers
                        // are removed only when IsInstallEvent says they were attached.
                        if (page._player != null)
                        {
                            page._player.Stop();
                            if (page.IsInstallEvent)
                            {
                                page._player.MediaPaused -= page.PlayerOnMediaPaused;
                                page._player.MediaResumed -= page.PlayerOnMediaResumed;
                                page._player.MediaLoaded -= page.PlayerOnMediaLoaded;
                                page._player.MediaFinished -= page.PlayerOnMediaFinished;
                                page._player.MediaError -= page.PlayerOnMediaError;
                            }

                            page._player.Quit();
                        }

                        page.RecallEntry = null;
                        page.CurrentEntry = null;
                        page.RecRemaining.Visibility = Visibility.Collapsed;
                        page.TrackInfoClear();
                        page.ToggleIsPlaying = false;
                        page.VideoSlider.Value = 0d;
                        page.VideoSlider.Maximum = 100d;
                        page.MediaLoadedVisibility = Visibility.Collapsed;
                        page.MenuRecording.IsEnabled = false;
                        page.RecStart.IsChecked = false;
                        // These placeholders and the slider range of 0 to 100 return the transport
                        // controls to their empty look.
                        page.DurationTime = "--:--:--";
                        page.PositionTime = "--:--:--";
                        page.RepeatMode = default(RepeatModeKind);
                        page.CurrentEntry = null;

                        // The config is saved as part of teardown, whichever way the page is
                        // closed.
                        MainWindow.ConfigMng.SaveConfig();
                        MainWindow.Log.Write("exiting player.");

                        if (page.Videoview != null)
                        {
                            page.Videoview.VideoMouseWheel -= page.VideoviewOnVideoMouseWheel;
                            page.Videoview.VideoPreviewKeyDown -= page.PlayerPage_PreviewKeyDown;
                        }

                        // The grid and video handlers are removed so the page no longer receives
                        // clicks or keys once it is gone.
                        page.LiveDataGrid.PreviewMouseDoubleClick -= page.LiveDataGrid_PreviewMouseDoubleClick;
                        page.VodDataGrid.PreviewMouseDoubleClick -= page.VodDataGrid_PreviewMouseDoubleClick;
                        page.SeriesDataGrid.PreviewMouseDoubleClick -= page.SeriesDataGrid_PreviewMouseDoubleClick;
                        page.FavoriteDataGrid.PreviewMouseDoubleClick -= page.FavoriteDataGrid_PreviewMouseDoubleClick;
                        page.LiveDataGrid.PreviewKeyDown -= page.PlayerPage_PreviewKeyDown;
                        page.VodDataGrid.PreviewKeyDown -= page.PlayerPage_PreviewKeyDown;
                        page.SeriesDataGrid.PreviewKeyDown -= page.PlayerPage_PreviewKeyDown;
                        page.FavoriteDataGrid.PreviewKeyDown -= page.PlayerPage_PreviewKeyDown;
                        page._epgDictionary?.Clear();

                        // The 100 ms pause comes before the main window restores its content and
                        // removes this page, giving the player time after Quit.
                        awaiter = Task.Delay(100).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            state = 0;
                            delayAwaiter = awaiter;
                            builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }
                    }
                    else
                    {
                        awaiter = delayAwaiter;
                        delayAwaiter = default;
                        state = -1;
                    }

                    awaiter.GetResult();

                    // These run only after the delay; the screen saver is enabled again, the
                    // standard content is shown and the library page is refreshed.
                    MainWindow.EnableScreenSaver();
                    MainWindow.ShowContent();
                    MainWindow.SwitchState(MainWindow.ContentStateKind.Standard);
                    MainWindow.RemovePage();
                    LibraryPage.RefreshCurrentPage();
                }
                catch (Exception ex)
                {
                    state = -2;
                    builder.SetException(ex);
                    return;
                }

                state = -2;
                builder.SetResult();
            }

            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
            {
                builder.SetStateMachine(stateMachine);
            }
        }

        private sealed partial class LiveEntryLoader
        {
            public LocalPlayer owner;
            public IList items;
            public Visibility logoOnVisibility;
            public Visibility logoOffVisibility;
            public bool isForced;

            /// <summary>
            /// Runs on the UI thread. With isForced the live list is cleared first, otherwise the
            /// items are added after the existing ones. Each item must be an M3UEntry, because the
            /// foreach casts it.
            /// </summary>
            internal void AddLiveEntries()
            {
                if (isForced)
                    owner._liveCollectionEntry.Clear();

                foreach (M3UEntry entry in items)
                {
                    // The logo visibility is chosen per entry from the page's IsLogoEnabled at the
                    // moment of adding, using the two visibility values the caller supplied.
                    entry.LogoVisible = owner.IsLogoEnabled ? logoOnVisibility : logoOffVisibility;
                    owner._liveCollectionEntry.Add(entry);
                }

                // One Refresh after the whole loop, rather than one per item, rebuilds the
                // filtered view a single time.
                owner.LiveSourceCollectionView.Refresh();
            }

            [StructLayout(LayoutKind.Auto)]
            internal struct AddLiveEntriesStateMachine : IAsyncStateMachine
            {
                public int state;
                public AsyncTaskMethodBuilder builder;
                public LiveEntryLoader owner;
                private TaskAwaiter uiAwaiter;

                void IAsyncStateMachine.MoveNext()
                {
                    try
                    {
                        TaskAwaiter awaiter;
                        if (state != 0)
                        {
                            // Send is the Dispatcher's highest priority, so the list update runs
                            // ahead of other queued UI work.
                            awaiter = DispatcherHelper.RunAsyncOnUI(new Action(owner.AddLiveEntries), DispatcherPriority.Send).GetAwaiter();
                            if (!awaiter.IsCompleted)
                            {
                                state = 0;
                                uiAwaiter = awaiter;
                                builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            awaiter = uiAwaiter;
                            uiAwaiter = default;
                            state = -1;
                        }

                        awaiter.GetResult();
                    }
                    catch (Exception ex)
                    {
                        state = -2;
                        builder.SetException(ex);
                        return;
                    }

                    state = -2;
                    builder.SetResult();
                }

                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                    builder.SetStateMachine(stateMachine);
                }
            }
        }

        private sealed class MagGenreAdder
        {
            public int index;
            public MagGenre genre;
            public CategoryLoadContext context;

            /// <summary>
            /// Adds one genre as a folder-style row: it has no URL, uses the folder bitmap as its
            /// logo, takes its visibility from the context, and its Id is the genre id used when
            /// the folder is opened.
            /// </summary>
            internal void AddLiveEntry()
            {
                context.Owner._liveCollectionEntry.Add(new M3UEntry
                {
                    Index = index,
                    Title = genre.title,
                    Url = null,
                    LogoUrl = null,
                    LogoSize = context.Position,
                    Logo = context.Owner._fileFolderBitmapLogo,
                    LogoVisible = context.TargetVisibility,
                    Id = genre.id,
                    Series = null,
                    StreamType = null,
                    Description = null,
                    UseHttpTmpLink = 0,
                    UrlType = UrlTypeEnum.Live
                });
            }
        }

        private sealed class FavoriteEntryContext
        {
            public M3UEntry target;

            /// <summary>
            /// Matches by an exact, case-sensitive title comparison; MatchesTitleSecond applies the
            /// same test.
            /// </summary>
            internal bool MatchesTitleFirst(M3UEntry entry)
            {
                return entry.Title == target.Title;
            }

            internal bool MatchesTitleSecond(M3UEntry entry)
            {
                return entry.Title == target.Title;
            }
        }

        private sealed class LiveListUpdateScope
        {
            public List<M3UEntry> entries;
            public DroppedPlaylistLoader owner;

            /// <summary>
            /// Replaces the live list with the loaded entries, then disables the VOD tab and hides
            /// the back-to-category button, so the list shows a flat playlist without category
            /// navigation.
            /// </summary>
            internal void ApplyLiveEntries()
            {
                owner.Context.Player._liveCollectionEntry.ReplaceRange(entries, owner.Context.Player._magCancelToken.Token);
                owner.Context.Player.VodTabItem.IsEnabled = false;
                owner.Context.Player.BackLiveCategory.Visibility = Visibility.Collapsed;
                owner.Context.Player.LiveSourceCollectionView.Refresh();
            }
        }

        private sealed partial class SeriesLoadScope
        {
            public LocalPlayer owner;
            public PleaseWait waitDialog;
            public int mode;
            public string categoryId;
            public string seriesName;
            public string seriesId;
            public Func<M3UEntry, CancellationToken, Task> loadDelegate;

            /// <summary>
            /// Cancel handler for the series wait dialog. It sets _modeSeries to 1 and cancels the
            /// load and logo tokens, skipping any token that is null or already cancelled. It then
            /// closes the dialog on the UI thread.
            /// </summary>
            internal void OnCancelClick(object sender, RoutedEventArgs e)
            {
                owner._modeSeries = 1;

                if (owner._magCancelToken != null && !owner._magCancelToken.IsCancellationRequested)
                    owner._magCancelToken.Cancel();

                if (owner._logoCancelToken != null && !owner._logoCancelToken.IsCancellationRequested)
                    owner._logoCancelToken.Cancel();

                // CheckBeginInvokeOnUI is used because the click may arrive on the UI thread or
                // need dispatching; closing is deferred in either case.
                DispatcherHelper.CheckBeginInvokeOnUI(new Action(CloseAndRemove));
            }

            /// <summary>
            /// Stops the dialog's animation before the page is removed.
            /// </summary>
            internal void CloseAndRemove()
            {
                waitDialog.IsArcsActive = false;
                owner.RemovePage();
            }
        }
    }
}

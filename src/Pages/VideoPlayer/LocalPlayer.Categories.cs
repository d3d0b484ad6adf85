/*
 * Runs the LocalPlayer page's asynchronous work and moves each UI-touching step onto the UI thread
 * through DispatcherHelper. When media has loaded, the playback-start handler runs on the UI
 * thread, and only then is the position timer started and the tracks listed. An account request
 * either asks the portal for user/pass details or falls back to the cached AccountInfo, and it
 * turns the expiry into readable text. Category lists and playlists are loaded in the background,
 * each result is added on the UI thread, and a final UI step applies the series snapshot or closes
 * the wait page. Favorites are exported to a JSON file, and key presses are handled again after a
 * short delay.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using libmpv;
using libmpv.Extensions;
using belreren.Classes;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream;
using belreren.M3U.Xtream.Entities;
using belreren.Pages.Other;

namespace belreren.Pages.VideoPlayer;

public partial class LocalPlayer : Page, INotifyPropertyChanged
{
    private partial struct FavoriteToggleStateMachine : IAsyncStateMachine
    {
        /// <summary>
        /// Part of the IAsyncStateMachine contract: it hands the given machine instance to the
        /// builder. The same forwarding appears in every state machine below.
        /// </summary>
        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine c)
        {
            Builder.SetStateMachine(c);
        }
    }

    /// <summary>
    /// Async-void machine: an exception passed to SetException is raised on the captured
    /// synchronization context instead of being returned to a caller. State -1 means running or not
    /// yet started, 0 means suspended on the UI task, and -2 means finished.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct MediaLoadedState : IAsyncStateMachine
    {
        public int state;

        public AsyncVoidMethodBuilder builder;

        public LocalPlayer player;

        private TaskAwaiter awaiter;

        void IAsyncStateMachine.MoveNext()
        {
            // Copies state and player into locals, so each MoveNext call works from one snapshot
            // whether it is the first entry or a resumption.
            int num = state;
            LocalPlayer localPlayer = player;
            try
            {
                TaskAwaiter startAwaiter;
                if (num != 0)
                {
                    // First entry: queues HandlePlaybackStarted on the UI thread. If that task is
                    // still pending, the awaiter is stored in a field so the resumed call can read
                    // its outcome.
                    startAwaiter = DispatcherHelper.RunAsyncOnUI(localPlayer.HandlePlaybackStarted).GetAwaiter();
                    if (!startAwaiter.IsCompleted)
                    {
                        state = 0;
                        awaiter = startAwaiter;
                        // Registers this machine to run MoveNext again when the UI task finishes,
                        // then returns, which yields the thread.
                        builder.AwaitUnsafeOnCompleted(ref startAwaiter, ref this);
                        return;
                    }
                }
                else
                {
                    // Resumption path: takes back the stored awaiter, clears the field so the
                    // finished task is no longer referenced, and marks the machine as running
                    // again.
                    startAwaiter = awaiter;
                    awaiter = default(TaskAwaiter);
                    state = -1;
                }
                // Rethrows any failure from HandlePlaybackStarted, so the timer start and the
                // track loading below are skipped when the handler throws.
                startAwaiter.GetResult();
                // The null-conditional call means a page with no position timer still goes on to
                // load tracks.
                localPlayer._positionUpdate?.Start();
                localPlayer.LoadAllTracks();
            }
            catch (Exception exception)
            {
                state = -2;
                builder.SetException(exception);
                return;
            }
            state = -2;
            builder.SetResult();
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine c)
        {
            builder.SetStateMachine(c);
        }
    }

    /// <summary>
    /// Task-returning machine that fills NotificationMessage with account details. IsUserInfoOpen
    /// acts as a re-entry guard: a call made while it is true does nothing and completes at once.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct UserInfoStateMachine : IAsyncStateMachine
    {
        public int state;

        public AsyncTaskMethodBuilder builder;

        public LocalPlayer player;

        private TaskAwaiter<MagUserInfo> userInfoAwaiter;

        void IAsyncStateMachine.MoveNext()
        {
            int num = state;
            LocalPlayer localPlayer = player;
            try
            {
                TaskAwaiter<MagUserInfo> awaiter = default(TaskAwaiter<MagUserInfo>);
                // Set when the awaiter holds a finished portal request, either because execution
                // resumed here or because the request completed synchronously. Both cases share
                // the result handling below.
                bool hasUserInfo = false;
                if (num == 0)
                {
                    awaiter = userInfoAwaiter;
                    userInfoAwaiter = default(TaskAwaiter<MagUserInfo>);
                    state = -1;
                    hasUserInfo = true;
                }
                else if (!localPlayer.IsUserInfoOpen)
                {
                    localPlayer.IsUserInfoOpen = true;
                    // The portal is queried only when the current URL is non-empty and does not
                    // contain "play_token=". Any other URL goes straight to the cached
                    // AccountInfo.
                    if (localPlayer._player.CurrentUrl.Any() && localPlayer._player.CurrentUrl.FastIndexOfString("play_token=") == -1)
                    {
                        awaiter = PortalClient.GetInstance().LoadUserPassInfoAsync(localPlayer._player.CurrentUrl, default(CancellationToken)).GetAwaiter();
                        if (!awaiter.IsCompleted)
                        {
                            state = 0;
                            userInfoAwaiter = awaiter;
                            builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }
                        hasUserInfo = true;
                    }
                    else
                    {
                        // The fallback path clears the guard itself, because the hasUserInfo block
                        // below is skipped on this path.
                        ShowAccountInfo(localPlayer);
                        localPlayer.IsUserInfoOpen = false;
                    }
                }
                if (hasUserInfo)
                {
                    MagUserInfo result = awaiter.GetResult();
                    if (result != null)
                    {
                        // A numeric exp_date is read as a Unix timestamp. For example, "0" parses
                        // to 0 and takes the cached expiry if AccountInfo has one, or "Unlimited"
                        // if not. A positive value is converted to text. A non-numeric value
                        // always becomes "Unlimited".
                        if (result.exp_date.IsDigit())
                        {
                            long num3 = result.exp_date.ParseLong();
                            if (num3 > 0)
                            {
                                result.exp_date = num3.ParseUnixTimestampToString();
                            }
                            else
                            {
                                result.exp_date = ((localPlayer.AccountInfo != null && localPlayer.AccountInfo.exp_date.Any()) ? localPlayer.AccountInfo.exp_date : "Unlimited");
                            }
                        }
                        else
                        {
                            result.exp_date = "Unlimited";
                        }
                        // Shows four lines: status, expiry, maximum connections and active
                        // connections.
                        localPlayer.NotificationMessage = "Status: " + result.status + "\nExpires: " + result.exp_date + "\nMax connections: " + result.max_connections + "\nActive connections: " + result.active_cons;
                    }
                    else
                    {
                        // A null portal result falls back to whatever the cached AccountInfo can
                        // show.
                        ShowAccountInfo(localPlayer);
                    }
                    localPlayer.IsUserInfoOpen = false;
                }
            }
            catch (Exception exception)
            {
                state = -2;
                builder.SetException(exception);
                return;
            }
            state = -2;
            builder.SetResult();
        }

        /// <summary>
        /// Leaves NotificationMessage unchanged when there is no cached AccountInfo or its exp_date
        /// is empty. When ReloadAccountButton is visible, only the expiry line is shown. Otherwise
        /// the same four lines as the portal path are shown.
        /// </summary>
        private static void ShowAccountInfo(LocalPlayer localPlayer)
        {
            if (localPlayer.AccountInfo != null && localPlayer.AccountInfo.exp_date.Any())
            {
                string notificationMessage = ((localPlayer.ReloadAccountButton.Visibility != Visibility.Visible) ? ("Status: " + localPlayer.AccountInfo.status + "\nExpires: " + localPlayer.AccountInfo.exp_date + "\nMax connections: " + localPlayer.AccountInfo.max_connections + "\nActive connections: " + localPlayer.AccountInfo.active_cons) : ("Expires: " + localPlayer.AccountInfo.exp_date));
                localPlayer.NotificationMessage = notificationMessage;
            }
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine c)
        {
            builder.SetStateMachine(c);
        }
    }

    private sealed partial class ChannelClosure
    {
        public int state;

        public MagChannel channel;

        public ChannelHolder holder;
    }

    /// <summary>
    /// Shared context for loading series categories. It holds the player, the raw category list and
    /// the logo settings used while adding entries. StartLoadingCategories walks the list, and each
    /// item goes through LoadXtreamCategory or LoadMagCategory. ApplySeriesCategory runs once at
    /// the end.
    /// </summary>
    private sealed class SeriesCategoryLoader
    {
        public LocalPlayer player;

        /// <summary>
        /// Non-generic list. Its items are treated as XtreamCategory or MagCategory according to
        /// the player's AccountType when the loop starts.
        /// </summary>
        public IList entries;

        public double logoSize;

        public Visibility logoVisibility;

        [AsyncStateMachine(typeof(CategoryLoopState))]
        internal Task StartLoadingCategories()
        {
            // Start runs MoveNext synchronously up to the first await that is not yet complete.
            // The returned task completes only after the loop and ApplySeriesCategory have
            // finished.
            CategoryLoopState stateMachine = default(CategoryLoopState);
            stateMachine.builder = AsyncTaskMethodBuilder.Create();
            stateMachine.owner = this;
            stateMachine.state = -1;
            stateMachine.builder.Start(ref stateMachine);
            return stateMachine.builder.Task;
        }

        [AsyncStateMachine(typeof(XtreamCategoryDispatchState))]
        internal Task LoadXtreamCategory(XtreamCategory category, int index)
        {
            XtreamCategoryDispatchState stateMachine = default(XtreamCategoryDispatchState);
            stateMachine.builder = AsyncTaskMethodBuilder.Create();
            stateMachine.owner = this;
            stateMachine.category = category;
            stateMachine.index = index;
            stateMachine.state = -1;
            stateMachine.builder.Start(ref stateMachine);
            return stateMachine.builder.Task;
        }

        [AsyncStateMachine(typeof(MagCategoryDispatchState))]
        internal Task LoadMagCategory(MagCategory category, int index)
        {
            MagCategoryDispatchState stateMachine = default(MagCategoryDispatchState);
            stateMachine.builder = AsyncTaskMethodBuilder.Create();
            stateMachine.owner = this;
            stateMachine.category = category;
            stateMachine.index = index;
            stateMachine.state = -1;
            stateMachine.builder.Start(ref stateMachine);
            return stateMachine.builder.Task;
        }

        internal void ApplySeriesCategory()
        {
            // Takes a copy of _seriesCollectionEntry, so later changes to that collection do not
            // alter _seriesCategory. An empty collection gives a fresh empty list rather than
            // null.
            player._seriesCategory = ((player._seriesCollectionEntry.Count > 0) ? new List<M3UEntry>(player._seriesCollectionEntry) : new List<M3UEntry>());
            // Enables the back button only after the snapshot exists, so the button always has a
            // list to return to.
            player.BackSeriesCategory.IsEnabled = true;
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct CategoryLoopState : IAsyncStateMachine
        {
            public int state;

            public AsyncTaskMethodBuilder builder;

            public SeriesCategoryLoader owner;

            private TaskAwaiter awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int num = state;
                SeriesCategoryLoader loader = owner;
                try
                {
                    TaskAwaiter loopAwaiter;
                    // States 0 and 1 both resume here. Either loop's awaiter is a plain
                    // TaskAwaiter, and only its outcome is read below.
                    if (num == 0 || num == 1)
                    {
                        loopAwaiter = awaiter;
                        awaiter = default(TaskAwaiter);
                        state = -1;
                    }
                    else if (loader.player.AccountType == PortalType.UserPass)
                    {
                        // Accounts of type PortalType.UserPass load XtreamCategory items. Every
                        // other account type takes the MagCategory branch.
                        loopAwaiter = loader.entries.ForEachAsync<XtreamCategory>(loader.LoadXtreamCategory, 1, default(CancellationToken)).GetAwaiter();
                        if (!loopAwaiter.IsCompleted)
                        {
                            state = 0;
                            awaiter = loopAwaiter;
                            builder.AwaitUnsafeOnCompleted(ref loopAwaiter, ref this);
                            return;
                        }
                    }
                    else
                    {
                        loopAwaiter = loader.entries.ForEachAsync<MagCategory>(loader.LoadMagCategory, 1, default(CancellationToken)).GetAwaiter();
                        if (!loopAwaiter.IsCompleted)
                        {
                            state = 1;
                            awaiter = loopAwaiter;
                            builder.AwaitUnsafeOnCompleted(ref loopAwaiter, ref this);
                            return;
                        }
                    }
                    // Rethrows a failure from the loop. In that case ApplySeriesCategory does not
                    // run and the back button stays as it was.
                    loopAwaiter.GetResult();
                    // Runs on the UI thread after every category has been handled, because it
                    // touches the page's collections and button.
                    DispatcherHelper.InvokeOnUI(loader.ApplySeriesCategory);
                }
                catch (Exception exception)
                {
                    state = -2;
                    builder.SetException(exception);
                    return;
                }
                state = -2;
                builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine c)
            {
                builder.SetStateMachine(c);
            }
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct XtreamCategoryDispatchState : IAsyncStateMachine
        {
            public int state;

            public AsyncTaskMethodBuilder builder;

            public SeriesCategoryLoader owner;

            public int index;

            public XtreamCategory category;

            private TaskAwaiter awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int num = state;
                SeriesCategoryLoader loader = owner;
                try
                {
                    TaskAwaiter addAwaiter;
                    if (num != 0)
                    {
                        // A new adder is created for each category and its AddEntry runs on the UI
                        // thread at DispatcherPriority.Send, the highest dispatcher priority. The
                        // task returned to the loop completes only after that UI call has
                        // finished.
                        addAwaiter = DispatcherHelper.RunAsyncOnUI(new SeriesCategoryAdder
                        {
                            Owner = loader,
                            Index = index,
                            Category = category
                        }.AddEntry, DispatcherPriority.Send).GetAwaiter();
                        if (!addAwaiter.IsCompleted)
                        {
                            state = 0;
                            awaiter = addAwaiter;
                            builder.AwaitUnsafeOnCompleted(ref addAwaiter, ref this);
                            return;
                        }
                    }
                    else
                    {
                        addAwaiter = awaiter;
                        awaiter = default(TaskAwaiter);
                        state = -1;
                    }
                    // Passes any exception thrown by AddEntry on the UI thread back into this
                    // task, and from there to the loop.
                    addAwaiter.GetResult();
                }
                catch (Exception exception)
                {
                    state = -2;
                    builder.SetException(exception);
                    return;
                }
                state = -2;
                builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine c)
            {
                builder.SetStateMachine(c);
            }
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct MagCategoryDispatchState : IAsyncStateMachine
        {
            public int state;

            public AsyncTaskMethodBuilder builder;

            public SeriesCategoryLoader owner;

            public int index;

            public MagCategory category;

            private TaskAwaiter awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int num = state;
                SeriesCategoryLoader loader = owner;
                try
                {
                    TaskAwaiter addAwaiter;
                    if (num != 0)
                    {
                        // Same flow as the Xtream dispatch, but a MagCategoryAdder builds the
                        // entry.
                        addAwaiter = DispatcherHelper.RunAsyncOnUI(new MagCategoryAdder
                        {
                            Owner = loader,
                            Index = index,
                            Category = category
                        }.AddEntry, DispatcherPriority.Send).GetAwaiter();
                        if (!addAwaiter.IsCompleted)
                        {
                            state = 0;
                            awaiter = addAwaiter;
                            builder.AwaitUnsafeOnCompleted(ref addAwaiter, ref this);
                            return;
                        }
                    }
                    else
                    {
                        addAwaiter = awaiter;
                        awaiter = default(TaskAwaiter);
                        state = -1;
                    }
                    addAwaiter.GetResult();
                }
                catch (Exception exception)
                {
                    state = -2;
                    builder.SetException(exception);
                    return;
                }
                state = -2;
                builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine c)
            {
                builder.SetStateMachine(c);
            }
        }
    }

    /// <summary>
    /// Binds a particular element to an event handler, so that when the event fires, FinishedRemove
    /// receives that element. The sender and event arguments are ignored.
    /// </summary>
    private sealed class FinishedRemoveClosure
    {
        public LocalPlayer player;

        public FrameworkElement element;

        internal void OnFinishedRemove(object sender, EventArgs e)
        {
            player.FinishedRemove(element);
        }
    }

    private sealed class FavoriteContext
    {
        public M3UEntry entry;

        /// <summary>
        /// Predicate that matches entries by exact, case-sensitive title equality. Two entries with
        /// different URLs but the same title count as a match.
        /// </summary>
        internal bool MatchesTitle(M3UEntry candidate)
        {
            return candidate.Title == entry.Title;
        }
    }

    private sealed class AudioTrackClosure
    {
        public string selectedTrack;

        public LocalPlayer player;

        /// <summary>
        /// Adds one menu item per track, using Key as the visible label. A track with an empty Key
        /// is skipped.
        /// </summary>
        internal void AddAudioTrackMenuItem(KeyValuePair<string, string> track)
        {
            if (track.Key.Any())
            {
                MenuItem menuItem = new MenuItem
                {
                    Header = track.Key
                };
                // The item is checked when the track's Value equals the selected track id, so at
                // most the tracks with that Value appear selected.
                if (selectedTrack == track.Value)
                {
                    menuItem.IsChecked = true;
                }
                // Every item shares one click handler. The handler tells the tracks apart by the
                // clicked item.
                menuItem.Click += player.AudioTrack_Click;
                player.AudioTrackMenu.Items.Add(menuItem);
            }
        }
    }

    private sealed class EpgItemClosure
    {
        public M3UEntry entry;

        public LocalPlayer player;

        /// <summary>
        /// EPG rows are matched to the entry by exact equality of their name with the entry's
        /// Title.
        /// </summary>
        internal bool MatchesEpgName(MagEpgDataTableItem item)
        {
            return item.name == entry.Title;
        }

        internal void AddEpgItem(XtreamEpgItems epgItem)
        {
            // Decodes the description from Base64 when it is valid Base64 and keeps only its first
            // line. For example, a decoded "News\nWeather" becomes "News". Text that does not
            // decode is left as it is.
            if (epgItem.description.TryGetFromBase64String(out var description))
            {
                int lineEnd = description.FastIndexOfString("\n");
                if (lineEnd != -1)
                {
                    description = description.UnsafeSubstring(0, lineEnd);
                }
                epgItem.description = description;
            }
            if (epgItem.title.TryGetFromBase64String(out var title))
            {
                epgItem.title = title;
            }
            // When end is empty, stop is used, so time_to below always has a value if stop has
            // one.
            if (epgItem.end.IsNullOrEmpty())
            {
                epgItem.end = epgItem.stop;
            }
            // Converts the Xtream item into the MagEpgItem shape shown in the list. Unix start and
            // stop timestamps become the time values t_time and t_time_to, while the raw start and
            // end strings are kept.
            player.EpgListItems.Add(new MagEpgItem
            {
                name = epgItem.title,
                descr = epgItem.description,
                start_timestamp = epgItem.start_timestamp,
                stop_timestamp = epgItem.stop_timestamp,
                t_time = epgItem.start_timestamp.FromUnixTimestamp(),
                t_time_to = epgItem.stop_timestamp.FromUnixTimestamp(),
                time = epgItem.start,
                time_to = epgItem.end
            });
        }
    }

    /// <summary>
    /// Context for loading a playlist behind a PleaseWait page. A loadMode of 1 reads url as a
    /// local file, and any other value downloads it. The cancel handler and the load share the
    /// player's _magCancelToken.
    /// </summary>
    private sealed class DownloadSource
    {
        public LocalPlayer player;

        public int loadMode;

        public string url;

        public string name;

        public PleaseWait waitPage;

        public int index;

        public string title;

        public double logoSize;

        public Visibility logoVisible;

        /// <summary>
        /// Requests cancellation only once, then hides the wait page on the UI thread whether or
        /// not a load is still running.
        /// </summary>
        internal void OnCancelClicked(object sender, RoutedEventArgs e)
        {
            if (player._magCancelToken != null && !player._magCancelToken.IsCancellationRequested)
            {
                player._magCancelToken.Cancel();
            }
            DispatcherHelper.CheckBeginInvokeOnUI(HideWaitPage);
        }

        /// <summary>
        /// Stops the wait page's animation before removing the page from the player.
        /// </summary>
        internal void HideWaitPage()
        {
            waitPage.IsArcsActive = false;
            player.RemovePage();
        }

        [AsyncStateMachine(typeof(PlaylistLoadState))]
        internal Task LoadPlaylistAsync()
        {
            PlaylistLoadState stateMachine = default(PlaylistLoadState);
            stateMachine.builder = AsyncTaskMethodBuilder.Create();
            stateMachine.owner = this;
            stateMachine.state = -1;
            stateMachine.builder.Start(ref stateMachine);
            return stateMachine.builder.Task;
        }

        internal void ClosePage()
        {
            waitPage.IsArcsActive = false;
            player.RemovePage();
        }

        /// <summary>
        /// Adds one live entry built from this context's index, title and url. The entry uses the
        /// player's folder bitmap as its logo, has no id, series or description, and is marked
        /// UrlTypeEnum.Live.
        /// </summary>
        internal void AddLiveChannel()
        {
            player._liveCollectionEntry.Add(new M3UEntry
            {
                Index = index,
                Title = title,
                Url = url,
                LogoUrl = null,
                LogoSize = logoSize,
                Logo = player._fileFolderBitmapLogo,
                LogoVisible = logoVisible,
                Id = null,
                Series = null,
                StreamType = null,
                Description = null,
                GenreId = null,
                UseHttpTmpLink = 0,
                UrlType = UrlTypeEnum.Live
            });
        }

        [StructLayout(LayoutKind.Auto)]
        internal struct PlaylistLoadState : IAsyncStateMachine
        {
            public int state;

            public AsyncTaskMethodBuilder builder;

            public DownloadSource owner;

            /// <summary>
            /// A new LiveListReplacer is created for each run. It receives the loaded entries and
            /// applies them on the UI thread.
            /// </summary>
            private LiveListReplacer context;

            private TaskAwaiter<List<M3UEntry>> listAwaiter;

            private TaskAwaiter awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int num = state;
                DownloadSource source = owner;
                try
                {
                    // State 2 means the machine is resuming after the UI update. Every other state
                    // either starts a load or resumes after one.
                    if (num != 2)
                    {
                        TaskAwaiter<List<M3UEntry>> loadAwaiter;
                        if (num == 0 || num == 1)
                        {
                            loadAwaiter = listAwaiter;
                            listAwaiter = default(TaskAwaiter<List<M3UEntry>>);
                            state = -1;
                        }
                        else
                        {
                            context = new LiveListReplacer();
                            context.Owner = source;
                            if (source.loadMode == 1)
                            {
                                // Reads the file at url. The token lets OnCancelClicked stop the
                                // load.
                                loadAwaiter = M3UFile.Instance.LoadFromFileAsync(source.url, source.player._magCancelToken.Token).GetAwaiter();
                                if (!loadAwaiter.IsCompleted)
                                {
                                    state = 0;
                                    listAwaiter = loadAwaiter;
                                    builder.AwaitUnsafeOnCompleted(ref loadAwaiter, ref this);
                                    return;
                                }
                            }
                            else
                            {
                                // Downloads the playlist from url, sending the player's
                                // _stbUserAgent as the user agent.
                                loadAwaiter = M3UFile.Instance.LoadFromUrlAsync(source.url, source.player._stbUserAgent, source.player._magCancelToken.Token).GetAwaiter();
                                if (!loadAwaiter.IsCompleted)
                                {
                                    state = 1;
                                    listAwaiter = loadAwaiter;
                                    builder.AwaitUnsafeOnCompleted(ref loadAwaiter, ref this);
                                    return;
                                }
                            }
                        }
                        context.Entries = loadAwaiter.GetResult();
                        // A null or empty result leaves the current live list untouched, but the
                        // wait page is still closed below.
                        if (context.Entries != null && context.Entries.Count > 0)
                        {
                            // Replaces the live list on the UI thread and suspends in state 2
                            // until that has finished.
                            TaskAwaiter uiAwaiter = DispatcherHelper.RunAsyncOnUI(context.ApplyLiveList).GetAwaiter();
                            if (!uiAwaiter.IsCompleted)
                            {
                                state = 2;
                                awaiter = uiAwaiter;
                                builder.AwaitUnsafeOnCompleted(ref uiAwaiter, ref this);
                                return;
                            }
                            uiAwaiter.GetResult();
                        }
                    }
                    else
                    {
                        TaskAwaiter uiAwaiter = awaiter;
                        awaiter = default(TaskAwaiter);
                        state = -1;
                        uiAwaiter.GetResult();
                    }
                    // Closes the wait page after a successful run, including when the list is
                    // empty. If the load or the UI step throws, this line is skipped and the
                    // exception goes to the task.
                    DispatcherHelper.InvokeOnUI(source.ClosePage);
                }
                catch (Exception exception)
                {
                    state = -2;
                    // Drops the replacer and the entry list it holds once the machine has
                    // finished, whether it failed or succeeded.
                    context = null;
                    builder.SetException(exception);
                    return;
                }
                state = -2;
                context = null;
                builder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine c)
            {
                builder.SetStateMachine(c);
            }
        }
    }

    /// <summary>
    /// Async-void export of the favorites. Nothing is written when there are no favorites or when
    /// FavoriteName yields no usable file name.
    /// </summary>
    [StructLayout(LayoutKind.Auto)]
    private struct DropInitiatedState : IAsyncStateMachine
    {
        public int state;

        public AsyncVoidMethodBuilder builder;

        public LocalPlayer player;

        private TaskAwaiter awaiter;

        void IAsyncStateMachine.MoveNext()
        {
            int num = state;
            LocalPlayer localPlayer = player;
            try
            {
                if (num == 0)
                {
                    TaskAwaiter writeAwaiter = awaiter;
                    awaiter = default(TaskAwaiter);
                    state = -1;
                    writeAwaiter.GetResult();
                }
                else if (localPlayer._favoriteCollectionEntry.Count > 0)
                {
                    // Turns FavoriteName into a file name, with '_' given as the replacement
                    // character. The result is written as Favorites/<name>.json, for example
                    // Favorites/Sports.json for "Sports".
                    string safeFileName = localPlayer.FavoriteName.GetSafeFileName('_');
                    if (!safeFileName.IsNullOrEmpty())
                    {
                        FavoritesExportContext exportContext = new FavoritesExportContext();
                        // The list is created at the favorites' count, which is its final size,
                        // because AddChannel fills it with one MagChannel per favorite.
                        exportContext.channels = new List<MagChannel>(localPlayer._favoriteCollectionEntry.Count);
                        localPlayer._favoriteCollectionEntry.ForEachEnumerable(exportContext.AddChannel, 1, default(CancellationToken));
                        TaskAwaiter writeAwaiter = Database.WriteFavoritesToFileAsync(Path.Combine("Favorites", safeFileName + ".json"), exportContext.channels).GetAwaiter();
                        if (!writeAwaiter.IsCompleted)
                        {
                            state = 0;
                            awaiter = writeAwaiter;
                            builder.AwaitUnsafeOnCompleted(ref writeAwaiter, ref this);
                            return;
                        }
                        writeAwaiter.GetResult();
                    }
                }
            }
            catch (Exception exception)
            {
                state = -2;
                builder.SetException(exception);
                return;
            }
            state = -2;
            builder.SetResult();
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine c)
        {
            builder.SetStateMachine(c);
        }
    }

    [StructLayout(LayoutKind.Auto)]
    private partial struct KeyDownStateMachine : IAsyncStateMachine
    {
        /// <summary>
        /// Async-void machine that defers key handling. It keeps the original sender and
        /// KeyEventArgs so the handler receives exactly what the event delivered.
        /// </summary>
        public int State;

        public AsyncVoidMethodBuilder Builder;

        public LocalPlayer Player;

        public KeyEventArgs KeyArgs;

        public object Sender;

        private TaskAwaiter awaiter;

        void IAsyncStateMachine.MoveNext()
        {
            try
            {
                TaskAwaiter taskAwaiter;
                if (State != 0)
                {
                    // The 1 ms delay makes MoveNext return first. PlayerPage_PreviewKeyDown then
                    // runs on a later turn, after the current input event has been dispatched.
                    taskAwaiter = Task.Delay(1).GetAwaiter();
                    if (!taskAwaiter.IsCompleted)
                    {
                        State = 0;
                        awaiter = taskAwaiter;
                        Builder.AwaitUnsafeOnCompleted(ref taskAwaiter, ref this);
                        return;
                    }
                }
                else
                {
                    taskAwaiter = awaiter;
                    awaiter = default(TaskAwaiter);
                    State = -1;
                }
                taskAwaiter.GetResult();
                // Called with the stored arguments after the delay. Any exception it throws is
                // passed to the async-void builder.
                Player.PlayerPage_PreviewKeyDown(Sender, KeyArgs);
            }
            catch (Exception exception)
            {
                State = -2;
                Builder.SetException(exception);
                return;
            }
            State = -2;
            Builder.SetResult();
        }

        [DebuggerHidden]
        void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine c)
        {
            Builder.SetStateMachine(c);
        }
    }
}

/*
 * Runs the player page's asynchronous workflows as explicit IAsyncStateMachine structs. Small
 * helper classes carry captured values (owner page, entry, sizes, visibilities), so their instance
 * methods can be dispatched to the UI thread or passed as ForEach callbacks. The workflows are:
 * recovering from an mpv error with repeat handling, loading a channel's EPG for today and the
 * three days before, adding portal channels to the live list, refreshing that list, and toggling
 * favourites with a save to disk. Each machine parks its pending awaiter in an Awaiter field while
 * suspended, stores a non-negative State naming the await it stopped at, and sets State to -2 once
 * finished. Steps that touch LocalPlayer collections and WPF controls either run through
 * DispatcherHelper.RunAsyncOnUI or run in the machine's own continuation.
 */
#pragma warning disable CS1591, BRSG002, BRSG012, BRSG013

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using libmpv.Extensions;
using libmpv.Player;
using libmpv.Player.AudioDevice;
using belreren.Extensions;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;

namespace belreren.Pages.VideoPlayer
{
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {
        private partial struct MediaErrorState : IAsyncStateMachine
        {
            /// <summary>
            /// Position in the machine: -1 before and while running, 0 after ShowErrorAndReset, 1
            /// and 3 after the repeat delays, 2 and 4 after the replay calls, -2 once finished.
            /// </summary>
            public int State;
            public AsyncVoidMethodBuilder Builder;
            public LocalPlayer Owner;
            public MpvErrorEventArgs ErrorArgs;
            /// <summary>
            /// Holds the owner and error arguments so that its parameterless methods can be handed
            /// to the UI dispatcher; it is set to null on both exits.
            /// </summary>
            private MediaErrorActions Actions;
            /// <summary>
            /// Awaiter parked while suspended; it is reset to default on resume so the field holds
            /// nothing between steps.
            /// </summary>
            private TaskAwaiter Awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int num = State;
                LocalPlayer localPlayer = Owner;
                try
                {
                    TaskAwaiter awaiter;
                    int next;
                    // First entry: the actions object is built, then the code either shows the
                    // error or goes straight to the repeat logic.
                    if (num < 0)
                    {
                        Actions = new MediaErrorActions();
                        Actions.Owner = Owner;
                        Actions.ErrorArgs = ErrorArgs;
                        // While a URL is still being opened, the error message, log line and
                        // player reset are skipped, and only the repeat mode decides what happens
                        // next.
                        if (!localPlayer.IsOpeningUrl)
                        {
                            // Position updates are stopped before the reset; the null-conditional
                            // leaves a missing timer alone.
                            localPlayer._positionUpdate?.Stop();
                            awaiter = DispatcherHelper.RunAsyncOnUI(Actions.ShowErrorAndReset).GetAwaiter();
                            next = 0;
                        }
                        else
                        {
                            next = StartRepeat(localPlayer, out awaiter);
                        }
                    }
                    else
                    {
                        // Resuming after a suspension: the parked awaiter is taken back and the
                        // machine is marked as running before the stored step continues.
                        awaiter = Awaiter;
                        Awaiter = default(TaskAwaiter);
                        State = -1;
                        next = num;
                    }

                    // Each pass finishes one await and picks the next. The guard runs before
                    // IsCompleted, so a -1 returned with a default awaiter from StartRepeat ends
                    // the loop without that awaiter ever being touched.
                    while (next >= 0)
                    {
                        // Not finished yet: the step and awaiter are recorded and this machine is
                        // registered as the continuation; MoveNext runs again later with State set
                        // to that step.
                        if (!awaiter.IsCompleted)
                        {
                            State = next;
                            Awaiter = awaiter;
                            Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                            return;
                        }

                        // Rethrows any exception from the awaited task so that it reaches the
                        // catch below.
                        awaiter.GetResult();
                        // Example for RepeatAll after an error: step 0 calls StartRepeat, which
                        // returns 3 with the delay; step 3 runs PlayRepeatAll and moves to 4; step
                        // 4 falls to default and ends. RepeatOne goes 0, 1, 2 the same way.
                        switch (next)
                        {
                            case 0:
                                next = StartRepeat(localPlayer, out awaiter);
                                break;
                            case 1:
                                awaiter = DispatcherHelper.RunAsyncOnUI(Actions.PlayRepeatOne).GetAwaiter();
                                next = 2;
                                break;
                            case 3:
                                awaiter = DispatcherHelper.RunAsyncOnUI(Actions.PlayRepeatAll).GetAwaiter();
                                next = 4;
                                break;
                            default:
                                next = -1;
                                break;
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The void builder has no task for a caller to observe, so it raises the
                    // exception on the captured synchronization context or on the thread pool.
                    State = -2;
                    Actions = null;
                    Builder.SetException(ex);
                    return;
                }

                // Normal completion: the actions object is dropped before completion is signalled.
                State = -2;
                Actions = null;
                Builder.SetResult();
            }

            /// <summary>
            /// Maps the repeat mode to the next step. RepeatOne with a current entry gives step 1,
            /// RepeatAll gives 3, and anything else gives -1 with a default awaiter, which the
            /// caller's loop treats as done.
            /// </summary>
            private static int StartRepeat(LocalPlayer localPlayer, out TaskAwaiter awaiter)
            {
                awaiter = default(TaskAwaiter);
                switch (localPlayer.RepeatMode)
                {
                    case RepeatModeKind.RepeatOne:
                        // Without a current entry there is nothing to replay, so RepeatOne ends
                        // here without a delay.
                        if (localPlayer.CurrentEntry == null)
                        {
                            return -1;
                        }

                        // Both repeat modes wait 500 ms before their replay call is dispatched.
                        awaiter = Task.Delay(500).GetAwaiter();
                        return 1;
                    case RepeatModeKind.RepeatAll:
                        awaiter = Task.Delay(500).GetAwaiter();
                        return 3;
                    default:
                        return -1;
                }
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine_)
            {
                // Required by IAsyncStateMachine; the builder is given the boxed machine so that
                // later continuations run on that one instance.
                Builder.SetStateMachine(stateMachine_);
            }
        }

        [StructLayout(LayoutKind.Auto)]
        private struct EpgTimeTableStateMachine : IAsyncStateMachine
        {
            public int State;  // State machine state (kept on state machine instance)
            public AsyncVoidMethodBuilder MethodBuilder;  // Async method builder instance (kept on state machine instance)
            public LocalPlayer Owner;  // Captured instance reference (kept on state machine instance)
            public M3UEntry Entry;  // Captured parameter entry (kept on state machine instance)
            public CancellationToken CancelToken;  // Captured parameter token (kept on state machine instance)
            /// <summary>
            /// Captured once so that all four day keys come from the same instant, even if the date
            /// changes while the loads are running.
            /// </summary>
            private DateTime Today;
            /// <summary>
            /// Date key in yyyy-MM-dd form. It is stored with the cache entry and compared on later
            /// calls to tell whether the cached schedule is still today's.
            /// </summary>
            private string TodayKey;
            /// <summary>
            /// Collects only non-empty days, under the keys "Today", "Yesterday", "AfterYesterday"
            /// and "OldYesterday"; its capacity of 4 matches those keys.
            /// </summary>
            private Dictionary<string, List<MagEpgDataTableItem>> EpgBuffer;
            /// <summary>
            /// Kept in a field rather than a local because it is read after its load's await, to
            /// label the tab for that day.
            /// </summary>
            private string DayBeforeKey;
            /// <summary>
            /// Same as DayBeforeKey, but for three days back; it is read in the final step.
            /// </summary>
            private string OldDayKey;
            private TaskAwaiter<List<MagEpgDataTableItem>> Awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int num = State;
                LocalPlayer localPlayer = Owner;
                try
                {
                    // The inner catch discards every exception from the loads and view updates,
                    // including cancellation through CancelToken, so the method still finishes
                    // through SetResult.
                    try
                    {
                        KeyValuePair<string, Dictionary<string, List<MagEpgDataTableItem>>> value;
                        string text;
                        DateTime dateTime;
                        string text2;
                        List<MagEpgDataTableItem> result;
                        string text3;
                        TaskAwaiter<List<MagEpgDataTableItem>> awaiter = default(TaskAwaiter<List<MagEpgDataTableItem>>);
                        int next;
                        if (num < 0)
                        {
                            Today = UnixtimeExtensions.UtcNow;
                            TodayKey = Today.ToString("yyyy-MM-dd");
                            // A cache hit needs an entry for this channel id whose stored key
                            // equals today's key; a schedule cached on an earlier day is reloaded.
                            if (localPlayer._epgDictionary.TryGetValue(Entry.Id, out value) && value.Key == TodayKey)
                            {
                                // The view gets its own dictionary copy, but the lists inside are
                                // the same instances as in the cache.
                                localPlayer.EpgTimeTableView.EpgData = new Dictionary<string, List<MagEpgDataTableItem>>(value.Value);
                                // Each older day's visibility follows from which keys the cached
                                // dictionary holds, because only non-empty days were stored.
                                localPlayer.EpgTimeTableView.YesterdayVisibility = (value.Value.ContainsKey("Yesterday") ? System.Windows.Visibility.Visible : System.Windows.Visibility.Collapsed);
                                if (value.Value.ContainsKey("AfterYesterday"))
                                {
                                    // The cache stores no dates, so the tab name is rebuilt from
                                    // Today: two days back for AfterYesterday.
                                    dateTime = Today.AddDays(-2.0);
                                    text = dateTime.ToString("yyyy-MM-dd");
                                    localPlayer.EpgTimeTableView.AfterYesterdayName = text;
                                    localPlayer.EpgTimeTableView.AfterYesterdayVisibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    localPlayer.EpgTimeTableView.AfterYesterdayVisibility = System.Windows.Visibility.Collapsed;
                                    localPlayer.EpgTimeTableView.AfterYesterdayName = libmpv.Extensions.StringExtensions.Empty;
                                }

                                if (value.Value.ContainsKey("OldYesterday"))
                                {
                                    // Three days back for OldYesterday, formatted the same way.
                                    dateTime = Today.AddDays(-3.0);
                                    text2 = dateTime.ToString("yyyy-MM-dd");
                                    localPlayer.EpgTimeTableView.OldYesterdayName = text2;
                                    localPlayer.EpgTimeTableView.OldYesterdayVisibility = System.Windows.Visibility.Visible;
                                }
                                else
                                {
                                    localPlayer.EpgTimeTableView.OldYesterdayVisibility = System.Windows.Visibility.Collapsed;
                                    localPlayer.EpgTimeTableView.OldYesterdayName = libmpv.Extensions.StringExtensions.Empty;
                                }

                                // Cache path: the field is cleared and the method ends without any
                                // await.
                                TodayKey = null;
                                next = -1;
                            }
                            else
                            {
                                // Cache miss: the four days load one after another, today first,
                                // and each is awaited before the next request starts.
                                EpgBuffer = new Dictionary<string, List<MagEpgDataTableItem>>(4);
                                // Each request passes the channel id, the day key and the caller's
                                // token to the shared PortalClient instance.
                                awaiter = PortalClient.GetInstance().LoadEpgDataTableAsync(Entry.Id, TodayKey, CancelToken).GetAwaiter();
                                next = 0;
                            }
                        }
                        else
                        {
                            // Resuming: the parked awaiter is restored, and the stored State picks
                            // which day's result is handled next.
                            awaiter = Awaiter;
                            Awaiter = default(TaskAwaiter<List<MagEpgDataTableItem>>);
                            State = -1;
                            next = num;
                        }

                        // Steps 0 to 2 each store one day's result and start the next load; step 3
                        // reaches the default branch.
                        while (next >= 0)
                        {
                            if (!awaiter.IsCompleted)
                            {
                                State = next;
                                Awaiter = awaiter;
                                MethodBuilder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                return;
                            }

                            result = awaiter.GetResult();
                            switch (next)
                            {
                                case 0:
                                    // Null or empty results are skipped, so an empty day has no
                                    // key, and on later cache hits its tab stays hidden.
                                    if (result != null && result.Count > 0)
                                    {
                                        EpgBuffer.Add("Today", result);
                                    }

                                    // The yesterday key is a local because it only feeds this
                                    // request, while the two older keys also label tabs after
                                    // their awaits.
                                    dateTime = Today.AddDays(-1.0);
                                    text3 = dateTime.ToString("yyyy-MM-dd");
                                    awaiter = PortalClient.GetInstance().LoadEpgDataTableAsync(Entry.Id, text3, CancelToken).GetAwaiter();
                                    next = 1;
                                    break;
                                case 1:
                                    if (result != null && result.Count > 0)
                                    {
                                        EpgBuffer.Add("Yesterday", result);
                                        localPlayer.EpgTimeTableView.YesterdayVisibility = System.Windows.Visibility.Visible;
                                    }
                                    else
                                    {
                                        localPlayer.EpgTimeTableView.YesterdayVisibility = System.Windows.Visibility.Collapsed;
                                    }

                                    dateTime = Today.AddDays(-2.0);
                                    DayBeforeKey = dateTime.ToString("yyyy-MM-dd");
                                    awaiter = PortalClient.GetInstance().LoadEpgDataTableAsync(Entry.Id, DayBeforeKey, CancelToken).GetAwaiter();
                                    next = 2;
                                    break;
                                case 2:
                                    if (result != null && result.Count > 0)
                                    {
                                        // The tab is labelled with the date key itself, the
                                        // yyyy-MM-dd string for two days before Today.
                                        localPlayer.EpgTimeTableView.AfterYesterdayName = DayBeforeKey;
                                        EpgBuffer.Add("AfterYesterday", result);
                                        localPlayer.EpgTimeTableView.AfterYesterdayVisibility = System.Windows.Visibility.Visible;
                                    }
                                    else
                                    {
                                        localPlayer.EpgTimeTableView.AfterYesterdayName = libmpv.Extensions.StringExtensions.Empty;
                                        localPlayer.EpgTimeTableView.AfterYesterdayVisibility = System.Windows.Visibility.Collapsed;
                                    }

                                    dateTime = Today.AddDays(-3.0);
                                    OldDayKey = dateTime.ToString("yyyy-MM-dd");
                                    awaiter = PortalClient.GetInstance().LoadEpgDataTableAsync(Entry.Id, OldDayKey, CancelToken).GetAwaiter();
                                    next = 3;
                                    break;
                                default:
                                    // Reached after step 3, the last load; it stores the oldest
                                    // day, then replaces the cache entry.
                                    if (result != null && result.Count > 0)
                                    {
                                        localPlayer.EpgTimeTableView.OldYesterdayName = OldDayKey;
                                        EpgBuffer.Add("OldYesterday", result);
                                        localPlayer.EpgTimeTableView.OldYesterdayVisibility = System.Windows.Visibility.Visible;
                                    }
                                    else
                                    {
                                        localPlayer.EpgTimeTableView.OldYesterdayName = libmpv.Extensions.StringExtensions.Empty;
                                        localPlayer.EpgTimeTableView.OldYesterdayVisibility = System.Windows.Visibility.Collapsed;
                                    }

                                    // Any older cache entry for the channel is removed first, so a
                                    // reload in which all four days are empty also removes the
                                    // previous entry.
                                    if (localPlayer._epgDictionary.ContainsKey(Entry.Id))
                                    {
                                        localPlayer._epgDictionary.Remove(Entry.Id);
                                    }

                                    // Only a non-empty result is shown and cached; when all four
                                    // days are empty, nothing is cached and the next call loads
                                    // again.
                                    if (EpgBuffer.Count > 0)
                                    {
                                        localPlayer.EpgTimeTableView.EpgData = new Dictionary<string, List<MagEpgDataTableItem>>(EpgBuffer);
                                        // The cache keeps EpgBuffer itself under today's key while
                                        // the view got a copy. TodayKey is still needed here,
                                        // which is why it is cleared only afterwards.
                                        localPlayer._epgDictionary.Add(Entry.Id, new KeyValuePair<string, Dictionary<string, List<MagEpgDataTableItem>>>(TodayKey, EpgBuffer));
                                    }

                                    // The fields are cleared so the finished machine holds no day
                                    // data.
                                    EpgBuffer = null;
                                    DayBeforeKey = null;
                                    OldDayKey = null;
                                    TodayKey = null;
                                    next = -1;
                                    break;
                            }
                        }
                    }
                    catch
                    {
                    }
                }
                catch (Exception exception)
                {
                    State = -2;
                    MethodBuilder.SetException(exception);
                    return;
                }

                State = -2;
                MethodBuilder.SetResult();
            }

            [DebuggerHidden]
            void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine_)
            {
                MethodBuilder.SetStateMachine(stateMachine_);
            }
        }

        private sealed partial class ChannelHolder
        {
            /// <summary>
            /// Size, logo visibility and context shared by every channel entry created through
            /// ChannelClosure.
            /// </summary>
            public double LogoSize;
            public Visibility LogoVisibility;
            public Visibility HiddenState;
            /// <summary>
            /// Gives access to the player page whose live collection receives the entries.
            /// </summary>
            public ChannelLoadContext Context;

            /// <summary>
            /// Task-returning machine that wraps one channel in a ChannelClosure and awaits its
            /// AddChannelEntry on the UI thread; State 0 means suspended on that call.
            /// </summary>
            [StructLayout(LayoutKind.Auto)]
            internal struct ChannelDispatchStateMachine : IAsyncStateMachine
            {
                public int State;  // State machine state (kept on state machine instance)
                public AsyncTaskMethodBuilder MethodBuilder;  // Async method builder instance (kept on state machine instance)
                public ChannelHolder Owner;  // Captured instance reference (kept on state machine instance)
                /// <summary>
                /// Becomes the Index of the added entry.
                /// </summary>
                public int ChannelIndex;
                public MagChannel Channel;
                private TaskAwaiter Awaiter;

                void IAsyncStateMachine.MoveNext()
                {
                    int num = State;
                    ChannelHolder holder = Owner;
                    try
                    {
                        TaskAwaiter awaiter;
                        // Any State other than 0 is a first entry. The closure captures holder,
                        // index and channel, so the dispatched delegate needs no arguments.
                        if (num != 0)
                        {
                            ChannelClosure closure = new ChannelClosure
                            {
                                holder = holder,
                                state = ChannelIndex,
                                channel = Channel
                            };
                            // DispatcherPriority.Send is WPF's highest priority, so the add runs
                            // ahead of other queued dispatcher work.
                            awaiter = DispatcherHelper.RunAsyncOnUI(closure.AddChannelEntry, DispatcherPriority.Send).GetAwaiter();
                            // If the UI call has already finished, suspension is skipped and the
                            // code falls through to GetResult.
                            if (!awaiter.IsCompleted)
                            {
                                int num2 = 0;
                                num = num2;
                                State = num2;
                                Awaiter = awaiter;
                                MethodBuilder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            awaiter = Awaiter;
                            Awaiter = default(TaskAwaiter);
                            int num3 = -1;
                            num = num3;
                            State = num3;
                        }

                        // Exceptions from AddChannelEntry surface here and go into the returned
                        // task through SetException.
                        awaiter.GetResult();
                    }
                    catch (Exception exception)
                    {
                        State = -2;
                        MethodBuilder.SetException(exception);
                        return;
                    }

                    State = -2;
                    MethodBuilder.SetResult();
                }

                [DebuggerHidden]
                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                    MethodBuilder.SetStateMachine(stateMachine);
                }
            }
        }

        private sealed partial class ChannelClosure
        {
            /// <summary>Adds the portal channel to the live list (run on the UI thread).</summary>
            internal void AddChannelEntry()
            {
                // Field mapping: name goes to Title, cmd to Url, logo to LogoUrl, id to Id and
                // tv_genre_id to GenreId. Logo is the player's shared _fileFolderBitmapLogo for
                // every channel, while LogoUrl carries each channel's own logo address.
                holder.Context.Player._liveCollectionEntry.Add(new M3UEntry
                {
                    Index = state,
                    Title = channel.name,
                    Url = channel.cmd,
                    LogoUrl = channel.logo,
                    LogoSize = holder.LogoSize,
                    Logo = holder.Context.Player._fileFolderBitmapLogo,
                    LogoVisible = holder.LogoVisibility,
                    Id = channel.id,
                    Series = null,
                    StreamType = null,
                    Description = null,
                    GenreId = channel.tv_genre_id,
                    UseHttpTmpLink = channel.use_http_tmp_link,
                    UrlType = UrlTypeEnum.Live
                });
            }
        }

        /// <summary>
        /// Holds the target file name and the channel list built from the favourites collection;
        /// AddChannel is used as a ForEach callback and SaveFavoritesAsync runs through Task.Run.
        /// </summary>
        private sealed class FavoriteBuildContext
        {
            public string FavoritesPath;
            public List<MagChannel> Favorites;

            internal void AddChannel(M3UEntry entry)
            {
                // Reverse of ChannelClosure.AddChannelEntry: only title, URL, logo URL, id, genre
                // and the temp-link flag are written, so Description, Series and the entry's Index
                // are not kept.
                Favorites.Add(new MagChannel
                {
                    name = entry.Title,
                    cmd = entry.Url,
                    logo = entry.LogoUrl,
                    id = entry.Id,
                    tv_genre_id = entry.GenreId,
                    use_http_tmp_link = entry.UseHttpTmpLink
                });
            }

            /// <summary>Writes the favourites to RoamingDir/Favorites/{FavoritesPath}.json (the file LibraryPage reads and the removal deletes).</summary>
            internal Task SaveFavoritesAsync()
            {
                // Passes a path relative to "Favorites" together with the list filled by
                // AddChannel, so Favorites must be built before this runs.
                return belreren.Classes.Database.WriteFavoritesToFileAsync(System.IO.Path.Combine("Favorites", FavoritesPath + ".json"), Favorites);
            }
        }

        /// <summary>
        /// Values shared by every MagVodCategoryAdder of one load: the page, plus the size and
        /// visibility applied to each category row.
        /// </summary>
        private sealed class CategoryLoader
        {
            public LocalPlayer Player;
            public double ItemSize;
            public Visibility PanelVisibility;
        }

        private sealed class MagVodCategoryAdder
        {
            public int Index;
            public MagCategory Category;
            public CategoryLoader Owner;

            internal void AddVodEntry()
            {
                // Builds a category row rather than a playable item: Url and LogoUrl are null, Id
                // is the category id, UrlType is Vod, and Index comes from the adder.
                Owner.Player._vodCollectionEntry.Add(new M3UEntry
                {
                    Index = Index,
                    Title = Category.title,
                    Url = null,
                    LogoUrl = null,
                    LogoSize = Owner.ItemSize,
                    Logo = Owner.Player._fileFolderBitmapLogo,
                    LogoVisible = Owner.PanelVisibility,
                    Id = Category.id,
                    Series = null,
                    StreamType = null,
                    Description = null,
                    UseHttpTmpLink = 0,
                    UrlType = UrlTypeEnum.Vod
                });
            }
        }

        /// <summary>
        /// Callback state for building the audio device menu; DeviceName is the device whose item
        /// gets ticked.
        /// </summary>
        private sealed class AudioDeviceMenuBuilder
        {
            public string DeviceName;
            public VideoViewHandlers Owner;

            internal void AddAudioDeviceItem(AudioDeviceInfo device)
            {
                // The header shows the device description, while Uid keeps the device name trimmed
                // with TrimFast.
                MenuItem menuItem = new MenuItem
                {
                    Header = device.Description,
                    Uid = device.Name.TrimFast()
                };
                // The current device is matched by comparing DeviceName with the untrimmed device
                // name.
                if (DeviceName.EqualsFast(device.Name))
                {
                    menuItem.IsChecked = true;
                }

                // Every item shares the page's AudioDevice_Click handler and is appended in
                // enumeration order.
                menuItem.Click += Owner.Player.AudioDevice_Click;
                Owner.Player.AudioDeviceMenu.Items.Add(menuItem);
            }
        }

        private sealed class LiveListRefresher
        {
            /// <summary>
            /// Freshly loaded playlist whose entries replace the live list.
            /// </summary>
            public PlaylistData Playlist;
            /// <summary>
            /// Null or empty means there was no earlier list for the channel key, which lets the
            /// refresh overwrite the _liveDict entry.
            /// </summary>
            public List<M3UEntry> PreviousEntries;
            public LiveRefreshContext Owner;

            [StructLayout(LayoutKind.Auto)]
            internal struct LiveRefreshStateMachine : IAsyncStateMachine
            {
                public int State;  // State machine state (kept on state machine instance)
                public AsyncTaskMethodBuilder MethodBuilder;  // Async method builder instance (kept on state machine instance)
                public LiveListRefresher Owner;  // Captured instance reference (kept on state machine instance)
                private TaskAwaiter Awaiter;

                void IAsyncStateMachine.MoveNext()
                {
                    int num = State;
                    LiveListRefresher ctx = Owner;
                    try
                    {
                        List<M3UEntry> list;
                        TaskAwaiter awaiter;
                        if (num != 0)
                        {
                            // The playlist and its entry list must both be present and non-empty
                            // before anything is replaced.
                            if (ctx.Playlist?.Entry != null && ctx.Playlist.Entry.Count > 0)
                            {
                                // Only a List<M3UEntry> is used. Any other collection type gives
                                // null and the update is skipped, while the delay and cleanup
                                // below still run.
                                list = ctx.Playlist.Entry as List<M3UEntry>;
                                if (list != null && list.Count > 0)
                                {
                                    // Favourite flags are set on each entry before the list is
                                    // shown.
                                    list.ForEachEnumerable(ctx.Owner.UpdateFavoriteFlag);
                                    ctx.Owner.Player._liveCollectionEntry.ReplaceRange(list, ctx.Owner.Player._magCancelToken.Token);
                                    // The tab animation runs only when the Live tab is selected.
                                    if (ctx.Owner.Player.LiveTabItem.IsSelected)
                                    {
                                        ctx.Owner.Player.AnimationTabItem(ctx.Owner.Player.LiveDataGrid);
                                    }

                                    // The first list for a key is stored as a copy. An existing
                                    // entry is overwritten only when there were no previous
                                    // entries; otherwise the cached list stays as it was.
                                    if (!ctx.Owner.Player._liveDict.ContainsKey(ctx.Owner.ChannelKey))
                                    {
                                        ctx.Owner.Player._liveDict.Add(ctx.Owner.ChannelKey, new List<M3UEntry>(list));
                                    }
                                    else if (ctx.PreviousEntries == null || ctx.PreviousEntries.Count == 0)
                                    {
                                        ctx.Owner.Player._liveDict[ctx.Owner.ChannelKey] = new List<M3UEntry>(list);
                                    }

                                    ctx.Owner.Player.LiveSourceCollectionView.Refresh();
                                    ctx.Owner.Player.TotalChannelsBlock.Text = list.Count.ToString();
                                    ctx.Owner.Player.ChannelsBlock.Visibility = Visibility.Visible;
                                    ctx.Owner.Player.TotalChannelsBlock.Visibility = Visibility.Visible;
                                    // list[0] exists because Count > 0 was checked above.
                                    ctx.Owner.Player.LiveDataGrid.ScrollIntoView(list[0]);
                                }
                            }

                            // A 5 ms await that runs whether or not entries were replaced, before
                            // the wait page is closed.
                            awaiter = Task.Delay(5).GetAwaiter();
                            if (!awaiter.IsCompleted)
                            {
                                int num2 = 0;
                                num = num2;
                                State = num2;
                                Awaiter = awaiter;
                                MethodBuilder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                return;
                            }
                        }
                        else
                        {
                            awaiter = Awaiter;
                            Awaiter = default(TaskAwaiter);
                            int num3 = -1;
                            num = num3;
                            State = num3;
                        }

                        // After the delay, the wait animation stops, the page is removed and the
                        // playlist panel opens if hidden. TaskAwaiter resumes on a captured
                        // synchronization context, so these calls return to the dispatcher when
                        // the refresh started there.
                        awaiter.GetResult();
                        ctx.Owner.PleaseWaitPage.IsArcsActive = false;
                        ctx.Owner.Player.RemovePage();
                        if (ctx.Owner.Player.RightPanel.Visibility != Visibility.Visible)
                        {
                            ctx.Owner.Player.ClickTogglePlaylist();
                        }
                    }
                    catch (Exception ex)
                    {
                        State = -2;
                        MethodBuilder.SetException(ex);
                        return;
                    }

                    State = -2;
                    MethodBuilder.SetResult();
                }

                [DebuggerHidden]
                void IAsyncStateMachine.SetStateMachine(IAsyncStateMachine stateMachine)
                {
                    MethodBuilder.SetStateMachine(stateMachine);
                }
            }

            /// <summary>
            /// Starts the machine at State -1. Start runs it synchronously up to the first
            /// incomplete await, so the live list is already replaced when this returns; the task
            /// completes after the cleanup.
            /// </summary>
            [AsyncStateMachine(typeof(LiveRefreshStateMachine))]
            internal Task RefreshLiveListAsync()
            {
                LiveRefreshStateMachine stateMachine = default(LiveRefreshStateMachine);
                stateMachine.MethodBuilder = AsyncTaskMethodBuilder.Create();
                stateMachine.Owner = this;
                stateMachine.State = -1;
                stateMachine.MethodBuilder.Start(ref stateMachine);
                return stateMachine.MethodBuilder.Task;
            }
        }

        private sealed class VideoTrackMenuBuilder
        {
            /// <summary>
            /// Compared with each track's Value to decide which menu item is ticked.
            /// </summary>
            public string CurrentTrackId;
            public LocalPlayer Owner;

            internal void AddVideoTrackItem(KeyValuePair<string, string> track)
            {
                // Tracks with a null or empty key get no menu item.
                if (!track.Key.IsNullOrEmpty())
                {
                    MenuItem menuItem = new MenuItem
                    {
                        Header = track.Key
                    };
                    // The key is the label, and the value is compared with the current id to tick
                    // the active track.
                    if (CurrentTrackId == track.Value)
                    {
                        menuItem.IsChecked = true;
                    }

                    menuItem.Click += Owner.VideoTrack_Click;
                    Owner.VideoTrackMenu.Items.Add(menuItem);
                }
            }
        }

        /// <summary>
        /// Delegate targets for MediaErrorState; each method is run through
        /// DispatcherHelper.RunAsyncOnUI.
        /// </summary>
        private sealed class MediaErrorActions
        {
            public LocalPlayer Owner;
            public MpvErrorEventArgs ErrorArgs;

            /// <summary>
            /// Order: show the error text, log it, clear the channel name, then reset the player.
            /// </summary>
            internal void ShowErrorAndReset()
            {
                Owner.NotificationMessage = ErrorArgs.Text;
                MainWindow.Log.Write(string.Concat("mpv error: ", ErrorArgs.Text, "."));
                Owner.FullChannelName.Text = string.Empty;
                Owner.ResetPlayer();
            }

            internal void PlayRepeatOne()
            {
                // Replays the same CurrentEntry, which StartRepeat has already checked is not
                // null; the notification is set after the call returns.
                Owner.PlayAsync(Owner.CurrentEntry);
                Owner.NotificationMessage = Owner._repeatOneString;
            }

            internal void PlayRepeatAll()
            {
                // ItemSubDownload is disabled before MoveCurrent(true) moves on, then the
                // repeat-all notice is shown.
                Owner.ItemSubDownload.IsEnabled = false;
                Owner.MoveCurrent(true);
                Owner.NotificationMessage = Owner._repeatAllString;
            }
        }

        private sealed class PlaylistFileEntries
        {
            public List<M3UEntry> Entries;
            public PlaylistFileLoader Owner;

            internal void ShowLiveEntries()
            {
                // Replaces the live list in one call with the file's entries, then disables the
                // VOD tab and hides the back-to-category button.
                Owner.Context.Player._liveCollectionEntry.ReplaceRange(Entries, Owner.Context.Player._magCancelToken.Token);
                Owner.Context.Player.VodTabItem.IsEnabled = false;
                Owner.Context.Player.BackLiveCategory.Visibility = Visibility.Collapsed;
            }
        }

        [StructLayout(LayoutKind.Auto)]
        private partial struct FavoriteToggleStateMachine : IAsyncStateMachine
        {
            /// <summary>
            /// 0 means suspended on the favourites save, -1 means running, -2 means finished.
            /// </summary>
            public int State;  // State machine state (kept on state machine instance)
            public AsyncVoidMethodBuilder Builder;  // Async method builder instance (kept on state machine instance)
            public M3UEntry Entry;  // Captured parameter entry (kept on state machine instance)
            public LocalPlayer Owner;  // Captured instance reference (kept on state machine instance)
            private TaskAwaiter Awaiter;

            void IAsyncStateMachine.MoveNext()
            {
                int num = State;
                LocalPlayer localPlayer = Owner;
                try
                {
                    TaskAwaiter awaiter;
                    if (num != 0)
                    {
                        // FavoriteEntryContext holds the target and supplies the predicates used
                        // to find it in the live and favourites collections.
                        FavoriteEntryContext entryContext = new FavoriteEntryContext();
                        entryContext.target = Entry;
                        // Null entries and entries without a URL are ignored, and the machine
                        // completes at once.
                        if (entryContext.target != null && !entryContext.target.Url.IsNullOrEmpty())
                        {
                            FavoriteBuildContext buildContext = new FavoriteBuildContext();
                            // Adding: the favourites list gets a clone, so the live entry and its
                            // favourite copy are separate objects, and both are flagged.
                            if (!entryContext.target.IsFavorite)
                            {
                                M3UEntry m3UEntry = entryContext.target.Clone();
                                // One-based position at the end: with three favourites, the new
                                // one gets Index 4.
                                m3UEntry.Index = localPlayer._favoriteCollectionEntry.Count + 1;
                                m3UEntry.IsFavorite = true;
                                entryContext.target.IsFavorite = true;
                                localPlayer._favoriteCollectionEntry.Add(m3UEntry);
                                localPlayer.NotificationMessage = localPlayer._addedFavoriteString + " " + entryContext.target.Title;
                                if (localPlayer.FavoriteTabItem.Visibility != Visibility.Visible)
                                {
                                    localPlayer.FavoriteTabItem.Visibility = Visibility.Visible;
                                }
                            }
                            else
                            {
                                // Removing: the flag is cleared on the live-list entry found by
                                // MatchesTitleFirst, which may be a different object from the
                                // target, and then on the target itself.
                                M3UEntry m3UEntry2 = localPlayer._liveCollectionEntry.FirstOrDefaultEnumerable(entryContext.MatchesTitleFirst);
                                if (m3UEntry2 != null)
                                {
                                    m3UEntry2.IsFavorite = false;
                                }

                                entryContext.target.IsFavorite = false;
                                // The favourites copy is found with MatchesTitleSecond; the
                                // removal notification is shown only when a copy was found and
                                // removed.
                                int num3 = localPlayer._favoriteCollectionEntry.IndexOfEnumerable<M3UEntry>(entryContext.MatchesTitleSecond);
                                if (num3 != -1)
                                {
                                    localPlayer._favoriteCollectionEntry.RemoveAt(num3);
                                    localPlayer.NotificationMessage = localPlayer._removedFavoriteString + " " + entryContext.target.Title;
                                }
                            }

                            // Refreshes the favourites view after the collection and flags have
                            // changed.
                            localPlayer.FavoriteSourceCollectionView.Refresh();
                            // The file name comes from FavoriteName, with unsafe characters
                            // replaced by '_'.
                            buildContext.FavoritesPath = localPlayer.FavoriteName.GetSafeFileName('_');
                            bool flag = localPlayer._favoriteCollectionEntry.Count > 0;
                            // The non-short-circuit & evaluates two plain bools; saving needs both
                            // a file name and at least one favourite. With a name missing but
                            // favourites present, nothing is saved or deleted.
                            if (!buildContext.FavoritesPath.IsNullOrEmpty() & flag)
                            {
                                if (localPlayer.FavoriteTabItem.Visibility != Visibility.Visible)
                                {
                                    localPlayer.FavoriteTabItem.Visibility = Visibility.Visible;
                                }

                                // The list is sized to the collection and filled through
                                // AddChannel before the write starts, so the write sees a complete
                                // snapshot.
                                buildContext.Favorites = new List<MagChannel>(localPlayer._favoriteCollectionEntry.Count);
                                localPlayer._favoriteCollectionEntry.ForEachEnumerable(buildContext.AddChannel);
                                // Task.Run with a Func<Task> returns a task for the whole write,
                                // so this await waits until the file write finishes, not merely
                                // until it starts.
                                awaiter = Task.Run(buildContext.SaveFavoritesAsync).GetAwaiter();
                                if (!awaiter.IsCompleted)
                                {
                                    int num2 = 0;
                                    num = num2;
                                    State = num2;
                                    Awaiter = awaiter;
                                    Builder.AwaitUnsafeOnCompleted(ref awaiter, ref this);
                                    return;
                                }

                                awaiter.GetResult();
                            }
                            else if (!flag)
                            {
                                // With no favourites left, the tab is hidden, Live is selected and
                                // the saved favourites file under RoamingDir is deleted.
                                localPlayer.FavoriteTabItem.Visibility = Visibility.Collapsed;
                                localPlayer.LiveTabItem.IsSelected = true;
                                System.IO.Path.Combine(MainWindow.ConfigMng.RoamingDir, "Favorites", buildContext.FavoritesPath + ".json").FileDelete();
                            }
                        }
                    }
                    else
                    {
                        // Resuming after the save: GetResult rethrows any write failure into the
                        // catch below.
                        awaiter = Awaiter;
                        Awaiter = default(TaskAwaiter);
                        int num4 = -1;
                        num = num4;
                        State = num4;
                        awaiter.GetResult();
                    }
                }
                catch (Exception exception)
                {
                    // The void builder raises the exception on the captured context, since no
                    // caller awaits this toggle.
                    State = -2;
                    Builder.SetException(exception);
                    return;
                }

                State = -2;
                Builder.SetResult();
            }
        }
    }
}
#pragma warning restore CS1591, BRSG002, BRSG012, BRSG013

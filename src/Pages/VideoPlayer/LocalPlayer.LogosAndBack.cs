/*
 * Loads logo images for the live, VOD and series lists, and rebuilds the selected tab's grid from
 * its saved category list when going back. Each logo loader hands every entry of its collection to
 * a per-entry download with the shared CancelToken, then disposes and clears the player's logo
 * token. BackCategory cancels any running list fill, clears the search filter, refills the grid
 * under a fresh token and reselects the last entry. The playlist loader reads an M3U file under
 * the player's load token, passes the entries to the UI thread and closes the wait page.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using belreren.Extensions;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.Pages.Other;
using libmpv.Extensions;

#pragma warning disable CS8603
#pragma warning disable CS8602
#pragma warning disable CS8600

namespace belreren.Pages.VideoPlayer
{
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {
        #region Methods
        private sealed partial class LogoLoaders
        {
            /// <summary>
            /// The pass is skipped when the live collection is null or empty, but the logo token is
            /// still disposed and set to null afterwards.
            /// </summary>
            internal async Task LoadLiveLogosAsync()
            {
                if (Player._liveCollectionEntry is { Count: > 0 })
                {
                    // Each entry goes to LoadLiveLogoAsync with CancelToken; the 2 is passed
                    // straight to ParallelForEachAsync.
                    await Player._liveCollectionEntry.ParallelForEachAsync(LoadLiveLogoAsync, 2, CancelToken).ConfigureAwait(false);
                }

                Player._logoCancelToken?.Dispose();
                Player._logoCancelToken = null;
            }

            internal async Task LoadLiveLogoAsync(M3UEntry entry, CancellationToken cancellationToken)
            {
                // Live entries keep a logo that is already loaded, unlike the VOD and series
                // loaders, which download on every call.
                if (entry.Logo is null)
                {
                    // A null download result falls back to the shared not-available bitmap, so
                    // Logo is non-null once this completes without throwing.
                    entry.Logo = await entry.LogoUrl.DownloadRemoteImageAsync(Player._stbUserAgent, cancellationToken)
                                 ?? Player._notAvailableBitmapLogo;
                }
            }

            internal async Task LoadVodLogosAsync()
            {
                if (Player._vodCollectionEntry is { Count: > 0 })
                {
                    await Player._vodCollectionEntry.ParallelForEachAsync(LoadVodLogoAsync, 2, CancelToken).ConfigureAwait(false);
                }

                Player._logoCancelToken?.Dispose();
                Player._logoCancelToken = null;
            }

            internal async Task LoadVodLogoAsync(M3UEntry entry, CancellationToken cancellationToken)
            {
                // There is no check for an existing Logo here, so each call downloads again and
                // overwrites it.
                entry.Logo = await entry.LogoUrl.DownloadRemoteImageAsync(Player._stbUserAgent, cancellationToken)
                             ?? Player._notAvailableBitmapLogo;
            }

            internal async Task LoadSeriesLogosAsync()
            {
                if (Player._seriesCollectionEntry is { Count: > 0 })
                {
                    await Player._seriesCollectionEntry.ParallelForEachAsync(LoadSeriesLogoAsync, 2, CancelToken).ConfigureAwait(false);
                }

                Player._logoCancelToken?.Dispose();
                Player._logoCancelToken = null;
            }

            internal async Task LoadSeriesLogoAsync(M3UEntry entry, CancellationToken cancellationToken)
            {
                entry.Logo = await entry.LogoUrl.DownloadRemoteImageAsync(Player._stbUserAgent, cancellationToken)
                             ?? Player._notAvailableBitmapLogo;
            }
        }

        /// <summary>
        /// Carries the chosen device id and the owning player for the audio device menu handlers.
        /// </summary>
        private sealed class AudioDeviceSelectionScope
        {
            public string SelectedDevice;
            public LocalPlayer Owner;

            internal void UpdateMenuItemChecked(object item)
            {
                if (item is MenuItem menuItem)
                {
                    // Only an item whose Uid equals SelectedDevice ends up checked; every other
                    // MenuItem passed in is unchecked, and non-MenuItem objects are ignored.
                    menuItem.IsChecked = menuItem.Uid == SelectedDevice;
                }
            }

            internal void ApplyAudioDevice()
            {
                Owner._player.AudioDevice = SelectedDevice;
            }
        }

        /// <summary>
        /// Being async void, this cannot be awaited, and any exception it raises is not returned to
        /// the caller.
        /// </summary>
        private async void BackCategory()
        {
            if (_magCancelToken is { IsCancellationRequested: false })
            {
                // With false, exceptions from registered callbacks are collected into an
                // AggregateException instead of stopping at the first one; the 100 ms wait comes
                // before the reference is dropped, and the source is not disposed here.
                _magCancelToken.Cancel(false);
                await Task.Delay(100);
                _magCancelToken = null;
            }

            // When the libmpv Any check on FilterText succeeds, the search box is cleared before
            // the grid is refilled.
            if (libmpv.Extensions.StringExtensions.Any(FilterText))
            {
                SearchBoxClear();
            }

            if (LiveTabItem.IsSelected)
            {
                AnimationTabItem(LiveDataGrid);
                if (_liveCategory is { Count: > 0 })
                {
                    // A new token per refill lets the next BackCategory call cancel this
                    // ReplaceRange.
                    _magCancelToken = new CancellationTokenSource();
                    _liveCollectionEntry.ReplaceRange(_liveCategory, _magCancelToken.Token);
                    // Selection and scrolling are restored only when a non-null last Live entry
                    // has been recorded.
                    if (LastEntry.TryGetValue(UrlTypeEnum.Live, out var lastLive) && lastLive != null)
                    {
                        LiveDataGrid.SelectedItem = lastLive;
                        LiveDataGrid.ScrollIntoView(lastLive);
                    }
                }
            }
            else if (VodTabItem.IsSelected)
            {
                AnimationTabItem(VodDataGrid);
                if (_vodCategory is { Count: > 0 })
                {
                    _magCancelToken = new CancellationTokenSource();
                    _vodCollectionEntry.ReplaceRange(_vodCategory, _magCancelToken.Token);
                    if (LastEntry.TryGetValue(UrlTypeEnum.Vod, out var lastVod) && lastVod != null)
                    {
                        VodDataGrid.SelectedItem = lastVod;
                        VodDataGrid.ScrollIntoView(lastVod);
                    }
                }

                // Set to 1 even when _vodCategory is null or empty and nothing was refilled.
                _modeVod = 1;
            }
            else if (SeriesTabItem.IsSelected)
            {
                AnimationTabItem(SeriesDataGrid);
                if (_seriesCategory is { Count: > 0 })
                {
                    _magCancelToken = new CancellationTokenSource();
                    _seriesCollectionEntry.ReplaceRange(_seriesCategory, _magCancelToken.Token);
                    if (LastEntry.TryGetValue(UrlTypeEnum.Series, out var lastSeries) && lastSeries != null)
                    {
                        SeriesDataGrid.SelectedItem = lastSeries;
                        SeriesDataGrid.ScrollIntoView(lastSeries);
                    }
                }

                // Likewise set to 1 whether or not the series grid was refilled.
                _modeSeries = 1;
            }
        }
        #endregion Methods

        #region Click Events
        private sealed class PlaylistFileContext
        {
            public LocalPlayer Player;
            public string FilePath;
        }

        private sealed class PlaylistFileLoader
        {
            public PleaseWait WaitPage;
            public PlaylistFileContext Context;

            /// <summary>
            /// Cancels the load token only if it is not already cancelled, then queues the wait
            /// page's removal on the UI thread.
            /// </summary>
            internal void OnCancelClicked(object sender, RoutedEventArgs e)
            {
                if (Context.Player._magCancelToken is { IsCancellationRequested: false })
                {
                    Context.Player._magCancelToken.Cancel();
                }

                DispatcherHelper.CheckBeginInvokeOnUI(CloseLoadingOnUi);
            }

            internal void CloseLoadingOnUi()
            {
                WaitPage.IsArcsActive = false;
                Context.Player.RemovePage();
            }

            internal async Task LoadEntriesAsync()
            {
                var state = new PlaylistFileEntries { Owner = this };
                // Context.Player._magCancelToken must be set before this call, because its Token
                // is read here.
                state.Entries = await M3UFile.Instance.LoadFromFileAsync(Context.FilePath, Context.Player._magCancelToken.Token);
                // A null or empty result skips the display step, but the wait page is still closed
                // below.
                if (state.Entries is { Count: > 0 })
                {
                    await DispatcherHelper.RunAsyncOnUI(state.ShowLiveEntries);
                }

                // Unlike the cancel path, this waits for the close to run on the UI thread before
                // returning.
                DispatcherHelper.InvokeOnUI(CloseLoading);
            }

            internal void CloseLoading()
            {
                WaitPage.IsArcsActive = false;
                Context.Player.RemovePage();
            }
        }
        #endregion
    }
}

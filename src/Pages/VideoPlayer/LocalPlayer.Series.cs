/*
 * Loads a page of series entries from one of two portal clients, chosen by account type, and
 * pushes them into the series grid on the UI thread. It then cancels the load token and fills in
 * logos. SeriesLoadScope drives this sequence and hands the fetched playlist to
 * SeriesPlaylistContext, which reaches owner state through its Context back-reference. The smaller
 * context classes each carry one captured value, used for menu check marks, audio track choice,
 * title matching or attaching a subtitle.
 */
using System.ComponentModel;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Threading;
using libmpv.Extensions;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using Page = System.Windows.Controls.Page;

namespace belreren.Pages.VideoPlayer;

public partial class LocalPlayer : Page, INotifyPropertyChanged, IComponentConnector
{
    private sealed partial class SeriesLoadScope
    {
        /// <summary>
        /// The refresh dereferences owner._magCancelToken.Token, so that token is cancelled and
        /// nulled only after the awaited UI refresh has finished.
        /// </summary>
        internal async Task LoadSeriesAsync()
        {
            SeriesPlaylistContext context = new SeriesPlaylistContext();
            context.Context = this;
            bool isSeries;
            if (owner.AccountType == PortalType.UserPass)
            {
                // For user/pass accounts only mode 2 is a series page; for example, mode 1 gives
                // false.
                isSeries = mode == 2;
                context.Playlist = await XtreamPortalClient.GetInstance().LoadPlaylistPageAsync(categoryId, mode, owner._magCancelToken.Token);
            }
            else
            {
                // For other portals any mode of 3 or more counts as series: mode 4 gives true,
                // mode 2 gives false.
                isSeries = mode >= 3;
                context.Playlist = await PortalClient.GetInstance().LoadSeriesPageAsync(seriesName, seriesId, categoryId, mode, owner._magCancelToken.Token);
            }
            // Grid updates run on the UI thread at Send priority and are awaited, so the grid is
            // filled before the token below is cancelled.
            await DispatcherHelper.InvokeSynchronouslyOnUI<Task>(context.RunSeriesRefreshAsync, DispatcherPriority.Send);
            if (owner._magCancelToken != null && !owner._magCancelToken.IsCancellationRequested)
            {
                owner._magCancelToken.Cancel(throwOnFirstException: false);
                await Task.Delay(100);
                owner._magCancelToken = null;
            }
            // Series pages fetch real logos and return early, which skips the logo-token cleanup
            // further down.
            if (isSeries && owner.IsLogoEnabled && owner._logoCancelToken != null && !owner._logoCancelToken.IsCancellationRequested)
            {
                await owner.UpdateLogo(UrlTypeEnum.Series, owner._logoCancelToken.Token);
                return;
            }
            if (owner.IsLogoEnabled && owner._logoCancelToken != null && !owner._logoCancelToken.IsCancellationRequested)
            {
                // Non-series entries get the shared folder bitmap, two at a time. The delegate is
                // cached in loadDelegate, so it is created only once.
                await owner._seriesCollectionEntry.ParallelForEachAsync(loadDelegate ?? (loadDelegate = SetFolderLogoAsync), 2, owner._logoCancelToken.Token).ConfigureAwait(continueOnCapturedContext: false);
            }
            // This point is reached only on the non-series path. There the logo token is cancelled
            // if still live, and cleared either way.
            if (owner._logoCancelToken != null)
            {
                if (!owner._logoCancelToken.IsCancellationRequested)
                {
                    owner._logoCancelToken.Cancel(throwOnFirstException: false);
                    await Task.Delay(100);
                }
                owner._logoCancelToken = null;
            }
        }

        /// <summary>
        /// The cancellable 1 ms delay makes a cancelled logo token throw here, which ends the
        /// parallel loop.
        /// </summary>
        internal async Task SetFolderLogoAsync(M3UEntry entry, CancellationToken token)
        {
            entry.Logo = owner._fileFolderBitmapLogo;
            await Task.Delay(1, token);
        }
    }

    private sealed class SeriesPlaylistContext
    {
        public SeriesLoadScope Context;

        public PlaylistData Playlist;

        internal async Task RunSeriesRefreshAsync()
        {
            LocalPlayer owner = Context.owner;
            // The result must be a non-empty List<M3UEntry>; any other collection type or an empty
            // result takes the else branch.
            if (Playlist?.Entry != null && Playlist.Entry.Count > 0 && Playlist.Entry is List<M3UEntry> entries)
            {
                owner._seriesCollectionEntry.ReplaceRange(entries, owner._magCancelToken.Token);
                if (owner.SeriesTabItem.IsSelected)
                    owner.AnimationTabItem(owner.SeriesDataGrid);
                owner.SeriesSourceCollectionView.Refresh();
                owner.SeriesDataGrid.ScrollIntoView(entries[0]);
            }
            else
            {
                // A missing or empty page resets the series mode to 1.
                owner._modeSeries = 1;
            }

            await Task.Delay(5);

            // On both branches the wait dialog stops, the page is removed and the playlist panel
            // is shown if it is hidden.
            Context.waitDialog.IsArcsActive = false;
            owner.RemovePage();
            if (owner.RightPanel.Visibility != System.Windows.Visibility.Visible)
                owner.ClickTogglePlaylist();
        }
    }

    private sealed class AudioTrackClickContext
    {
        public string TrackName;

        public LocalPlayer Owner;

        internal void UpdateMenuChecked(object item)
        {
            MenuItem menuItem = item as MenuItem;
            if (menuItem != null)
            {
                // Only the item whose header equals TrackName stays checked; items that are not
                // MenuItems are ignored.
                menuItem.IsChecked = (string)menuItem.Header == TrackName;
            }
        }

        internal void ApplyAudioTrack()
        {
            Owner._player.AudioTrack = TrackName;
        }
    }

    private sealed class FavoriteMatchContext
    {
        public string Title;

        internal bool MatchesTitle(M3UEntry entry)
        {
            // Titles are compared without regard to case.
            return entry.Title.FastEqualsIgnoreCase(Title);
        }
    }

    private sealed class SubtitleFileScope
    {
        public string SubtitlePath;

        public DownloadScope Owner;

        internal void ApplySubtitle()
        {
            // The current subtitle is removed before the new file is added, and the tracks are
            // reloaded afterwards so the new subtitle appears in the track lists.
            Owner.source.player._player.RemoveSubtitle();
            Owner.source.player._player.AddSubtitle(SubtitlePath);
            Owner.source.player.NotificationMessage = Owner.source.player._playerContextMenuSubtitle + ": " + StringExtensions.SafeFileName(Owner.source.url);
            Owner.source.player.LoadAllTracks();
        }
    }
}

/*
 * Loads live-TV channel and category lists for the player page from either a user/password
 * (Xtream) portal or a MAG portal, and defines small helper objects that carry state into
 * UI-thread callbacks. FetchLiveStreaming cancels running logo and portal work, asks for the PIN
 * before all-category or adult-looking genres, shows a PleaseWait page, clears the live list, and
 * hands loading to a LiveRefreshContext on a worker task. The category loaders add one
 * folder-style M3UEntry per category through the UI dispatcher at Send priority. Cancellation is
 * shared through the page's _magCancelToken and _logoCancelToken, which handlers and loaders
 * cancel and later set to null.
 */
using libmpv.Extensions;
using belreren.Controls.MessageBox;
using belreren.Controls.OpenDialog;
using belreren.Helpers;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using belreren.Pages.Other;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;
using System.Windows.Threading;

namespace belreren.Pages.VideoPlayer
{
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// Declared async void, so the caller cannot await it: control returns to the caller at the
        /// first real await, and the load finishes in the background.
        /// </summary>
        private async void FetchLiveStreaming(string genreId, string genreName)
        {
            LocalPlayer.LiveRefreshContext context = new LocalPlayer.LiveRefreshContext();
            context.Player = this;
            context.ChannelKey = genreId;
            // A previous logo download is cancelled first; the 100 ms delay lets that work observe
            // the token before the field is cleared. A new source is created further down.
            if (this._logoCancelToken != null && !this._logoCancelToken.IsCancellationRequested)
            {
                this._logoCancelToken.Cancel(false);
                await Task.Delay(100);
                this._logoCancelToken = null;
            }
            // An empty genre id is treated as the all-categories key, so the PIN check below also
            // covers it.
            if (context.ChannelKey.IsNullOrEmpty())
            {
                context.ChannelKey = Strings.AllCategoriesKey;
            }
            // Any active search filter is cleared before a new list is loaded.
            if (this.FilterText.Any())
            {
                this.SearchBoxClear();
            }
            string pin = MainWindow.ConfigMng.Instance.Pin;
            // The PIN is needed only when one is configured and the request is for all categories,
            // or the genre name contains any adult category word, matched case-insensitively. For
            // example, a call with an empty genreId becomes AllCategoriesKey and prompts.
            if (pin.Any() && (context.ChannelKey == Strings.AllCategoriesKey || genreName.IndexOfAnyArrayInsensitive(Strings.AdultCategoryWords) != -1))
            {
                MsgBoxResult msgBoxResult = await PinDialog.Show(pin, this);
                // Any result other than Yes aborts the load. Only No shows the PIN error; other
                // results return silently.
                if (msgBoxResult != MsgBoxResult.Yes)
                {
                    if (msgBoxResult == MsgBoxResult.No)
                    {
                        this.NotificationMessage = this._playerPinErrorMessage;
                    }
                    return;
                }
            }
            // Shows the genre label, a space and the genre name; an empty name leaves the current
            // notification unchanged.
            if (!genreName.IsNullOrEmpty())
            {
                this.NotificationMessage = StringExtensions.StringConcat(new string[]
                {
                    this._playerGenreString,
                    " ",
                    genreName
                });
            }
            // The running portal request is cancelled in the same way as the logo work above
            // before fresh sources are made.
            if (this._magCancelToken != null && !this._magCancelToken.IsCancellationRequested)
            {
                this._magCancelToken.Cancel(false);
                await Task.Delay(100);
                this._magCancelToken = null;
            }
            // Both sources are recreated together. The portal token is also passed to Task.Run, so
            // the load does not start if it is cancelled first.
            this._magCancelToken = new CancellationTokenSource();
            this._logoCancelToken = new CancellationTokenSource();
            context.PleaseWaitPage = new PleaseWait();
            // Pressing Cancel on the wait page goes to the context, which owns the cancellation of
            // this load.
            context.PleaseWaitPage.CancelClick += context.OnCancelClick;
            this.AddPage(context.PleaseWaitPage);
            // The old channels are removed and the view refreshed before loading, so stale entries
            // are not shown during the wait.
            this._liveCollectionEntry.Clear();
            this.LiveSourceCollectionView.Refresh();
            // The favourite toggle starts checked only when at least one favourite exists.
            context.FavoriteChecked = this._favoriteCollectionEntry.Count > 0;
            context.FavoriteVisibility = Visibility.Visible;
            await Task.Run(new Func<Task>(context.LoadPlaylistAsync), this._magCancelToken.Token);
        }

        /// <summary>
        /// Shows a wait page without a cancel button and plays a clone of the ReloadAnimate
        /// storyboard on ReloadPathAcc, so the shared resource itself is not started. It then
        /// resets the portal session and removes the page.
        /// </summary>
        private async Task ReloadAccount()
        {
            PleaseWait pleaseWait = new PleaseWait();
            pleaseWait.CancelButton.Visibility = Visibility.Collapsed;
            this.AddPage(pleaseWait);
            Storyboard storyboardResource = this.GetStoryboardResource<Storyboard>("ReloadAnimate");
            if (storyboardResource != null)
            {
                storyboardResource.Clone().Begin(this.ReloadPathAcc);
            }
            await PortalClient.GetInstance().ResetSessionAsync(default(CancellationToken));
            pleaseWait.IsArcsActive = false;
            this.RemovePage();
        }

        private sealed partial class CategoryLoadContext
        {
            public LocalPlayer Owner;

            /// <summary>
            /// Untyped list whose elements are read as XtreamCategory or MagGenre, depending on the
            /// owner's account type.
            /// </summary>
            public System.Collections.IList Items;

            /// <summary>
            /// Copied into each added entry's LogoSize.
            /// </summary>
            public double Position;

            /// <summary>
            /// Copied into each added entry's LogoVisible.
            /// </summary>
            public Visibility TargetVisibility;

            internal Task LoadAsync(XtreamCategory category, int index)
            {
                return this.AddXtreamCategoryAsync(index, category);
            }

            internal Task LoadAsync(MagGenre genre, int index)
            {
                return this.AddMagGenreAsync(index, genre);
            }

            /// <summary>
            /// Snapshots the live collection into a new list (an empty list when there are no
            /// entries), so later clears of the collection do not change the saved category list.
            /// It then enables the back button.
            /// </summary>
            internal void ApplyLiveCategory()
            {
                this.Owner._liveCategory = ((this.Owner._liveCollectionEntry.Count > 0) ? new List<M3UEntry>(this.Owner._liveCollectionEntry) : new List<M3UEntry>());
                this.Owner.BackLiveCategory.IsEnabled = true;
            }

            /// <summary>
            /// UserPass accounts read Items as Xtream categories; every other account type reads
            /// them as MAG genres.
            /// </summary>
            internal async Task LoadAsync()
            {
                if (this.Owner.AccountType == PortalType.UserPass)
                {
                    await this.Items.ForEachAsync(new Func<XtreamCategory, int, Task>(this.LoadAsync), 1, default(CancellationToken));
                }
                else
                {
                    await this.Items.ForEachAsync(new Func<MagGenre, int, Task>(this.LoadAsync), 1, default(CancellationToken));
                }
                // Runs after the loop has been awaited, so the snapshot includes every added
                // category.
                DispatcherHelper.InvokeOnUI(new Action(this.ApplyLiveCategory));
            }

            /// <summary>
            /// Captures the index and category in an adder object so the UI-thread callback adds
            /// exactly this item; Send priority places it ahead of normal dispatcher work.
            /// </summary>
            private async Task AddXtreamCategoryAsync(int index, XtreamCategory category)
            {
                await DispatcherHelper.RunAsyncOnUI(new Action(new LocalPlayer.XtreamLiveCategoryAdder
                {
                    Context = this,
                    Index = index,
                    Category = category
                }.AddEntry), DispatcherPriority.Send);
            }

            private async Task AddMagGenreAsync(int index, MagGenre genre)
            {
                await DispatcherHelper.RunAsyncOnUI(new Action(new LocalPlayer.MagGenreAdder
                {
                    context = this,
                    index = index,
                    genre = genre
                }.AddLiveEntry), DispatcherPriority.Send);
            }
        }

        /// <summary>
        /// Adds a series folder entry for an Xtream category: no URL, the folder bitmap as logo,
        /// and the category id stored as the entry Id. Size and visibility come from the owning
        /// loader.
        /// </summary>
        private sealed class SeriesCategoryAdder
        {
            internal void AddEntry()
            {
                this.Owner.player._seriesCollectionEntry.Add(new M3UEntry
                {
                    Index = this.Index,
                    Title = this.Category.category_name,
                    Url = null,
                    LogoUrl = null,
                    LogoSize = this.Owner.logoSize,
                    Logo = this.Owner.player._fileFolderBitmapLogo,
                    LogoVisible = this.Owner.logoVisibility,
                    Id = this.Category.category_id.ToString(),
                    Series = null,
                    StreamType = null,
                    Description = null,
                    UseHttpTmpLink = 0,
                    UrlType = UrlTypeEnum.Series
                });
            }

            public int Index;

            public XtreamCategory Category;

            public LocalPlayer.SeriesCategoryLoader Owner;
        }

        private sealed class DroppedFileContext
        {
            /// <summary>
            /// Plain string equality, so two null values also match.
            /// </summary>
            internal bool MatchesTrack(string track)
            {
                return track == this.TargetTrack;
            }

            public string Title;

            public string TargetTrack;

            public int Index;

            public LocalPlayer Player;
        }

        private sealed class VodCategoryLoadContext
        {
            /// <summary>
            /// Cancels both shared tokens without clearing them, then queues the wait-page removal
            /// through CheckBeginInvokeOnUI.
            /// </summary>
            internal void OnCancelClick(object sender, RoutedEventArgs e)
            {
                this.Player._modeVod = 1;
                if (this.Player._magCancelToken != null && !this.Player._magCancelToken.IsCancellationRequested)
                {
                    this.Player._magCancelToken.Cancel(false);
                }
                if (this.Player._logoCancelToken != null && !this.Player._logoCancelToken.IsCancellationRequested)
                {
                    this.Player._logoCancelToken.Cancel(false);
                }
                DispatcherHelper.CheckBeginInvokeOnUI(new Action(this.ClosePleaseWait));
            }

            internal void ClosePleaseWait()
            {
                this.PleaseWait.IsArcsActive = false;
                this.Player.RemovePage();
            }

            /// <summary>
            /// User/password accounts load the whole VOD playlist for Key; other accounts load the
            /// single page given by PageNumber. The list is refreshed on the UI thread, and the
            /// returned task is awaited before the portal token is retired.
            /// </summary>
            internal async Task LoadAndRefreshAsync()
            {
                LocalPlayer.VodPlaylistContext loadContext = new LocalPlayer.VodPlaylistContext();
                loadContext.Loader = this;
                PlaylistData playlist;
                if (this.Player.AccountType == PortalType.UserPass)
                {
                    playlist = await XtreamPortalClient.GetInstance().LoadVodPlaylistAsync(this.Key, this.Player._magCancelToken.Token);
                }
                else
                {
                    playlist = await PortalClient.GetInstance().LoadPagedPlaylistAsync(this.Key, this.PageNumber, this.Player._magCancelToken.Token);
                }
                loadContext.Playlist = playlist;
                await DispatcherHelper.InvokeSynchronouslyOnUI<Task>(new Func<Task>(loadContext.RefreshVodAsync), DispatcherPriority.Send);
                // The portal token is cancelled and cleared once the playlist is shown, which
                // marks this load as finished.
                if (this.Player._magCancelToken != null && !this.Player._magCancelToken.IsCancellationRequested)
                {
                    this.Player._magCancelToken.Cancel(false);
                    await Task.Delay(100);
                    this.Player._magCancelToken = null;
                }
                // Logos are fetched only when enabled and the logo token is still live. Otherwise
                // the logo token is cancelled if needed and set to null.
                if (this.Player.IsLogoEnabled && this.Player._logoCancelToken != null && !this.Player._logoCancelToken.IsCancellationRequested)
                {
                    await this.Player.UpdateLogo(UrlTypeEnum.Vod, this.Player._logoCancelToken.Token);
                }
                else if (this.Player._logoCancelToken != null)
                {
                    if (!this.Player._logoCancelToken.IsCancellationRequested)
                    {
                        this.Player._logoCancelToken.Cancel(false);
                        await Task.Delay(100);
                    }
                    this.Player._logoCancelToken = null;
                }
            }

            public LocalPlayer Player;

            public PleaseWait PleaseWait;

            public string Key;

            public int PageNumber;
        }

        private sealed class SubTrackMenuBuilder
        {
            /// <summary>
            /// Tracks with an empty key are skipped. The key becomes the menu header, and the item
            /// whose value equals SelectedValue is checked.
            /// </summary>
            internal void AddSubTrackItem(KeyValuePair<string, string> track)
            {
                if (StringExtensions.Any(track.Key))
                {
                    System.Windows.Controls.MenuItem menuItem = new System.Windows.Controls.MenuItem
                    {
                        Header = track.Key
                    };
                    if (this.SelectedValue == track.Value)
                    {
                        menuItem.IsChecked = true;
                    }
                    menuItem.Click += this.Player.SubTrack_Click;
                    this.Player.SubTrackMenu.Items.Add(menuItem);
                }
            }

            public string SelectedValue;

            public LocalPlayer Player;
        }

        private sealed class EpgMatcher
        {
            /// <summary>
            /// Uses a half-open interval. With start 100 and stop 200, a timestamp of 199 matches
            /// but 200 does not, so an adjacent item starting at 200 claims that moment.
            /// </summary>
            internal bool IsCurrentEpg(MagEpgItem item)
            {
                return item.start_timestamp <= this.Timestamp && item.stop_timestamp > this.Timestamp;
            }

            public long Timestamp;
        }

        private sealed class LiveListReplacer
        {
            internal void ApplyLiveList()
            {
                // Replaces the whole live list under the current portal token, then disables the
                // VOD tab and hides the back-to-category button.
                this.Owner.player._liveCollectionEntry.ReplaceRange(this.Entries, this.Owner.player._magCancelToken.Token);
                this.Owner.player.VodTabItem.IsEnabled = false;
                this.Owner.player.BackLiveCategory.Visibility = Visibility.Collapsed;
            }

            public List<M3UEntry> Entries;

            public LocalPlayer.DownloadSource Owner;
        }

        private sealed class EpgItemContext
        {
            public MagEpgItem EpgItem;

            public LocalPlayer Player;
        }

        private sealed class XtreamLiveCategoryAdder
        {
            /// <summary>
            /// Adds a live folder entry for an Xtream category, with the category id as the entry
            /// Id; logo size and visibility come from the load context.
            /// </summary>
            internal void AddEntry()
            {
                this.Context.Owner._liveCollectionEntry.Add(new M3UEntry
                {
                    Index = this.Index,
                    Title = this.Category.category_name,
                    Url = null,
                    LogoUrl = null,
                    LogoSize = this.Context.Position,
                    Logo = this.Context.Owner._fileFolderBitmapLogo,
                    LogoVisible = this.Context.TargetVisibility,
                    Id = this.Category.category_id.ToString(),
                    Series = null,
                    StreamType = null,
                    Description = null,
                    UseHttpTmpLink = 0,
                    UrlType = UrlTypeEnum.Live
                });
            }

            public int Index;

            public XtreamCategory Category;

            public LocalPlayer.CategoryLoadContext Context;
        }

        private sealed class MagCategoryAdder
        {
            /// <summary>
            /// Unlike the Xtream adders, the MAG category id goes into StreamType and Id stays
            /// null, so code reading these entries must check StreamType.
            /// </summary>
            internal void AddEntry()
            {
                this.Owner.player._seriesCollectionEntry.Add(new M3UEntry
                {
                    Index = this.Index,
                    Title = this.Category.title,
                    Url = null,
                    LogoUrl = null,
                    LogoSize = this.Owner.logoSize,
                    Logo = this.Owner.player._fileFolderBitmapLogo,
                    LogoVisible = this.Owner.logoVisibility,
                    Id = null,
                    Series = null,
                    StreamType = this.Category.id,
                    Description = null,
                    UseHttpTmpLink = 0,
                    UrlType = UrlTypeEnum.Series
                });
            }

            public int Index;

            public MagCategory Category;

            public LocalPlayer.SeriesCategoryLoader Owner;
        }

        private sealed partial class DroppedPlaylistLoader
        {
            /// <summary>
            /// Only the portal token is cancelled here; the wait page is closed through
            /// CheckBeginInvokeOnUI.
            /// </summary>
            internal void OnCancelClick(object sender, RoutedEventArgs e)
            {
                if (this.Context.Player._magCancelToken != null && !this.Context.Player._magCancelToken.IsCancellationRequested)
                {
                    this.Context.Player._magCancelToken.Cancel();
                }
                DispatcherHelper.CheckBeginInvokeOnUI(new Action(this.HidePleaseWait));
            }

            internal void HidePleaseWait()
            {
                this.PleaseWait.IsArcsActive = false;
                this.Context.Player.RemovePage();
            }

            /// <summary>
            /// Stops the arcs and removes the page, in the same steps as HidePleaseWait.
            /// </summary>
            internal void RemoveWaitPage()
            {
                this.PleaseWait.IsArcsActive = false;
                this.Context.Player.RemovePage();
            }

            public PleaseWait PleaseWait;

            public LocalPlayer.DroppedFileContext Context;
        }
    }
}

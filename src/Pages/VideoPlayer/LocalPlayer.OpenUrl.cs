/*
 * Opens a playlist entry in the page's mpv-backed player. It resets the UI and any earlier
 * playback, then works out a playable link from the account type and the entry kind, fills the EPG
 * lists, applies the stored picture and repeat settings, and loads and resumes the stream. Mac
 * portal accounts resolve links through PortalClient, resetting the session and retrying once when
 * a lookup returns nothing. UserPass accounts build the link through XtreamPortalClient, and other
 * accounts use the trimmed entry URL. One CancellationTokenSource in _playCancelToken serves the
 * network calls of a single open and is disposed in the finally block, while IsOpeningUrl turns
 * away calls that arrive during an open.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Security.Policy;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Media.Animation;
using libmpv;
using libmpv.Extensions;
using belreren.Controls;
using belreren.Events;
using belreren.Extensions;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using Application = System.Windows.Application;
using Clipboard = System.Windows.Clipboard;
using Control = System.Windows.Controls.Control;
using Image = System.Windows.Controls.Image;
using MessageBox = System.Windows.MessageBox;
namespace belreren.Pages.VideoPlayer
{
	public partial class LocalPlayer : Page, INotifyPropertyChanged
	{
		/// <summary>
		/// Declared async void, so callers cannot await it or observe when it finishes. The flag is
		/// checked and set before the first await, so a call made while another open is still
		/// running returns at once.
		/// </summary>
		private static async void OpenUrlAsync(M3UEntry m3uEntry, LocalPlayer mp)
		{
			if (mp.IsOpeningUrl) return;
			mp.IsOpeningUrl = true;
			mp.IsBuffering = false;
			mp.ItemSubDownload.IsEnabled = false;
			mp.AspectMenu.IsEnabled = false;
			mp.CropMenu.IsEnabled = false;
			// InitializeEvent runs only on the first open of this page; IsInstallEvent stops later
			// opens from running it again.
			if (!mp.IsInstallEvent)
			{
				mp.InitializeEvent();
				mp.IsInstallEvent = true;
			}
			// Logos are cleared in every view so the previous entry's logo does not stay up while
			// the new one loads, or when logos are disabled.
			mp.LogoImg.Visibility = Visibility.Collapsed;
			mp.NotificationsEpgInfo.LogoImage.Visibility = Visibility.Collapsed;
			mp.LogoImg.Source = null;
			mp.NotificationsEpgInfo.LogoImage.Source = null;
			mp.EpgViewInfo.LogoChannelView.Source = null;
			mp.EpgViewInfo.LogoChannelView.Visibility = Visibility.Collapsed;
			mp.EpgTimeTableView.LogoChannelView.Source = null;
			mp.EpgTimeTableView.LogoVisibility = Visibility.Collapsed;
			// RepeatOne is only a default here; once a link is resolved it is replaced by the
			// configured mode.
			mp.RepeatMode = RepeatModeKind.RepeatOne;
			mp.RecordingStop_Click(null, new RoutedEventArgs());
			if (mp._positionUpdate != null && mp._positionUpdate.IsEnabled)
			{
				mp._positionUpdate.Stop();
			}
			// A playing stream is reset, with a 100 ms pause before continuing. EpgNotification is
			// cleared only when nothing was playing.
			if (mp._player.IsPlaying)
			{
				mp.ResetPlayer();
				await Task.Delay(100);
			}
			else
			{
				mp.EpgNotification = null;
			}
			try
			{
				// Failures while setting these properties are swallowed so subtitle setup can
				// never block the open.
				mp._player.Api.SetPropertyString("sub-visibility", "yes");
				mp._player.Api.SetPropertyString("sid", "yes");
			}
			catch
			{
			}
			// RecallEntry keeps the entry that was current before this open.
			mp.RecallEntry = mp.CurrentEntry;
			try
			{
				try
				{
					// A null entry or an empty URL skips all the work below; the finally block
					// still clears IsOpeningUrl.
					if (m3uEntry != null && m3uEntry.Url.Any())
					{
						M3UEntry m3UEntry = m3uEntry;
						bool isTvArchive = m3UEntry.UrlType == UrlTypeEnum.TvArchive;
						// TV archive opens leave CurrentEntry pointing at the entry opened before
						// them.
						if (!isTvArchive)
						{
							mp.CurrentEntry = m3uEntry;
						}
						// Any leftover source is cancelled, given 100 ms, disposed and replaced,
						// so every open gets its own token.
						if (mp._playCancelToken != null)
						{
							if (!mp._playCancelToken.IsCancellationRequested)
							{
								mp._playCancelToken.Cancel();
								await Task.Delay(100);
							}
							mp._playCancelToken.Dispose();
							mp._playCancelToken = null;
						}
						mp._playCancelToken = new CancellationTokenSource();
						PlayEntry playEntry = null;
						string item = null;
						if (mp.AccountType == PortalType.Mac)
						{
							if (isTvArchive)
							{
								playEntry = await PortalClient.GetInstance().LoadStreamEntryAsync(UrlTypeEnum.TvArchive, m3uEntry.Url, string.Empty, m3uEntry.Id, mp._playCancelToken.Token);
								if (playEntry != null)
								{
									item = playEntry.Link;
								}
							}
							else if (m3uEntry.UrlType == UrlTypeEnum.Live)
							{
								// A temporary link is requested when the entry's flag is non-zero
								// or the URL contains one of the markers. For example, a URL
								// ending in ".ts" gives an index other than -1, so the flag
								// becomes true.
								bool useTmpLink = m3uEntry.UseHttpTmpLink != 0;
								if (!useTmpLink)
								{
									useTmpLink = m3uEntry.Url.IndexOfAnyArray(new string[3]
									{
										"extension=ts",
										"extension=m3u8",
										".ts"
									}) != -1;
								}
								// If the first lookup returns null, the session is reset and the
								// lookup is tried once more. If that also fails, the entry URL
								// passed through FixUrl is used instead.
								if (useTmpLink)
								{
									playEntry = await PortalClient.GetInstance().LoadStreamEntryAsync(UrlTypeEnum.Live, m3uEntry.Url, "HTTP_TMP_LINK", m3uEntry.Id, mp._playCancelToken.Token);
									if (playEntry != null)
									{
										item = playEntry.Link;
									}
									else
									{
										await PortalClient.GetInstance().ResetSessionAsync(mp._playCancelToken.Token);
										playEntry = await PortalClient.GetInstance().LoadStreamEntryAsync(UrlTypeEnum.Live, m3uEntry.Url, "HTTP_TMP_LINK", m3uEntry.Id, mp._playCancelToken.Token);
										item = ((playEntry != null) ? playEntry.Link : LocalPlayer.FixUrl(m3uEntry.Url));
									}
								}
								else
								{
									// The URL is played directly here. The short EPG is fetched
									// only to build a PlayEntry that carries programme data, and
									// no PlayEntry is built when the EPG is empty.
									item = LocalPlayer.FixUrl(m3uEntry.Url);
									List<MagEpgItem> epgItems = await PortalClient.GetInstance().LoadShortEpgAsync(m3uEntry.Id, mp._playCancelToken.Token);
									bool hasEpgItems = epgItems != null && epgItems.Count > 0;
									if (hasEpgItems)
									{
										playEntry = new PlayEntry(item, epgItems);
									}
								}
							}
							else if (m3uEntry.UrlType == UrlTypeEnum.Vod && !m3uEntry.Url.IsHttp())
							{
								// VOD lookup retries in the same way as live, but has no URL
								// fallback. If both lookups return null, item stays null and
								// nothing is loaded below.
								playEntry = await PortalClient.GetInstance().LoadStreamEntryAsync(UrlTypeEnum.Vod, m3uEntry.Url, "HTTP_TMP_LINK", m3uEntry.Id, mp._playCancelToken.Token);
								if (playEntry != null)
								{
									item = playEntry.Link;
								}
								else
								{
									await PortalClient.GetInstance().ResetSessionAsync(mp._playCancelToken.Token);
									playEntry = await PortalClient.GetInstance().LoadStreamEntryAsync(UrlTypeEnum.Vod, m3uEntry.Url, "HTTP_TMP_LINK", m3uEntry.Id, mp._playCancelToken.Token);
									if (playEntry != null)
									{
										item = playEntry.Link;
									}
								}
							}
							else if (m3uEntry.UrlType == UrlTypeEnum.Series && !m3uEntry.Url.IsHttp())
							{
								// Series lookups pass the entry Id where the other kinds pass
								// "HTTP_TMP_LINK" or an empty string.
								playEntry = await PortalClient.GetInstance().LoadStreamEntryAsync(UrlTypeEnum.Series, m3uEntry.Url, m3uEntry.Id, m3uEntry.Id, mp._playCancelToken.Token);
								if (playEntry != null)
								{
									item = playEntry.Link;
								}
								else
								{
									await PortalClient.GetInstance().ResetSessionAsync(mp._playCancelToken.Token);
									playEntry = await PortalClient.GetInstance().LoadStreamEntryAsync(UrlTypeEnum.Series, m3uEntry.Url, m3uEntry.Id, m3uEntry.Id, mp._playCancelToken.Token);
									if (playEntry != null)
									{
										item = playEntry.Link;
									}
								}
							}
							else
							{
								// Any remaining case, such as HTTP VOD or series URLs and
								// clipboard entries, plays the fixed-up entry URL.
								item = LocalPlayer.FixUrl(m3uEntry.Url);
							}
						}
						else
						{
							// On UserPass accounts, clipboard entries are played as typed instead
							// of being rebuilt through the Xtream portal.
							bool isXtreamStream = mp.AccountType == PortalType.UserPass && m3uEntry.UrlType != UrlTypeEnum.Clipboard;
							if (!isXtreamStream)
							{
								item = m3uEntry.Url.TrimFast();
							}
							else
							{
								IPlaylistPortal portal = XtreamPortalClient.GetInstance();
								string url = m3uEntry.Url;
								UrlTypeEnum urlType = m3uEntry.UrlType;
								string streamType = m3uEntry.StreamType;
								string liveStreamId;
								// Live streams pass "0" as the id to BuildStreamUrl, and all other
								// kinds pass the entry Id.
								if (m3uEntry.UrlType != UrlTypeEnum.Live)
								{
									liveStreamId = m3uEntry.Id;
								}
								else
								{
									liveStreamId = "0";
								}
								item = portal.BuildStreamUrl(url, urlType, streamType, liveStreamId);
							}
						}
						mp._epgItemTemp = null;
						bool hasEpgListItems = mp.EpgListItems != null && mp.EpgListItems.Count > 0;
						if (hasEpgListItems)
						{
							mp.EpgListItems.Clear();
						}
						// Archive opens keep the time table, because its selected day is read
						// later to find the archived programme.
						bool clearTimeTable = mp.EpgTimeTableView.EpgData.Count > 0 && !isTvArchive;
						if (clearTimeTable)
						{
							mp.EpgTimeTableView.EpgData.Clear();
							mp.EpgTimeTableView.SelectedEpgData = string.Empty;
							mp.EpgTimeTableView.YesterdayVisibility = Visibility.Collapsed;
							mp.EpgTimeTableView.AfterYesterdayVisibility = Visibility.Collapsed;
							mp.EpgTimeTableView.OldYesterdayVisibility = Visibility.Collapsed;
						}
						// With no resolved link, nothing is loaded and no message is shown, so
						// only the earlier reset state remains.
						bool hasUrl = !item.IsNullOrEmpty();
						if (hasUrl)
						{
							bool enableCopy = !mp.ItemCopyToClipboard.IsEnabled;
							if (enableCopy)
							{
								mp.ItemCopyToClipboard.IsEnabled = true;
							}
							// Volume comes from the page. Contrast, brightness, saturation and hue
							// come from config and are cast to long for the player.
							mp._player.Volume = mp.VolumePlayer;
							mp._player.Contrast = (long)MainWindow.ConfigMng.Instance.Contrast;
							mp._player.Brightness = (long)MainWindow.ConfigMng.Instance.Brightness;
							mp._player.Saturation = (long)MainWindow.ConfigMng.Instance.Saturation;
							mp._player.Hue = (long)MainWindow.ConfigMng.Instance.Hue;
							try
							{
								// Config values other than RepeatOne or RepeatAll fall to
								// RepeatOff. Only RepeatOne loops the file, with int.MaxValue, and
								// the other modes set Loop to 0.
								switch (MainWindow.ConfigMng.Instance.RepeatMode)
								{
								case (int)RepeatModeKind.RepeatOne:
									mp.RepeatMode = RepeatModeKind.RepeatOne;
									mp.RepeatPath.Data = mp.GetStoryboardResource<Geometry>("GeometryRepeatOne");
									break;
								case (int)RepeatModeKind.RepeatAll:
									mp.RepeatMode = RepeatModeKind.RepeatAll;
									mp.RepeatPath.Data = mp.GetStoryboardResource<Geometry>("GeometryRepeatAll");
									break;
								default:
									mp.RepeatMode = RepeatModeKind.RepeatOff;
									mp.RepeatPath.Data = mp.GetStoryboardResource<Geometry>("GeometryRepeatOff");
									break;
								}
								mp._player.Loop = mp.RepeatMode == RepeatModeKind.RepeatOne ? int.MaxValue : 0;
							}
							catch
							{
							}
							mp.FullChannelName.Text = m3uEntry.Title;
							mp.NotificationMessage = mp._progressBarLoadingString;
							mp.MediaLoadedVisibility = Visibility.Visible;
							mp.ToggleIsPlaying = true;
							mp.IsBuffering = true;
							bool isLogoEnabled = mp.IsLogoEnabled;
							if (isLogoEnabled)
							{
								mp.LogoImg.Visibility = Visibility.Visible;
								Image logoImg = mp.LogoImg;
								// The logo download uses the play token and a 5000 limit. A null
								// result falls back to the not-available bitmap, and the chosen
								// image is then copied into the other three views.
								ImageSource imageSource = await m3uEntry.LogoUrl.DownloadRemoteImageAsync(mp._stbUserAgent, mp._playCancelToken.Token, 5000);
								logoImg.Source = imageSource ?? mp._notAvailableBitmapLogo;
								logoImg = null;
								mp.NotificationsEpgInfo.LogoImage.Source = mp.LogoImg.Source;
								mp.NotificationsEpgInfo.LogoImage.Visibility = Visibility.Visible;
								mp.EpgViewInfo.LogoChannelView.Source = mp.LogoImg.Source;
								mp.EpgViewInfo.LogoChannelView.Visibility = Visibility.Visible;
								mp.EpgTimeTableView.LogoChannelView.Source = mp.LogoImg.Source;
								mp.EpgTimeTableView.LogoVisibility = Visibility.Visible;
							}
							bool isLiveOrArchive = m3uEntry.UrlType == UrlTypeEnum.Live || isTvArchive;
							if (isLiveOrArchive)
							{
								// For archives, the EPG item is taken from the selected day's
								// table entry whose name equals the title shown. Otherwise it is
								// the programme covering now, or the first programme if none does.
								// For example, with 10:00–11:00 and 11:00–12:00 at 10:30, the
								// first one is chosen.
								bool hasPlayEpg = playEntry?.Epg != null && playEntry.Epg.Count > 0;
								if (hasPlayEpg)
								{
									if (isTvArchive && mp._epgDictionary.TryGetValue(m3uEntry.Id, out var keyValuePair))
									{
										List<MagEpgDataTableItem> list = mp.EpgTimeTableView.SelectedEpgData == null ? null : keyValuePair.Value.GetValueOrDefault(mp.EpgTimeTableView.SelectedEpgData);
										MagEpgDataTableItem epg = list?.FirstOrDefaultEnumerable((MagEpgDataTableItem x) => x.name == mp.FullChannelName.Text);
										if (epg != null)
										{
											mp._epgItemTemp = new MagEpgItem
											{
												name = epg.name,
												descr = epg.descr,
												t_time = epg.start_timestamp.FromUnixTimestamp(),
												t_time_to = epg.stop_timestamp.FromUnixTimestamp(),
												time = epg.time,
												time_to = epg.time_to
											};
										}
									}
									if (mp._epgItemTemp == null)
									{
										DateTime dateTime = UnixtimeExtensions.UnixTimestamp();
										mp._epgItemTemp = playEntry.EpgFirstOrDefault((MagEpgItem x) => x.t_time <= dateTime && x.t_time_to >= dateTime);
										bool noCurrentEpg = mp._epgItemTemp == null;
										if (noCurrentEpg)
										{
											mp._epgItemTemp = playEntry.Epg[0];
										}
									}
									mp.EpgListItems.ReplaceRange(playEntry.Epg, default(CancellationToken));
								}
								else if (mp.AccountType == PortalType.UserPass)
								{
									// UserPass accounts without portal EPG fetch Xtream listings.
									// Titles and descriptions are base64-decoded and times are
									// formatted as "dd.MM.yyyy HH:mm". The first listing becomes
									// the current item.
									XtreamEpgListings listings = await XtreamPortalClient.GetInstance().GetEpgListingsAsync(m3uEntry.Url, default(CancellationToken));
									if (listings?.epg_listings != null && listings.epg_listings.Count > 0)
									{
										mp.EpgListItems.Clear();
										listings.epg_listings.ForEachEnumerable(delegate (XtreamEpgItems listing)
										{
											listing.title = listing.title.FromBase64();
											listing.description = listing.description.FromBase64();
											DateTime date = listing.start_timestamp.FromUnixTimestamp();
											DateTime date2 = listing.stop_timestamp.FromUnixTimestamp();
											mp.EpgListItems.Add(new MagEpgItem
											{
												name = listing.title,
												descr = listing.description,
												t_time_to = date2,
												time_to = date2.ToString("dd.MM.yyyy HH:mm"),
												t_time = date,
												time = date.ToString("dd.MM.yyyy HH:mm")
											}, default(CancellationToken));
										}, mp._playCancelToken.Token);
										bool hasListingItems = mp.EpgListItems.Count > 0;
										if (hasListingItems)
										{
											mp._epgItemTemp = mp.EpgListItems[0];
										}
									}
								}
							}
							else if (m3uEntry.UrlType != UrlTypeEnum.Clipboard && m3uEntry.Id.Any())
							{
								// Non-live entries other than clipboard ones that have an Id get a
								// single EPG item built from their title and description.
								mp._epgItemTemp = new MagEpgItem
								{
									name = m3uEntry.Title,
									descr = m3uEntry.Description
								};
								mp.EpgListItems.Replace(mp._epgItemTemp, default(CancellationToken));
							}
							mp._player.UserAgent = mp._playerUserAgent;
							// A proxy is set only when HttpProxy is an HTTP URL; otherwise the
							// player's proxy setting is left as it is.
							bool useProxy = mp.HttpProxy.IsHttp();
							if (useProxy)
							{
								mp._player.HttpProxy = mp.HttpProxy;
							}

							// Zoom and crop are reset after Load, and the crop menu is updated to
							// match the empty crop.
							mp._player.Load(item, m3uEntry.Title, true);
							mp._player.Resume();
							bool resetZoom = mp._videoZoom != 0.0;
							if (resetZoom)
							{
								mp._videoZoom = 0.0;
								mp._player.VideoZoom = mp._videoZoom;
							}
							bool resetCrop = !mp._cropVideo.IsNullOrEmpty();
							if (resetCrop)
							{
								mp._player.CropVideo = string.Empty;
								mp._cropVideo = string.Empty;
								mp.VideoCropMenu(string.Empty);
							}
							// The time table is refreshed only for live Mac entries that are not
							// archives.
							bool updateTimeTable = m3uEntry.UrlType == UrlTypeEnum.Live && mp.AccountType == PortalType.Mac && !isTvArchive;
							if (updateTimeTable)
							{
								mp.UpdateEpgTimeTable(m3uEntry, default(CancellationToken));
							}
						}

						playEntry = null;
						item = null;
					}
				}
				catch (Exception ex)
				{
					// The message is logged, then wrapped once for display. When it is longer than
					// 70 characters, it breaks at the last space within the first 70. For example,
					// a space at index 64 gives characters 0–63, a blank line, then the text from
					// index 65. Messages without such a space are shown unbroken.
					mp._player.Stop();
					mp.IsBuffering = false;
					string text = ex.Message.TrimFast();
					MainWindow.Log.Write("ShowErrorExtensions: " + text);
					bool isLongMessage = text.Length > 70;
					if (isLongMessage)
					{
						int spaceIndex = text.UnsafeSubstring(0, 70).LastIndexOf(' ');
						bool hasSpace = spaceIndex != -1;
						if (hasSpace)
						{
							text = text.UnsafeSubstring(0, spaceIndex) + "\n\n" + text.UnsafeSubstring(spaceIndex + 1, text.Length - (spaceIndex + 1));
						}
					}
					mp.NotificationMessage = text;
				}
			}
			finally
			{
				// This runs on success, on error and when the entry is skipped. The token is
				// disposed and cleared, and IsOpeningUrl is reset so the next open can go ahead.
				if (mp._playCancelToken != null)
				{
					mp._playCancelToken.Dispose();
					mp._playCancelToken = null;
				}
				mp.IsOpeningUrl = false;
			}
		}
	}
}

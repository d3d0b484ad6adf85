using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using libmpv.Extensions;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using static belreren.MainWindow;

// The requests of the Stalker/MAG portal protocol. The endpoint (GetEndpoint) is set by LoadPortalAsync.
public sealed partial class PortalClient
{
	private string deviceId = string.Empty;

	private enum StreamKind
	{
		Standard,
		Extended
	}

	public string GetDeviceId()
	{
		return this.deviceId;
	}

	public void SetDeviceId(string c)
	{
		this.deviceId = c.TrimFast();
	}

	private async Task<MagToken> LoadTokenAsync(CancellationToken ct)
	{
		Uri uri;
		if (!Uri.TryCreate(this.GetEndpoint(), UriKind.Absolute, out uri))
		{
			return null;
		}
		this.cookieDomain = uri.Host;
		MagResponse<MagToken> response = await this.RequestJsonAsync<MagResponse<MagToken>>(this.GetEndpoint(), "type=stb&action=handshake&token=&JsHttpRequest=1-xml", ct);
		if (response == null || response.js == null)
		{
			return null;
		}
		this.SetHandshakeRandom(response.js.random);
		return response.js;
	}

	private async Task<string> LoadProfileAsync(CancellationToken ct)
	{
		string mac = this.GetMac();
		string serial = this.GetSerialNumber().Any() ? this.GetSerialNumber() : Hash.Md5Hash(mac, 13, 'A', StringExtensions.Empty);
		string device = this.GetDeviceId().Any() ? this.GetDeviceId() : Hash.Sha256Hash(mac, 0, 'A', StringExtensions.Empty);
		string device2 = this.GetDeviceId2().Any() ? this.GetDeviceId2() : Hash.Sha256Hash(serial, 0, 'A', StringExtensions.Empty);
		string signature = Hash.Sha256Hash(serial + mac, 0, 'A', StringExtensions.Empty);
		string metrics = "{\"mac\":\"" + mac + "\",\"sn\":\"" + serial + "\",\"type\":\"STB\",\"model\":\"" + this.GetStbModel() + "\",\"uid\":\"" + device + "\",\"random\":\"" + this.GetHandshakeRandom() + "\"}";
		string query = "type=stb&action=get_profile&hd=1&ver=" + this.EscapeValue(this.GetFirmware()) + "&num_banks=2&sn=" + serial + "&stb_type=" + this.GetStbModel()
			+ "&image_version=218&video_out=hdmi&device_id=" + device + "&device_id2=" + device2 + "&signature=" + signature
			+ "&auth_second_step=1&hw_version=1.7-BD-00&not_valid_token=0&client_type=STB&hw_version_2=" + Hash.Sha1Hash(mac, 0, 'A', StringExtensions.Empty)
			+ "&timestamp=" + DateTimeOffset.UtcNow.ToUnixTimeSeconds().ToString() + "&api_signature=262&metrics=" + Uri.EscapeDataString(metrics) + "&JsHttpRequest=1-xml";
		MagResponse<MagProfile> profile = await this.RequestJsonAsync<MagResponse<MagProfile>>(this.GetEndpoint(), query, ct);
		if (this.IsValidProfile(profile))
		{
			return null;
		}
		if (profile != null && profile.js != null)
		{
			if (profile.js.block_msg.Any())
			{
				return profile.js.block_msg;
			}
			if (profile.js.msg.Any())
			{
				return profile.js.msg;
			}
		}
		// An invalid profile without a message: LoadPortalAsync reports no message for it.
		return "Unlimited";
	}

	private async Task<string> LoadAccountExpiryAsync(CancellationToken ct)
	{
		MagResponse<MagAccountInfo> info = await this.RequestJsonAsync<MagResponse<MagAccountInfo>>(this.GetEndpoint(), "type=account_info&action=get_main_info&JsHttpRequest=1-xml", ct);
		string expiry = null;
		if (info != null && info.js != null)
		{
			expiry = info.js.end_date.Any() ? info.js.end_date : (info.js.expirydate.Any() ? info.js.expirydate : info.js.phone);
		}
		this.SetExpiryDate(expiry.Any() ? expiry.TrimFast() : "Unlimited");
		return this.GetExpiryDate();
	}

	private async Task<List<MagGenre>> LoadGenresAsync(CancellationToken ct)
	{
		MagResponse<List<MagGenre>> genres = await this.RequestJsonAsync<MagResponse<List<MagGenre>>>(this.GetEndpoint(), "type=itv&action=get_genres&JsHttpRequest=1-xml", ct);
		return (genres != null && genres.js != null) ? genres.js : new List<MagGenre>();
	}

	// The films' categories (LoadPortalAsync hands them on as PlaylistData.VodCategories).
	private async Task<List<MagCategory>> LoadVodCategoriesAsync(CancellationToken ct)
	{
		MagResponse<List<MagCategory>> categories = await this.RequestJsonAsync<MagResponse<List<MagCategory>>>(this.GetEndpoint(), "type=vod&action=get_categories&JsHttpRequest=1-xml", ct);
		return (categories != null && categories.js != null) ? categories.js : new List<MagCategory>();
	}

	// The series' categories (LoadPortalAsync hands them on as PlaylistData.SeriesCategories).
	private async Task<List<MagCategory>> LoadSeriesCategoriesAsync(CancellationToken ct)
	{
		MagResponse<List<MagCategory>> categories = await this.RequestJsonAsync<MagResponse<List<MagCategory>>>(this.GetEndpoint(), "type=series&action=get_categories&JsHttpRequest=1-xml", ct);
		return (categories != null && categories.js != null) ? categories.js : new List<MagCategory>();
	}

	private async Task<List<MagChannel>> LoadChannelsAsync(CancellationToken ct)
	{
		MagResponse<MagPage<MagChannel>> channels = await this.RequestJsonAsync<MagResponse<MagPage<MagChannel>>>(this.GetEndpoint(), "type=itv&action=get_all_channels&JsHttpRequest=1-xml", ct);
		return (channels != null && channels.js != null) ? channels.js.data : null;
	}

	// create_link answers "ffmpeg URL": the playable URL is what follows the prefix.
	private async Task<string> LoadStreamLinkAsync(UrlTypeEnum urlType, string cmd, string streamId, CancellationToken ct)
	{
		string type;
		switch (urlType)
		{
		case UrlTypeEnum.Live:
			type = "itv";
			break;
		case UrlTypeEnum.TvArchive:
			type = "tv_archive";
			break;
		default:
			type = "vod";
			break;
		}
		string series = urlType == UrlTypeEnum.Series ? streamId : StringExtensions.Empty;
		MagResponse<MagChannel> link = await this.RequestJsonAsync<MagResponse<MagChannel>>(this.GetEndpoint(), "type=" + type + "&action=create_link&cmd=" + this.EscapeValue(cmd).Replace("&", "%26") + "&series=" + series + "&forced_storage=0&disable_ad=0&download=0&JsHttpRequest=1-xml", ct);
		if (link == null || link.js == null || link.js.cmd.IsNullOrEmpty())
		{
			return null;
		}
		string url = link.js.cmd.TrimFast();
		return url.StartsWithIgnoreCase("ffmpeg ") ? url.UnsafeSubstring(7).TrimFast() : url;
	}

	public async Task<List<MagEpgItem>> LoadShortEpgAsync(string channelId, CancellationToken ct)
	{
		if (!this.GetEndpoint().IsHttp() || channelId.IsNullOrEmpty())
		{
			return null;
		}
		MagResponse<List<MagEpgItem>> epg = await this.RequestJsonAsync<MagResponse<List<MagEpgItem>>>(this.GetEndpoint(), "type=itv&action=get_short_epg&ch_id=" + channelId + "&size=10&JsHttpRequest=1-xml", ct);
		return (epg != null) ? epg.js : null;
	}

	// The catch-up table of one channel for one day (date "yyyy-MM-dd").
	public async Task<List<MagEpgDataTableItem>> LoadEpgDataTableAsync(string channelId, string date, CancellationToken ct)
	{
		if (!this.GetEndpoint().IsHttp() || channelId.IsNullOrEmpty())
		{
			return null;
		}
		return await this.LoadPagesAsync<MagEpgDataTableItem>("type=epg&action=get_simple_data_table&ch_id=" + channelId + "&date=" + date, ct);
	}

	// The Xtream account behind a stream URL ({host}/[live|movie|series|timeshift/]user/pass/...): its player_api.php user_info.
	public async Task<MagUserInfo> LoadUserPassInfoAsync(string url, CancellationToken ct)
	{
		Uri uri;
		if (!url.IsHttp() || !Uri.TryCreate(url, UriKind.Absolute, out uri))
		{
			return null;
		}
		string[] parts = uri.AbsolutePath.TrimFast('/').Split('/');
		if (parts.Length < 3)
		{
			return null;
		}
		int first = parts.Length > 3 ? 1 : 0;
		MagPlayerApi api = await this.GetJsonAsync<MagPlayerApi>(uri.Scheme + "://" + uri.Host + ":" + uri.Port.ToString() + "/player_api.php?username=" + parts[first] + "&password=" + parts[first + 1], ct);
		return (api != null) ? api.user_info : null;
	}

	private async Task<List<M3UEntry>> LoadLiveEntriesAsync(string genreId, CancellationToken ct)
	{
		List<MagChannel> channels = await this.LoadPagesAsync<MagChannel>("type=itv&action=get_ordered_list&genre=" + genreId, ct);
		double logoSize = ConfigMng.Instance.LogoSize;
		Visibility logoVisibility = !ConfigMng.Instance.IsLogo ? Visibility.Collapsed : Visibility.Visible;
		List<M3UEntry> entries = new List<M3UEntry>(channels.Count);
		AsyncEnumerableExtensions.ForEachEnumerable<MagChannel>(channels, (MagChannel channel, int i) =>
		{
			entries.Add(new M3UEntry
			{
				Index = i,
				Title = channel.name,
				Url = channel.cmd,
				LogoUrl = channel.logo,
				LogoSize = logoSize,
				Logo = null,
				LogoVisible = logoVisibility,
				Id = channel.id,
				Series = null,
				StreamType = null,
				Description = null,
				GenreId = channel.tv_genre_id,
				UseHttpTmpLink = channel.use_http_tmp_link,
				UrlType = UrlTypeEnum.Live
			});
		}, 1, ct);
		return entries;
	}

	private async Task<List<M3UEntry>> LoadVodEntriesAsync(string category, CancellationToken ct)
	{
		List<MagSeries> films = await this.LoadPagesAsync<MagSeries>("type=vod&action=get_ordered_list&category=" + category, ct);
		return this.ToEntries(films, null, UrlTypeEnum.Vod, ct);
	}

	// movieId "0" lists the category's series; a series' id lists its seasons. The entries keep the category
	// in StreamType for the next step.
	private async Task<List<M3UEntry>> LoadSeriesEntriesAsync(string movieId, string category, CancellationToken ct)
	{
		List<MagSeries> series = await this.LoadPagesAsync<MagSeries>("type=series&action=get_ordered_list&movie_id=" + movieId + "&season_id=0&episode_id=0&category=" + category, ct);
		return this.ToEntries(series, category, UrlTypeEnum.Series, ct);
	}

	// The episodes of one season (id "series:season", escaped for the request): one entry per number in the season's
	// series list, each played through the season's cmd with that number.
	private async Task<List<M3UEntry>> LoadSeasonEpisodesAsync(string title, string escapedSeasonId, string seasonId, CancellationToken ct)
	{
		List<MagSeries> seasons = await this.LoadPagesAsync<MagSeries>("type=series&action=get_ordered_list&movie_id=" + escapedSeasonId + "&season_id=0&episode_id=0", ct);
		double logoSize = ConfigMng.Instance.LogoSize;
		Visibility logoVisibility = !ConfigMng.Instance.IsLogo ? Visibility.Collapsed : Visibility.Visible;
		List<M3UEntry> entries = new List<M3UEntry>();
		MagSeries season = seasons.FirstOrDefaultEnumerable((MagSeries s) => s.id == seasonId);
		if (season == null || season.series == null)
		{
			return entries;
		}
		AsyncEnumerableExtensions.ForEachEnumerable<int>(season.series, (int number, int i) =>
		{
			entries.Add(new M3UEntry
			{
				Index = i,
				Title = title + " - " + number.ToString(),
				Url = season.cmd,
				LogoUrl = season.screenshot_uri,
				LogoSize = logoSize,
				Logo = null,
				LogoVisible = logoVisibility,
				Id = number.ToString(),
				Series = season.series,
				StreamType = seasonId,
				Description = season.description,
				GenreId = season.category_id,
				UseHttpTmpLink = 0,
				UrlType = UrlTypeEnum.Series
			});
		}, 1, ct);
		return entries;
	}

	private List<M3UEntry> ToEntries(List<MagSeries> items, string streamType, UrlTypeEnum urlType, CancellationToken ct)
	{
		double logoSize = ConfigMng.Instance.LogoSize;
		Visibility logoVisibility = !ConfigMng.Instance.IsLogo ? Visibility.Collapsed : Visibility.Visible;
		List<M3UEntry> entries = new List<M3UEntry>(items.Count);
		AsyncEnumerableExtensions.ForEachEnumerable<MagSeries>(items, (MagSeries s, int i) =>
		{
			entries.Add(new M3UEntry
			{
				Index = i,
				Title = s.name,
				Url = s.cmd,
				LogoUrl = s.screenshot_uri,
				LogoSize = logoSize,
				Logo = null,
				LogoVisible = logoVisibility,
				Id = s.id,
				Series = s.series,
				StreamType = streamType,
				Description = s.description,
				GenreId = s.category_id,
				HasFiles = s.has_files,
				UseHttpTmpLink = 0,
				UrlType = urlType
			});
		}, 1, ct);
		return entries;
	}

	// get_ordered_list and get_simple_data_table answer page by page (p from 1) until total_items are read.
	private async Task<List<T>> LoadPagesAsync<T>(string query, CancellationToken ct)
	{
		List<T> items = new List<T>();
		int page = 1;
		while (!ct.IsCancellationRequested)
		{
			MagResponse<MagPage<T>> response = await this.RequestJsonAsync<MagResponse<MagPage<T>>>(this.GetEndpoint(), query + "&p=" + page.ToString() + "&JsHttpRequest=1-xml", ct);
			if (response == null || response.js == null || response.js.data == null || response.js.data.Count == 0)
			{
				break;
			}
			items.AddRange(response.js.data);
			if (items.Count >= response.js.total_items)
			{
				break;
			}
			page++;
		}
		return items;
	}
}

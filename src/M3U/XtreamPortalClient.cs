/*
 * Talks to an Xtream-style portal over HTTP with a username and password, and turns its JSON
 * replies into M3UEntry lists wrapped in PlaylistData. LoadPlaylistAsync has to run first. It
 * stores the address and credentials, derives m_Host and asks the player API for account and
 * server info. It may then rewrite Url and the credentials from that reply before loading the VOD,
 * live and series category lists. The other Load and Get methods reuse that shared state and
 * return empty results while Url is unset, and every request goes through the GetHttpResponseAsync
 * overloads, which apply the stored user agent, referer, proxy and request method.
 */
using libmpv.Extensions;
using libmpv.HttpWeb;
using libmpv.Json;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using System;
using System.Collections.Generic;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using static belreren.MainWindow;

public sealed partial class XtreamPortalClient : IPlaylistPortal
{
    /// <summary>
    /// Created on the first GetInstance call and reused afterwards, so every caller shares the same
    /// Url, credentials and settings.
    /// </summary>
    private static XtreamPortalClient m_Current;

    /// <summary>
    /// Base address for API and stream URLs. It starts as the address given to LoadPlaylistAsync
    /// and can be replaced by the server url the portal reports. Every public load method returns
    /// an empty result while it is null or empty.
    /// </summary>
    private string m_Url;

    /// <summary>
    /// Inserted into stream URLs by BuildStreamUrl. LoadPlaylistAsync sets it from its argument and
    /// may then replace it with the trimmed name from the portal's reply.
    /// </summary>
    private string m_Username;

    private string m_Password;

    private string m_HttpProxy;

    /// <summary>
    /// Scheme, host and port of the address given to LoadPlaylistAsync, ending in a slash, and sent
    /// as the Referer on every request.
    /// </summary>
    private string m_Host;

    /// <summary>
    /// Post by default. GetHttpResponseAsync posts only when this is not Get and a body is
    /// supplied; otherwise it issues a GET.
    /// </summary>
    private HttpRequestMethods m_HttpRequestMethod = HttpRequestMethods.Post;

    private string m_UserAgent = @"Dalvik/2.1.0 (Linux; U; Android 7.1.2; AFTMM Build/NS6292; wv) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/79.0.3945.102 Safari/537.36";

    /// <summary>
    /// Lazily creates the shared instance; later calls return the same object.
    /// </summary>
    public static XtreamPortalClient GetInstance() => m_Current ?? (m_Current = new XtreamPortalClient());

    public HttpRequestMethods RequestMethod => m_HttpRequestMethod;

    public void SetRequestMethod(HttpRequestMethods value)
    {
        m_HttpRequestMethod = value;
    }

    public string Url
    {
        get => m_Url;
        private set => m_Url = value;
    }

    public string GetUsername()
    {
        return m_Username;
    }

    /// <summary>
    /// Called from LoadPlaylistAsync, first with the caller's value and again with the portal's
    /// trimmed value when a server url comes back.
    /// </summary>
    private void SetUsername(string value)
    {
        m_Username = value;
    }

    public string GetPassword()
    {
        return m_Password;
    }

    private void SetPassword(string value)
    {
        m_Password = value;
    }

    public string HttpProxy => m_HttpProxy;

    public void SetHttpProxy(string value)
    {
        m_HttpProxy = value;
    }

    public string UserAgent => m_UserAgent;

    /// <summary>
    /// A non-empty value is stored with every parenthesis removed, so "App (X11)" becomes "App
    /// X11". An empty value restores the default string from the field initializer, which keeps its
    /// parentheses.
    /// </summary>
    public void SetUserAgent(string value)
    {
        m_UserAgent = value.Any()
                ? value.Replace(@"(", string.Empty)
                       .Replace(@")", string.Empty)
                : @"Dalvik/2.1.0 (Linux; U; Android 7.1.2; AFTMM Build/NS6292; wv) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/79.0.3945.102 Safari/537.36";
    }

    public async Task<PlaylistData> LoadPlaylistAsync(
        string address,
        string pathSuffix,
        string username,
        string password,
        CancellationToken cancellationToken)
    {
        // An empty address returns a PlaylistData with no categories and no user info, before any
        // field is changed.
        if (address.IsNullOrEmpty())
            return new(null, null, null, null, null, PortalType.UserPass, null);
        PlaylistData playlistData = new(null, null, null, null, null, PortalType.UserPass, null);
        try
        {
            // Url and the credentials are stored before the first request because
            // GetPlayerApiAsync and the category fetches build their requests from this shared
            // state.
            Url = address;
            SetPassword(password);
            SetUsername(username);
            // A malformed address makes new Uri throw. The catch below turns that into an empty
            // PlaylistData, while Url and the credentials set above keep the given values.
            var uri = new Uri(Url);
            m_Host = uri.Scheme + @"://" + uri.Host + @":" + uri.Port + @"/";
            var playerApi = await GetPlayerApiAsync(cancellationToken);
            if (playerApi is not null)
            {
                // Account fields are copied into MagUserInfo, which becomes the last argument of
                // the returned PlaylistData.
                var userInfo = new MagUserInfo();
                userInfo.status = playerApi.user_info.status;
                userInfo.active_cons = playerApi.user_info.active_cons;
                userInfo.max_connections = playerApi.user_info.max_connections;
                userInfo.exp_date = playerApi.user_info.exp_date;
                userInfo.username = playerApi.user_info.username;
                userInfo.password = playerApi.user_info.password;
                var serverInfo = playerApi.server_info;
                if (serverInfo.url.Any())
                {
                    if (serverInfo.port.Any())
                        Url = uri.Scheme + @"://" + serverInfo.url + @":" + serverInfo.port;
                    else
                        Url = uri.Scheme + @"://" + serverInfo.url;
                    if (pathSuffix.Any())
                        Url = Url + pathSuffix;
                    SetUsername(playerApi.user_info.username.TrimFast());
                    SetPassword(playerApi.user_info.password.TrimFast());
                }
                // The category lists are fetched one after another against the possibly rewritten
                // Url. PlaylistData receives live categories second, VOD third and series fourth.
                var vodCategories = await FetchVodCategoriesAsync(cancellationToken);
                var categories = await FetchLiveCategoriesAsync(cancellationToken);
                var seriesCategories = await FetchSeriesCategoriesAsync(cancellationToken);
                playlistData = new(null, categories, vodCategories, seriesCategories, null, PortalType.UserPass, userInfo);
            }
        }
        catch
        {
            // Any exception here, cancellation included, yields an empty PlaylistData with no user
            // info.
            playlistData = new(null, null, null, null, null, PortalType.UserPass, null);
        }
        return playlistData;
    }

    /// <summary>
    /// A non-empty categoryId limits the request to that category; otherwise every live stream is
    /// fetched. Each channel becomes a Live entry whose Url comes from the channel's GetStreamUrl
    /// with this client.
    /// </summary>
    public async Task<PlaylistData> LoadLivePlaylistAsync(string categoryId, CancellationToken cancellationToken)
    {
        if (Url.IsNullOrEmpty())
            return new(null, null, null, null, null, PortalType.UserPass, null);
        List<M3UEntry> liveEntries = null;
        try
        {
            List<XtreamChannels> liveChannelList;
            if (categoryId.Any())
                liveChannelList = await FetchLiveStreamsByCategoryAsync(categoryId, cancellationToken);
            else
                liveChannelList = await FetchLiveStreamsAsync(cancellationToken);
            if (liveChannelList is not null
                && liveChannelList.Count > 0)
            {
                // Logo size and visibility are read once before the loop and shared by every
                // entry.
                double logoSize = ConfigMng.Instance.LogoSize;
                Visibility logoVisibility = ConfigMng.Instance.IsLogo
                    ? Visibility.Visible
                    : Visibility.Collapsed;
                liveEntries = new List<M3UEntry>(liveChannelList.Count);
                liveChannelList.ForEachEnumerable(new Action<XtreamChannels, int>((channel, index) =>
                {
                    var liveChannel = new M3UEntry();
                    liveChannel.Logo = channel.GetIcon(logoSize);
                    liveChannel.LogoVisible = logoVisibility;
                    liveChannel.UrlType = UrlTypeEnum.Live;
                    liveChannel.Title = channel.name;
                    liveChannel.Id = channel.channel_id;
                    liveChannel.Url = channel.GetStreamUrl(this, channel.channel_id);
                    liveEntries.Add(liveChannel);
                }), 1, cancellationToken);
            }
        }
        catch
        {
        }
        // Because exceptions are swallowed above, a failed or empty reply returns a null list, and
        // entries added before a failure are still returned.
        return new(null, liveEntries, null, null, null, PortalType.UserPass, null);
    }

    /// <summary>
    /// Same flow as LoadLivePlaylistAsync, but entries are marked Vod and also carry the channel's
    /// stream_type.
    /// </summary>
    public async Task<PlaylistData> LoadVodPlaylistAsync(string categoryId, CancellationToken cancellationToken)
    {
        if (Url.IsNullOrEmpty())
            return new(null, null, null, null, null, PortalType.UserPass, null);
        List<M3UEntry> vodEntries = null;
        try
        {
            List<XtreamChannels> vodChannels;
            if (categoryId.Any())
                vodChannels = await FetchVodStreamsByCategoryAsync(categoryId, cancellationToken);
            else
                vodChannels = await FetchVodStreamsAsync(cancellationToken);
            if (vodChannels is not null
                && vodChannels.Count > 0)
            {
                double logoSize = ConfigMng.Instance.LogoSize;
                Visibility logoVisibility = ConfigMng.Instance.IsLogo
                    ? Visibility.Visible
                    : Visibility.Collapsed;
                vodEntries = new List<M3UEntry>(vodChannels.Count);
                vodChannels.ForEachEnumerable(new Action<XtreamChannels, int>(
                    (channel, index) =>
                    {
                        var vodEntry = new M3UEntry();
                        vodEntry.Logo = channel.GetIcon(logoSize);
                        vodEntry.LogoVisible = logoVisibility;
                        vodEntry.UrlType = UrlTypeEnum.Vod;
                        vodEntry.Title = channel.name;
                        vodEntry.Id = channel.channel_id;
                        vodEntry.Url = channel.GetStreamUrl(this, channel.channel_id);
                        vodEntry.StreamType = channel.stream_type;
                        vodEntries.Add(vodEntry);
                    }), 1, cancellationToken);
            }
        }
        catch
        {
        }
        return new(null, vodEntries, null, null, null, PortalType.UserPass, null);
    }

    /// <summary>
    /// Lists the series in one category. Entries carry series_id as their Id and get no Url. An
    /// empty categoryId or an unset Url returns a null list without a request.
    /// </summary>
    public async Task<PlaylistData> LoadCategoryAsync(string categoryId, CancellationToken cancellationToken)
    {
        if (Url.IsNullOrEmpty()
            || categoryId.IsNullOrEmpty())
            return new(null, null, null, null, null, PortalType.UserPass, null);
        List<M3UEntry> series = null;
        try
        {
            var seriesChannels = await FetchSeriesByCategoryAsync(categoryId, cancellationToken);
            if (seriesChannels is not null
                && seriesChannels.Count > 0)
            {
                double logoSize = ConfigMng.Instance.LogoSize;
                var logoVisibility = ConfigMng.Instance.IsLogo
                    ? Visibility.Visible
                    : Visibility.Collapsed;
                series = new List<M3UEntry>(seriesChannels.Count);
                seriesChannels.ForEachEnumerable(new Action<XtreamSeries>(
                    (seriesItem) =>
                    {
                        var seriesEntry = new M3UEntry();
                        seriesEntry.Logo = seriesItem.GetIcon(logoSize);
                        seriesEntry.LogoVisible = logoVisibility;
                        seriesEntry.UrlType = UrlTypeEnum.Series;
                        seriesEntry.Title = seriesItem.name;
                        seriesEntry.Id = seriesItem.series_id;
                        series.Add(seriesEntry);
                    }), cancellationToken);
            }
        }
        catch
        {
        }
        return new(null, series, null, null, null, PortalType.UserPass, null);
    }

    /// <summary>
    /// The episodes dictionary holds one list per key. The lists are flattened into one list in the
    /// dictionary's enumeration order, with every episode marked Vod and stream type "series".
    /// </summary>
    public async Task<PlaylistData> LoadSeriesDetailAsync(string seriesId, CancellationToken cancellationToken)
    {
        if (Url.IsNullOrEmpty()
            || seriesId.IsNullOrEmpty())
            return new(null, null, null, null, null, PortalType.UserPass, null);
        List<M3UEntry> series = null;
        try
        {
            var seriesInfo = await FetchSeriesInfoAsync(seriesId, cancellationToken);
            if (seriesInfo is not null
                && seriesInfo.episodes is not null
                && seriesInfo.episodes.Count > 0)
            {
                int groupIndex = 1;
                double logoSize = ConfigMng.Instance.LogoSize;
                var logoVisibility = ConfigMng.Instance.IsLogo
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                // The capacity is the number of dictionary keys, not episodes, so the list grows
                // as episodes are added.
                series = new List<M3UEntry>(seriesInfo.episodes.Count);
                seriesInfo.episodes.ForEachEnumerable(new Action<KeyValuePair<string, List<XtreamSeriesEpisode>>>(
                    (season) =>
                    {
                        ++groupIndex;
                        season.Value.ForEach(new Action<XtreamSeriesEpisode>(
                            (seriesEpisode) =>
                            {
                                var seriesEntry = new M3UEntry();
                                seriesEntry.Logo = seriesEpisode.GetIcon(logoSize);
                                seriesEntry.LogoVisible = logoVisibility;
                                seriesEntry.UrlType = UrlTypeEnum.Vod;
                                seriesEntry.Title = seriesEpisode.title;
                                seriesEntry.Id = seriesEpisode.id;
                                // Episodes pass an empty id to GetStreamUrl, unlike channels,
                                // which pass their channel_id.
                                seriesEntry.Url = seriesEpisode.GetStreamUrl(this, string.Empty);
                                seriesEntry.StreamType = @"series";
                                series.Add(seriesEntry);
                            }));
                    }), cancellationToken);
            }
        }
        catch
        {
        }
        return new(null, series, null, null, null, PortalType.UserPass, null);
    }

    /// <summary>
    /// kind 1 lists the series of a category. kind 2 treats categoryId as a series id and lists its
    /// episodes. Any other kind returns an empty, non-null list without a request.
    /// </summary>
    public async Task<PlaylistData> LoadPlaylistPageAsync(string categoryId, int kind, CancellationToken cancellationToken)
    {
        if (kind == 1)
            return await LoadCategoryAsync(categoryId, cancellationToken);
        if (kind == 2)
            return await LoadSeriesDetailAsync(categoryId, cancellationToken);
        return new(null, new List<M3UEntry>(), null, null, null, PortalType.UserPass, null);
    }

    /// <summary>
    /// Groups every live stream by category_name, keeping the order of the reply within each group.
    /// It returns null when Url is unset or no channels come back. Unlike the Load methods above it
    /// has no try/catch, so exceptions reach the caller.
    /// </summary>
    public async Task<Dictionary<string, List<M3UEntry>>> LoadGroupedEntriesAsync(CancellationToken cancellationToken)
    {
        if (Url.IsNullOrEmpty())
            return null;
        Dictionary<string, List<M3UEntry>> liveEntriesDictionary = null;
        var channelList = await FetchLiveStreamsAsync(cancellationToken);
        if (channelList is not null
            && channelList.Count > 0)
        {
            double logoSize = ConfigMng.Instance.LogoSize;
            var logoVisibility = ConfigMng.Instance.IsLogo
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            liveEntriesDictionary = new Dictionary<string, List<M3UEntry>>();
            var liveEntriesCount = new Dictionary<string, int>();
            channelList.ForEachEnumerable(new Action<XtreamChannels>(
                (channel) =>
                {
                    var liveEntry = new M3UEntry();
                    liveEntry.Logo = channel.GetIcon(logoSize);
                    liveEntry.LogoVisible = logoVisibility;
                    liveEntry.UrlType = UrlTypeEnum.Live;
                    liveEntry.Title = channel.name;
                    liveEntry.Id = channel.channel_id;
                    liveEntry.Url = channel.GetStreamUrl(this, channel.channel_id);
                    var title = channel.category_name;
                    // The first channel of a category creates its list, and later channels of that
                    // category are appended to it.
                    if (liveEntriesDictionary.TryGetValue(title, out var list)
                        && liveEntriesCount.TryGetValue(title, out var count))
                    {
                        list.Add(liveEntry);
                        return;
                    }
                    liveEntriesDictionary[title] = [liveEntry];
                    liveEntriesCount[title] = 1;
                }), cancellationToken);
        }
        return liveEntriesDictionary;
    }

    /// <summary>
    /// Same grouping as LoadGroupedEntriesAsync, but for VOD streams and with a running count per
    /// category.
    /// </summary>
    public async Task<Dictionary<string, List<M3UEntry>>> LoadVodGroupsAsync(CancellationToken cancellationToken)
    {
        if (Url.IsNullOrEmpty())
            return null;
        Dictionary<string, List<M3UEntry>> vodEntriesDictionary = null;
        var vodChannels = await FetchVodStreamsAsync(cancellationToken);
        if (vodChannels is not null
            && vodChannels.Count > 0)
        {
            double logoSize = ConfigMng.Instance.LogoSize;
            var logoVisibility = ConfigMng.Instance.IsLogo
                    ? Visibility.Visible
                    : Visibility.Collapsed;
            vodEntriesDictionary = new Dictionary<string, List<M3UEntry>>();
            var vodEntriesCount = new Dictionary<string, int>();
            vodChannels.ForEachEnumerable(new Action<XtreamChannels>(
                (channel) =>
                {
                    var vodEntry = new M3UEntry();
                    vodEntry.Logo = channel.GetIcon(logoSize);
                    vodEntry.LogoVisible = logoVisibility;
                    vodEntry.UrlType = UrlTypeEnum.Vod;
                    vodEntry.Title = channel.name;
                    vodEntry.Id = channel.channel_id;
                    vodEntry.Url = channel.GetStreamUrl(this, channel.channel_id);
                    vodEntry.StreamType = channel.stream_type;
                    var title = channel.category_name;
                    // Three channels in one category leave a three-element list there and a count
                    // of 3: the first creates both entries, the next two each append and add one.
                    if (vodEntriesDictionary.TryGetValue(title, out var list)
                        && vodEntriesCount.TryGetValue(title, out var count))
                    {
                        list.Add(vodEntry);
                        vodEntriesCount[title] = count + 1;
                        return;
                    }
                    vodEntriesDictionary[title] = [vodEntry];
                    vodEntriesCount[title] = 1;
                }), cancellationToken);
        }
        return vodEntriesDictionary;
    }

    public string BuildStreamUrl(string streamPath, UrlTypeEnum urlType, string streamType, string categoryId)
    {
        if (Url.IsNullOrEmpty())
            return string.Empty;
        if (urlType == UrlTypeEnum.Live)
        {
            if (categoryId.IsNullOrEmpty()
                || streamType.IsNullOrEmpty())
                return Url + "/" + m_Username + "/" + m_Password + "/" + streamPath;
            else
                return Url + "/" + streamType + "/" + m_Username + "/" + m_Password + "/" + streamPath + @"?category_id=" + categoryId;
        }
        if (categoryId.IsNullOrEmpty())
            return Url + "/" + streamType + "/" + m_Username + "/" + m_Password + "/" + streamPath;
        else
            return Url + "/" + streamType + "/" + m_Username + "/" + m_Password + "/" + streamPath + @"?category_id=" + categoryId;
    }

    /// <summary>
    /// Tries FetchPlayerApiAsync first and falls back to FetchAccountInfoAsync only when the first
    /// call returns null.
    /// </summary>
    public async Task<XtreamPlayerApi> GetPlayerApiAsync(CancellationToken cancellationToken)
    {
        if (Url.IsNullOrEmpty())
            return null;
        var playerApi = await FetchPlayerApiAsync(cancellationToken);
        if (playerApi is null)
            playerApi = await FetchAccountInfoAsync(cancellationToken);
        return playerApi;
    }

    /// <summary>
    /// Returns the short EPG for one stream, or null while Url is unset.
    /// </summary>
    public async Task<XtreamEpgListings> GetEpgListingsAsync(string streamId, CancellationToken cancellationToken)
    {
        if (Url.IsNullOrEmpty())
            return null;
        return await FetchShortEpgAsync(streamId, cancellationToken);
    }

    /// <summary>
    /// Drops listings whose stop_timestamp is before the current Unix time in seconds, then sorts
    /// the rest by start_timestamp, earliest first. List.Sort is not stable, so listings with equal
    /// start times may come back in any order.
    /// </summary>
    public async Task<XtreamEpgListings> GetSortedEpgListingsAsync(string streamId, CancellationToken cancellationToken)
    {
        if (Url.IsNullOrEmpty())
            return null;
        var epgList = await FetchEpgDataTableAsync(streamId, cancellationToken);
        if (epgList is not null
            && epgList.epg_listings.Count > 0)
        {
            var now = new DateTimeOffset(UnixtimeExtensions.UnixTimestamp()).ToUnixTimeSeconds();
            epgList.epg_listings.RemoveAll(
                (epg) =>
                {
                    return epg.stop_timestamp < now;
                });
            epgList.epg_listings.Sort(
                (epg1, epg2) =>
                {
                    return epg1.start_timestamp.CompareTo(epg2.start_timestamp);
                });
        }
        return epgList;
    }

    /// <summary>
    /// Deserializes the response text into T. Null text, a failed request or a JSON error all give
    /// default(T).
    /// </summary>
    private async Task<T> GetHttpResponseAsync<T>(string url, string body, CancellationToken cancellationToken)
    {
        try
        {
            var httpResponse = await GetHttpResponseAsync(url, body, cancellationToken);
            if (httpResponse is null)
                return default;
            return JsonSerializer.DeserializeObject<T>(httpResponse);
        }
        catch
        {
        }
        return default;
    }

    /// <summary>
    /// A new HttpClientEx is built for each request and disposed when the method returns. User
    /// agent, referer, proxy and request method are read from the fields at call time, so changes
    /// apply to the next request.
    /// </summary>
    private async Task<string> GetHttpResponseAsync(
        string url,
        string body,
        CancellationToken cancellationToken)
    {
        try
        {
            using HttpClientEx httpClient = new HttpClientEx();
            httpClient.UserAgent = UserAgent;
            httpClient.Referer = m_Host;
            httpClient.AutomaticDecompression = DecompressionMethods.GZip
                | DecompressionMethods.Deflate;
            httpClient.HttpProxy = HttpProxy;
            var hasBody = !body.IsNullOrEmpty();
            if (RequestMethod != HttpRequestMethods.Get
                && hasBody)
            {
                return await httpClient.PostStringAsync(url, body, cancellationToken);
            }
            // For GET, the body is appended to the URL exactly as given, with no separator added.
            var reqUrl = hasBody
                ? url + body
                : url;
            return await httpClient.GetStringAsync(reqUrl, cancellationToken);
        }
        catch
        {
        }
        // Any exception, cancellation included, ends here and returns null.
        return default;
    }
}

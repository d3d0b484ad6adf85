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
    private static XtreamPortalClient m_Current;

    private string m_Url;

    private string m_Username;

    private string m_Password;

    private string m_HttpProxy;

    private string Host;

    private HttpRequestMethods m_HttpRequestMethod = HttpRequestMethods.Post;

    private string m_UserAgent = @"Dalvik/2.1.0 (Linux; U; Android 7.1.2; AFTMM Build/NS6292; wv) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/79.0.3945.102 Safari/537.36";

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

    public string GetUserAgent()
    {
        return m_Username;
    }

    private void SetUsername(string value)
    {
        m_Username = value;
    }

    public string GetServerUrl()
    {
        return m_Password;
    }

    private void SetPassword(string value)
    {
        m_Password = value;
    }

    public string HttpProxy => m_HttpProxy;

    public void SetUserAgent(string value)
    {
        m_HttpProxy = value;
    }

    public string UserAgent => m_UserAgent;

    public void SetServerUrl(string value)
    {
        m_UserAgent = value.Any()
                ? value.Replace(@"(", string.Empty)
                       .Replace(@")", string.Empty)
                : @"Dalvik/2.1.0 (Linux; U; Android 7.1.2; AFTMM Build/NS6292; wv) AppleWebKit/537.36 (KHTML, like Gecko) Version/4.0 Chrome/79.0.3945.102 Safari/537.36";
    }

    public async Task<PlaylistData> LoadPlaylistAsync(
        string player_api,
        string user_info,
        string username,
        string password,
        CancellationToken cancellationToken)
    {
        if (player_api.IsNullOrEmpty())
            return new(null, null, null, null, null, PortalType.UserPass, null);
        PlaylistData playlistData = new(null, null, null, null, null, PortalType.UserPass, null);
        try
        {
            Url = player_api;
            SetPassword(password);
            SetUsername(username);
            var aUri = new Uri(Url);
            Host = aUri.Scheme + @"://" + aUri.Host + @":" + aUri.Port + @"/";
            var jsonAccount = await GetPlayerApiAsync(cancellationToken);
            if (jsonAccount is not null)
            {
                var userInfo = new MagUserInfo();
                userInfo.status = jsonAccount.user_info.status;
                userInfo.active_cons = jsonAccount.user_info.active_cons;
                userInfo.max_connections = jsonAccount.user_info.max_connections;
                userInfo.exp_date = jsonAccount.user_info.exp_date;
                userInfo.username = jsonAccount.user_info.username;
                userInfo.password = jsonAccount.user_info.password;
                var server_info = jsonAccount.server_info;
                if (server_info.url.Any())
                {
                    if (server_info.port.Any())
                        Url = aUri.Scheme + @"://" + server_info.url + @":" + server_info.port;
                    else
                        Url = aUri.Scheme + @"://" + server_info.url;
                    if (user_info.Any())
                        Url = Url + user_info;
                    SetUsername(jsonAccount.user_info.username.TrimFast());
                    SetPassword(jsonAccount.user_info.password.TrimFast());
                }
                var vodCategories = await FetchVodCategoriesAsync(cancellationToken);
                var categories = await FetchCategoriesAsync(cancellationToken);
                var seriesCategories = await FetchSeriesCategoriesAsync(cancellationToken);
                playlistData = new(null, categories, vodCategories, seriesCategories, null, PortalType.UserPass, userInfo);
            }
        }
        catch
        {
            playlistData = new(null, null, null, null, null, PortalType.UserPass, null);
        }
        return playlistData;
    }

    public async Task<PlaylistData> LoadLivePlaylistAsync(string categoryid, CancellationToken cancellationToken)
    {
        if (Url.IsNullOrEmpty())
            return new(null, null, null, null, null, PortalType.UserPass, null);
        List<M3UEntry> liveEntries = null;
        try
        {
            List<XtreamChannels> liveChannelList;
            if (categoryid.Any())
                liveChannelList = await FetchLiveStreamsByCategoryAsync(categoryid, cancellationToken);
            else
                liveChannelList = await FetchLiveStreamsAsync(cancellationToken);
            if (liveChannelList is not null
                && liveChannelList.Count > 0)
            {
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
        return new(null, liveEntries, null, null, null, PortalType.UserPass, null);
    }

    public async Task<PlaylistData> LoadChannelPlaylistAsync(string categoryid, CancellationToken cancellationToken)
    {
        if (Url.IsNullOrEmpty())
            return new(null, null, null, null, null, PortalType.UserPass, null);
        List<M3UEntry> liveEntries = null;
        try
        {
            List<XtreamChannels> vodChannels;
            if (categoryid.Any())
                vodChannels = await FetchVodStreamsByCategoryAsync(categoryid, cancellationToken);
            else
                vodChannels = await FetchVodStreamsAsync(cancellationToken);
            if (vodChannels is not null
                && vodChannels.Count > 0)
            {
                double logoSize = ConfigMng.Instance.LogoSize;
                Visibility logoVisibility = ConfigMng.Instance.IsLogo
                    ? Visibility.Visible
                    : Visibility.Collapsed;
                liveEntries = new List<M3UEntry>(vodChannels.Count);
                vodChannels.ForEachEnumerable(new Action<XtreamChannels, int>(
                    (channel, index) =>
                    {
                        var liveChannel = new M3UEntry();
                        liveChannel.Logo = channel.GetIcon(logoSize);
                        liveChannel.LogoVisible = logoVisibility;
                        liveChannel.UrlType = UrlTypeEnum.Vod;
                        liveChannel.Title = channel.name;
                        liveChannel.Id = channel.channel_id;
                        liveChannel.Url = channel.GetStreamUrl(this, channel.channel_id);
                        liveChannel.StreamType = channel.stream_type;
                        liveEntries.Add(liveChannel);
                    }), 1, cancellationToken);
            }
        }
        catch
        {
        }
        return new(null, liveEntries, null, null, null, PortalType.UserPass, null);
    }

    public async Task<PlaylistData> LoadCategoryAsync(string categoryid, CancellationToken cancellationToken)
    {
        if (Url.IsNullOrEmpty()
            || categoryid.IsNullOrEmpty())
            return new(null, null, null, null, null, PortalType.UserPass, null);
        List<M3UEntry> series = null;
        try
        {
            var seriesChannels = await FetchSeriesByCategoryAsync(categoryid, cancellationToken);
            if (seriesChannels is not null
                && seriesChannels.Count > 0)
            {
                double logoSize = ConfigMng.Instance.LogoSize;
                var logoVisibility = ConfigMng.Instance.IsLogo
                    ? Visibility.Visible
                    : Visibility.Collapsed;
                series = new List<M3UEntry>(seriesChannels.Count);
                seriesChannels.ForEachEnumerable(new Action<XtreamSeries>(
                    (series0) =>
                    {
                        var seriesEntry = new M3UEntry();
                        seriesEntry.Logo = series0.GetIcon(logoSize);
                        seriesEntry.LogoVisible = logoVisibility;
                        seriesEntry.UrlType = UrlTypeEnum.Series;
                        seriesEntry.Title = series0.name;
                        seriesEntry.Id = series0.series_id;
                        series.Add(seriesEntry);
                    }), cancellationToken);
            }
        }
        catch
        {
        }
        return new(null, series, null, null, null, PortalType.UserPass, null);
    }

    public async Task<PlaylistData> LoadSeriesDetailAsync(string series_id, CancellationToken cancellationToken)
    {
        if (Url.IsNullOrEmpty()
            || series_id.IsNullOrEmpty())
            return new(null, null, null, null, null, PortalType.UserPass, null);
        List<M3UEntry> series = null;
        try
        {
            var seriesInfo = await FetchSeriesInfoAsync(series_id, cancellationToken);
            if (seriesInfo is not null
                && seriesInfo.episodes is not null
                && seriesInfo.episodes.Count > 0)
            {
                int groupIndex = 1;
                double logoSize = ConfigMng.Instance.LogoSize;
                var logoVisibility = ConfigMng.Instance.IsLogo
                        ? Visibility.Visible
                        : Visibility.Collapsed;
                series = new List<M3UEntry>(seriesInfo.episodes.Count);
                seriesInfo.episodes.ForEachEnumerable(new Action<KeyValuePair<string, List<XtreamSeriesEpisode>>>(
                    (series0) =>
                    {
                        ++groupIndex;
                        series0.Value.ForEach(new Action<XtreamSeriesEpisode>(
                            (seriesEpisode) =>
                            {
                                var seriesEntry = new M3UEntry();
                                seriesEntry.Logo = seriesEpisode.GetIcon(logoSize);
                                seriesEntry.LogoVisible = logoVisibility;
                                seriesEntry.UrlType = UrlTypeEnum.Vod;
                                seriesEntry.Title = seriesEpisode.title;
                                seriesEntry.Id = seriesEpisode.id;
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

    public async Task<PlaylistData> LoadPlaylistPageAsync(string categoryId, int kind, CancellationToken cancellationToken)
    {
        if (kind == 1)
            return await LoadCategoryAsync(categoryId, cancellationToken);
        if (kind == 2)
            return await LoadSeriesDetailAsync(categoryId, cancellationToken);
        return new(null, new List<M3UEntry>(), null, null, null, PortalType.UserPass, null);
    }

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

    public async Task<Dictionary<string, List<M3UEntry>>> LoadChannelGroupsAsync(CancellationToken cancellationToken)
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

    public string BuildStreamUrl(string title, UrlTypeEnum urlType, string user_info, string categoryid)
    {
        if (Url.IsNullOrEmpty())
            return string.Empty;
        if (urlType == UrlTypeEnum.Live)
        {
            if (categoryid.IsNullOrEmpty()
                || user_info.IsNullOrEmpty())
                return Url + "/" + m_Username + "/" + m_Password + "/" + title;
            else
                return Url + "/" + user_info + "/" + m_Username + "/" + m_Password + "/" + title + @"?category_id=" + categoryid;
        }
        if (categoryid.IsNullOrEmpty())
            return Url + "/" + user_info + "/" + m_Username + "/" + m_Password + "/" + title;
        else
            return Url + "/" + user_info + "/" + m_Username + "/" + m_Password + "/" + title + @"?category_id=" + categoryid;
    }

    public async Task<XtreamPlayerApi> GetPlayerApiAsync(CancellationToken cancellationToken)
    {
        if (Url.IsNullOrEmpty())
            return null;
        var playerApi = await FetchPlayerApiAsync(cancellationToken);
        if (playerApi is null)
            playerApi = await FetchAccountInfoAsync(cancellationToken);
        return playerApi;
    }

    public async Task<XtreamEpgListings> GetEpgListingsAsync(string streamId, CancellationToken cancellationToken)
    {
        if (Url.IsNullOrEmpty())
            return null;
        return await FetchEpgByStreamAsync(streamId, cancellationToken);
    }

    public async Task<XtreamEpgListings> GetSortedEpgListingsAsync(string streamId, CancellationToken cancellationToken)
    {
        if (Url.IsNullOrEmpty())
            return null;
        var epgList = await FetchEpgAsync(streamId, cancellationToken);
        if (epgList is not null
            && epgList.epg_listings.Count > 0)
        {
            var nowTS = new DateTimeOffset(UnixtimeExtensions.UnixTimestamp()).ToUnixTimeSeconds();
            epgList.epg_listings.RemoveAll(
                (epg) =>
                {
                    return epg.stop_timestamp < nowTS;
                });
            epgList.epg_listings.Sort(
                (epg1, epg2) =>
                {
                    return epg1.start_timestamp.CompareTo(epg2.start_timestamp);
                });
        }
        return epgList;
    }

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

    private async Task<string> GetHttpResponseAsync(
        string url,
        string body,
        CancellationToken cancellationToken)
    {
        try
        {
            using HttpClientEx httpClient = new HttpClientEx();
            httpClient.UserAgent = UserAgent;
            httpClient.Referer = Host;
            httpClient.AutomaticDecompression = DecompressionMethods.GZip
                | DecompressionMethods.Deflate;
            httpClient.HttpProxy = HttpProxy;
            var hasBody = !body.IsNullOrEmpty();
            if (RequestMethod != HttpRequestMethods.Get
                && hasBody)
            {
                return await httpClient.PostStringAsync(url, body, cancellationToken);
            }
            var reqUrl = hasBody
                ? url + body
                : url;
            return await httpClient.GetStringAsync(reqUrl, cancellationToken);
        }
        catch
        {
        }
        return default;
    }
}

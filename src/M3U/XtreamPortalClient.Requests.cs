using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public sealed partial class XtreamPortalClient
{
    private string PlayerApiUrl => Url + @"/player_api.php?";

    private string Credentials => @"username=" + m_Username + @"&password=" + m_Password;

    public string GetPortalUrl()
    {
        return Url;
    }

    public string GetPortalName()
    {
        return m_Host;
    }

    public Task<PlaylistData> LoadPortalPlaylistAsync(string categoryId, CancellationToken cancellationToken)
    {
        return LoadLivePlaylistAsync(categoryId, cancellationToken);
    }

    private Task<XtreamPlayerApi> FetchPlayerApiAsync(CancellationToken cancellationToken)
    {
        return GetHttpResponseAsync<XtreamPlayerApi>(PlayerApiUrl, Credentials, cancellationToken);
    }

    /// <summary>
    /// The account request again, by GET with the query in the address, for servers that refuse the POST one.
    /// </summary>
    private Task<XtreamPlayerApi> FetchAccountInfoAsync(CancellationToken cancellationToken)
    {
        return GetHttpResponseAsync<XtreamPlayerApi>(PlayerApiUrl + Credentials, null, cancellationToken);
    }

    private Task<List<XtreamCategory>> FetchLiveCategoriesAsync(CancellationToken cancellationToken)
    {
        return GetHttpResponseAsync<List<XtreamCategory>>(PlayerApiUrl, Credentials + @"&action=get_live_categories", cancellationToken);
    }

    private Task<List<XtreamCategory>> FetchVodCategoriesAsync(CancellationToken cancellationToken)
    {
        return GetHttpResponseAsync<List<XtreamCategory>>(PlayerApiUrl, Credentials + @"&action=get_vod_categories", cancellationToken);
    }

    private Task<List<XtreamCategory>> FetchSeriesCategoriesAsync(CancellationToken cancellationToken)
    {
        return GetHttpResponseAsync<List<XtreamCategory>>(PlayerApiUrl, Credentials + @"&action=get_series_categories", cancellationToken);
    }

    private Task<List<XtreamChannels>> FetchLiveStreamsAsync(CancellationToken cancellationToken)
    {
        return GetHttpResponseAsync<List<XtreamChannels>>(PlayerApiUrl, Credentials + @"&action=get_live_streams", cancellationToken);
    }

    private Task<List<XtreamChannels>> FetchLiveStreamsByCategoryAsync(string categoryId, CancellationToken cancellationToken)
    {
        return GetHttpResponseAsync<List<XtreamChannels>>(PlayerApiUrl, Credentials + @"&action=get_live_streams&category_id=" + categoryId, cancellationToken);
    }

    private Task<List<XtreamChannels>> FetchVodStreamsAsync(CancellationToken cancellationToken)
    {
        return GetHttpResponseAsync<List<XtreamChannels>>(PlayerApiUrl, Credentials + @"&action=get_vod_streams", cancellationToken);
    }

    private Task<List<XtreamChannels>> FetchVodStreamsByCategoryAsync(string categoryId, CancellationToken cancellationToken)
    {
        return GetHttpResponseAsync<List<XtreamChannels>>(PlayerApiUrl, Credentials + @"&action=get_vod_streams&category_id=" + categoryId, cancellationToken);
    }

    private Task<List<XtreamSeries>> FetchSeriesByCategoryAsync(string categoryId, CancellationToken cancellationToken)
    {
        return GetHttpResponseAsync<List<XtreamSeries>>(PlayerApiUrl, Credentials + @"&action=get_series&category_id=" + categoryId, cancellationToken);
    }

    private Task<XtreamSeriesInfo> FetchSeriesInfoAsync(string seriesId, CancellationToken cancellationToken)
    {
        return GetHttpResponseAsync<XtreamSeriesInfo>(PlayerApiUrl, Credentials + @"&action=get_series_info&series_id=" + seriesId, cancellationToken);
    }

    private Task<XtreamEpgListings> FetchShortEpgAsync(string streamId, CancellationToken cancellationToken)
    {
        return GetHttpResponseAsync<XtreamEpgListings>(PlayerApiUrl, Credentials + @"&action=get_short_epg&stream_id=" + streamId, cancellationToken);
    }

    private Task<XtreamEpgListings> FetchEpgDataTableAsync(string streamId, CancellationToken cancellationToken)
    {
        return GetHttpResponseAsync<XtreamEpgListings>(PlayerApiUrl, Credentials + @"&action=get_simple_data_table&stream_id=" + streamId, cancellationToken);
    }
}

using libmpv.HttpWeb;
using belreren.M3U;
using belreren.M3U.Models;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Stream-portal contract. Paired getters and setters hold the identity the portal presents: MAC,
/// device ids, serial number, STB model, firmware, timezone, language, bearer token and handshake
/// value. Others hold HTTP settings: endpoint, origin, user agent, proxy, method, page size and
/// caching. Cancellable asynchronous loaders fetch all channels, paged playlists, series pages,
/// genre channels and a single playable entry.
/// </summary>
public interface IStreamPortal
{
    void SetPageSize(int pageSize);
    void SetHttpMethod(HttpRequestMethods method);
    void SetCacheEnabled(bool enabled);
    void SetMac(string mac);
    string GetBearerToken();
    void SetBearerToken(string bearerToken);
    string GetDeviceId2();
    void SetDeviceId2(string deviceId2);
    string GetStbModel();
    void SetStbModel(string stbModel);
    string GetMacAddress();
    void SetMacAddress(string macAddress);
    string GetHandshakeRandom();
    void SetHandshakeRandom(string handshakeRandom);
    string GetDeviceId();
    void SetDeviceId(string deviceId);
    string GetSerialNumber();
    void SetSerialNumber(string serialNumber);
    string GetTimezone();
    void SetTimezone(string timezone);
    string GetLanguage();
    void SetLanguage(string language);
    string GetTimezoneCookie();
    /// <summary>
    /// Stores the timezone used for the cookie, separately from the value set through SetTimezone.
    /// </summary>
    void SetTimezoneCookie(string timezone);
    string GetOrigin();
    /// <summary>
    /// The parameter is named referer, but it sets the value returned by GetOrigin.
    /// </summary>
    void SetOrigin(string referer);
    string GetEndpoint();
    void SetEndpoint(string endpoint);
    string GetUserAgent();
    void SetUserAgent(string userAgent);
    string GetHttpProxy();
    void SetHttpProxy(string httpProxy);
    string GetFirmware();
    void SetFirmware(string firmware);
    Task<PlaylistData> LoadAllChannelsAsync(string url, CancellationToken ct);
    /// <summary>
    /// Resolves one item, identified by URL type, URL, stream id and channel id, into a PlayEntry.
    /// </summary>
    Task<PlayEntry> LoadStreamEntryAsync(UrlTypeEnum urlType, string url, string streamId, string channelId, CancellationToken ct);
    Task<PlaylistData> LoadPagedPlaylistAsync(string category, int page, CancellationToken ct);
    Task<PlaylistData> LoadSeriesPageAsync(string title, string itemId, string category, int kind, CancellationToken ct);
    Task<PlaylistData> LoadGenreChannelsAsync(string genreId, CancellationToken ct);
}

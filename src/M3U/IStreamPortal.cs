using libmpv.HttpWeb;
using belreren.M3U;
using belreren.M3U.Models;
using System.Threading;
using System.Threading.Tasks;

public interface IStreamPortal
{
    void SetPageSize(int pageSize);
    void SetHttpMethod(HttpRequestMethods method);
    void SetCacheEnabled(bool enabled);
    void SetBaseUrl(string mac);
    string GetBearerToken();
    void SetBearerToken(string bearerToken);
    string GetUsername();
    void SetUsername(string deviceId2);
    string GetPassword();
    void SetPassword(string stbModel);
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
    string GetReferrer();
    void SetReferrer(string timezone);
    string GetOrigin();
    void SetOrigin(string referer);
    string GetEndpoint();
    void SetEndpoint(string endpoint);
    string GetAcceptHeader();
    void SetAcceptHeader(string userAgent);
    string GetContentType();
    void SetContentType(string httpProxy);
    string GetAuthorization();
    void SetAuthorization(string firmware);
    Task<PlaylistData> LoadHostPlaylistAsync(string url, CancellationToken ct);
    Task<PlayEntry> LoadStreamEntryAsync(UrlTypeEnum urlType, string url, string streamId, string channelId, CancellationToken ct);
    Task<PlaylistData> LoadPagedPlaylistAsync(string category, int page, CancellationToken ct);
    Task<PlaylistData> LoadPlaylistWithCredentialsAsync(string title, string itemId, string category, int kind, CancellationToken ct);
    Task<PlaylistData> LoadUserPlaylistAsync(string genreId, CancellationToken ct);
}

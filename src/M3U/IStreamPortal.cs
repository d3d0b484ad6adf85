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
    void SetBaseUrl(string baseUrl);
    string GetHost();
    void SetHost(string host);
    string GetUsername();
    void SetUsername(string username);
    string GetPassword();
    void SetPassword(string password);
    string GetMacAddress();
    void SetMacAddress(string macAddress);
    string GetToken();
    void SetToken(string token);
    string GetDeviceId();
    void SetDeviceId(string deviceId);
    string GetSerialNumber();
    void SetSerialNumber(string serialNumber);
    string GetTimezone();
    void SetTimezone(string timezone);
    string GetLanguage();
    void SetLanguage(string language);
    string GetReferrer();
    void SetReferrer(string referrer);
    string GetOrigin();
    void SetOrigin(string origin);
    string GetCookie();
    void SetCookie(string cookie);
    string GetAcceptHeader();
    void SetAcceptHeader(string accept);
    string GetContentType();
    void SetContentType(string contentType);
    string GetAuthorization();
    void SetAuthorization(string authorization);
    Task<PlaylistData> LoadHostPlaylistAsync(string host, CancellationToken ct);
    Task<PlayEntry> LoadStreamEntryAsync(UrlTypeEnum urlType, string streamId, string extension, string name, CancellationToken ct);
    Task<PlaylistData> LoadPagedPlaylistAsync(string url, int page, CancellationToken ct);
    Task<PlaylistData> LoadPlaylistWithCredentialsAsync(string url, string username, string password, int page, CancellationToken ct);
    Task<PlaylistData> LoadUserPlaylistAsync(string username, CancellationToken ct);
}

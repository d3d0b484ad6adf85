using libmpv.HttpWeb;
using belreren.M3U;
using belreren.M3U.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

public interface IPlaylistPortal
{
    void SetRequestMethod(HttpRequestMethods method);
    string GetUserAgent();
    string GetServerUrl();
    string GetPortalUrl();
    void SetServerUrl(string serverUrl);
    string GetPortalName();
    void SetUserAgent(string userAgent);
    Task<PlaylistData> LoadPlaylistAsync(string server, string userName, string password, string userAgent, CancellationToken ct);
    Task<Dictionary<string, List<M3UEntry>>> LoadGroupedEntriesAsync(CancellationToken ct);
    Task<PlaylistData> LoadPlaylistPageAsync(string url, int page, CancellationToken ct);
    Task<PlaylistData> LoadCategoryAsync(string category, CancellationToken ct);
    Task<PlaylistData> LoadPortalPlaylistAsync(string portal, CancellationToken ct);
    string BuildStreamUrl(string streamId, UrlTypeEnum urlType, string extension, string name);
}

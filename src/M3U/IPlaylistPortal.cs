using libmpv.HttpWeb;
using belreren.M3U;
using belreren.M3U.Models;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

/// <summary>
/// Playlist-style portal contract. Setters fix the HTTP request method, user agent and proxy, and
/// getters read back the username, password, portal URL and name. Asynchronous loaders fetch
/// playlist data from an address and credentials, grouped entries keyed by string, pages,
/// categories and portal playlists.
/// </summary>
public interface IPlaylistPortal
{
    void SetRequestMethod(HttpRequestMethods method);
    string GetUsername();
    string GetPassword();
    string GetPortalUrl();
    void SetUserAgent(string userAgent);
    string GetPortalName();
    void SetHttpProxy(string httpProxy);
    Task<PlaylistData> LoadPlaylistAsync(string address, string pathSuffix, string username, string password, CancellationToken ct);
    Task<Dictionary<string, List<M3UEntry>>> LoadGroupedEntriesAsync(CancellationToken ct);
    Task<PlaylistData> LoadPlaylistPageAsync(string categoryId, int kind, CancellationToken ct);
    Task<PlaylistData> LoadCategoryAsync(string categoryId, CancellationToken ct);
    Task<PlaylistData> LoadPortalPlaylistAsync(string categoryId, CancellationToken ct);
    /// <summary>
    /// Returns a stream URL built from the stream path, URL type, stream type and category id.
    /// </summary>
    string BuildStreamUrl(string streamPath, UrlTypeEnum urlType, string streamType, string categoryId);
}

/*
 * Contract for loading M3U entries from a local file, from a URL requested with a given user
 * agent, or from an open stream. It also reads MagUserInfo from a URL, and every call is
 * asynchronous and cancellable.
 */
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace belreren.M3U;

public interface IM3UFile
{
    Task<List<M3UEntry>> LoadFromFileAsync(string file, CancellationToken ct);
    Task<List<M3UEntry>> LoadFromUrlAsync(string url, string userAgent, CancellationToken ct);
    Task<List<M3UEntry>> LoadFromStreamAsync(Stream stream, CancellationToken ct);
    Task<MagUserInfo> GetUserInfoAsync(string url, string userAgent, CancellationToken ct);
}

/*
 * Loads M3U playlist entries from a local file, an HTTP URL or an open stream, and fetches account
 * details from a player API endpoint as JSON. The file and URL loaders both hand their stream to
 * LoadFromStreamAsync, which runs M3UParser on a thread-pool thread. Each HTTP call builds a new
 * HttpClientEx with the caller's user agent, gzip/deflate decompression and the proxy from
 * PortalClient. The file, URL and user-info methods swallow every exception and signal failure by
 * returning null, so callers must check for null rather than catch.
 */
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using libmpv.HttpWeb;
using libmpv.Extensions;
using libmpv.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;

namespace belreren.M3U
{
    public class M3UFile : IM3UFile
    {
        private static IM3UFile _instance;

        public M3UFile()
        {
        }

        /// <summary>
        /// Created on first access and reused afterwards; the class holds no per-instance state, so
        /// every instance behaves the same.
        /// </summary>
        public static IM3UFile Instance => _instance ?? (_instance = new M3UFile());

        public async Task<List<M3UEntry>> LoadFromFileAsync(string file, CancellationToken ct)
        {
            try
            {
                // Any error while opening or parsing the file ends in the empty catch, and the
                // method returns null.
                return await LoadFromStreamAsync(FileExtensions.OpenRead(file), ct);
            }
            catch
            {
            }

            return null;
        }

        public async Task<List<M3UEntry>> LoadFromUrlAsync(string url, string userAgent, CancellationToken ct)
        {
            try
            {
                using (var client = new HttpClientEx())
                {
                    client.UserAgent = userAgent;
                    client.AutomaticDecompression = System.Net.DecompressionMethods.GZip |
                                                    System.Net.DecompressionMethods.Deflate;
                    client.HttpProxy = PortalClient.GetInstance().GetHttpProxy();

                    // If GetStreamAsync yields null, control falls through to the null return
                    // below rather than producing an empty list.
                    using (var stream = await client.GetStreamAsync(url, ct))
                    {
                        if (stream != null)
                        {
                            return await LoadFromStreamAsync(stream, ct);
                        }
                    }
                }
            }
            catch
            {
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        public async Task<List<M3UEntry>> LoadFromStreamAsync(Stream stream, CancellationToken ct)
        {
            // Parsing is synchronous, so it runs on the thread pool. The token only stops the task
            // if cancellation is requested before it starts. No catch here, so parser exceptions
            // reach the caller.
            return await Task.Run<List<M3UEntry>>(() =>
            {
                var parser = new M3UParser();
                return parser.ParseByStream(stream);
            }, ct).ConfigureAwait(false);
        }

        public async Task<MagUserInfo> GetUserInfoAsync(string url, string userAgent, CancellationToken ct)
        {
            try
            {
                var info = await GetPlayerApiAsync(url, userAgent, ct);
                // Returns null both when the request fails and when the JSON has no user_info
                // object.
                if (info?.user_info != null) return info.user_info;
            }
            catch
            {
            }

            return null;
        }

        [MethodImpl(MethodImplOptions.AggressiveInlining)]
        private async Task<MagPlayerApi> GetPlayerApiAsync(string url, string userAgent, CancellationToken ct)
        {
            try
            {
                MagPlayerApi info = null;
                using (var client = new HttpClientEx())
                {
                    client.UserAgent = userAgent;
                    client.HttpProxy = PortalClient.GetInstance().GetHttpProxy();
                    client.AutomaticDecompression = System.Net.DecompressionMethods.GZip |
                                                    System.Net.DecompressionMethods.Deflate;
                    var text = await client.GetStringAsync(url, ct);
                    // Deserializes only when some text came back; otherwise info stays null.
                    if (text.Any())
                    {
                        info = JsonSerializer.DeserializeObject<MagPlayerApi>(text);
                    }
                }

                return info;
            }
            catch
            {
            }

            return null;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using Xunit;

namespace BifElevator.Tests
{
    public class XtreamPortalClientTests
    {
        private const string Account = "{\"user_info\":{\"username\":\"u\",\"password\":\"p\",\"status\":\"Active\"},\"server_info\":{\"url\":\"\",\"port\":\"\"}}";

        [Fact]
        public async Task LoadPlaylistReadsAccountAndCategoriesFromTheServerItNames()
        {
            using var server = new XtreamServer(null);
            server.Reply = (path, query) =>
                path == "/x/player_api.php" && !query.Contains("action")
                    ? "{\"user_info\":{\"username\":\" u2 \",\"password\":\"p2\",\"status\":\"Active\"},\"server_info\":{\"url\":\"127.0.0.1\",\"port\":\"" + server.Port + "\"}}"
                : path != "/player_api.php" || !query.StartsWith("username=u2&password=p2&") ? null
                : query.EndsWith("get_live_categories") ? "[{\"category_id\":\"1\",\"category_name\":\"News\",\"parent_id\":0}]"
                : query.EndsWith("get_vod_categories") ? "[{\"category_id\":\"2\",\"category_name\":\"Films\",\"parent_id\":0}]"
                : query.EndsWith("get_series_categories") ? "[{\"category_id\":\"3\",\"category_name\":\"Shows\",\"parent_id\":0}]"
                : null;
            var client = new XtreamPortalClient();

            var data = await client.LoadPlaylistAsync(server.Url + "/x", null, "u", "p", CancellationToken.None);

            Assert.Equal(PortalType.UserPass, data.EntryType);
            Assert.Equal("Active", data.AccountInfo.status);
            Assert.Equal("News", ((List<XtreamCategory>)data.Entry)[0].category_name);
            Assert.Equal(2, ((List<XtreamCategory>)data.VodCategories)[0].category_id);
            Assert.Equal("Shows", ((List<XtreamCategory>)data.SeriesCategories)[0].category_name);
            Assert.Equal(server.Url + "/u2/p2/7", client.BuildStreamUrl("7", UrlTypeEnum.Live, null, null));
        }

        [Fact]
        public async Task AccountFailuresGiveAnEmptyAccountOrTheGetRetry()
        {
            var dead = await new XtreamPortalClient().LoadPlaylistAsync("http://127.0.0.1:" + XtreamServer.FreePort(), null, "u", "p", CancellationToken.None);
            Assert.Equal(PortalType.UserPass, dead.EntryType);
            Assert.Null(dead.AccountInfo);

            using var server = new XtreamServer((path, query) => query.StartsWith("?") ? Account : null);
            var data = await new XtreamPortalClient().LoadPlaylistAsync(server.Url, null, "u", "p", CancellationToken.None);
            Assert.Equal("u", data.AccountInfo.username);
        }

        [Fact]
        public async Task SortedEpgDropsEndedProgrammesAndOrdersTheRest()
        {
            var now = DateTimeOffset.Now.ToUnixTimeSeconds();
            using var server = new XtreamServer((path, query) =>
                !query.Contains("action") ? Account
                : query.EndsWith("action=get_simple_data_table&stream_id=5")
                    ? "{\"epg_listings\":[{\"title\":\"later\",\"start_timestamp\":\"" + (now + 100) + "\",\"stop_timestamp\":\"" + (now + 200) + "\"},"
                      + "{\"title\":\"ended\",\"start_timestamp\":\"" + (now - 100) + "\",\"stop_timestamp\":\"" + (now - 10) + "\"},"
                      + "{\"title\":\"running\",\"start_timestamp\":\"" + (now - 50) + "\",\"stop_timestamp\":\"" + (now + 50) + "\"}]}"
                : null);
            var client = new XtreamPortalClient();
            await client.LoadPlaylistAsync(server.Url, null, "u", "p", CancellationToken.None);

            var epg = await client.GetSortedEpgListingsAsync("5", CancellationToken.None);

            Assert.Equal(new[] { "running", "later" }, epg.epg_listings.ConvertAll(e => e.title));
        }

        [Fact]
        public async Task StreamUrlPutsKindSegmentAndCategory()
        {
            Assert.Equal(string.Empty, new XtreamPortalClient().BuildStreamUrl("7", UrlTypeEnum.Live, "live", "3"));
            using var server = new XtreamServer((path, query) => !query.Contains("action") ? Account : null);
            var client = new XtreamPortalClient();
            await client.LoadPlaylistAsync(server.Url, null, "u", "p", CancellationToken.None);

            Assert.Equal(server.Url + "/live/u/p/7?category_id=3", client.BuildStreamUrl("7", UrlTypeEnum.Live, "live", "3"));
            Assert.Equal(server.Url + "/movie/u/p/7.mp4", client.BuildStreamUrl("7.mp4", UrlTypeEnum.Vod, "movie", null));
            Assert.Equal(server.Url + "/series/u/p/8.mkv?category_id=8", client.BuildStreamUrl("8.mkv", UrlTypeEnum.Vod, "series", "8"));
        }

        /// <summary>
        /// An Xtream server on 127.0.0.1: Reply(path, query) gives the JSON for a request, or null for 404.
        /// A POST's body is its query; a GET's query keeps its leading "?".
        /// </summary>
        private sealed class XtreamServer : IDisposable
        {
            private readonly HttpListener m_Listener = new HttpListener();

            public XtreamServer(Func<string, string, string> reply)
            {
                Reply = reply;
                Port = FreePort();
                Url = "http://127.0.0.1:" + Port;
                m_Listener.Prefixes.Add(Url + "/");
                m_Listener.Start();
                _ = Task.Run(ServeAsync);
            }

            public Func<string, string, string> Reply;

            public int Port { get; }

            public string Url { get; }

            public static int FreePort()
            {
                var probe = new TcpListener(IPAddress.Loopback, 0);
                probe.Start();
                var port = ((IPEndPoint)probe.LocalEndpoint).Port;
                probe.Stop();
                return port;
            }

            private async Task ServeAsync()
            {
                while (m_Listener.IsListening)
                {
                    HttpListenerContext context;
                    try
                    {
                        context = await m_Listener.GetContextAsync();
                    }
                    catch
                    {
                        return;
                    }
                    string query;
                    using (var reader = new StreamReader(context.Request.InputStream))
                        query = context.Request.HttpMethod == "POST" ? await reader.ReadToEndAsync() : context.Request.Url.Query;
                    var body = Reply(context.Request.Url.AbsolutePath, query);
                    context.Response.StatusCode = body is null ? 404 : 200;
                    var bytes = Encoding.UTF8.GetBytes(body ?? string.Empty);
                    await context.Response.OutputStream.WriteAsync(bytes);
                    context.Response.Close();
                }
            }

            public void Dispose() => m_Listener.Close();
        }
    }
}

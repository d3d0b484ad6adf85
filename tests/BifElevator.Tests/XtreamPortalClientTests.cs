using System;
using System.Collections.Generic;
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
            LocalHttpServer server = null;
            server = new LocalHttpServer((path, p, request) =>
                path == "/x/player_api.php" && p["action"] == null
                    ? "{\"user_info\":{\"username\":\" u2 \",\"password\":\"p2\",\"status\":\"Active\"},\"server_info\":{\"url\":\"127.0.0.1\",\"port\":\"" + new Uri(server.Url).Port + "\"}}"
                : path != "/player_api.php" || p["username"] != "u2" || p["password"] != "p2" ? null
                : p["action"] == "get_live_categories" ? "[{\"category_id\":\"1\",\"category_name\":\"News\",\"parent_id\":0}]"
                : p["action"] == "get_vod_categories" ? "[{\"category_id\":\"2\",\"category_name\":\"Films\",\"parent_id\":0}]"
                : p["action"] == "get_series_categories" ? "[{\"category_id\":\"3\",\"category_name\":\"Shows\",\"parent_id\":0}]"
                : null);
            using (server)
            {
                var client = new XtreamPortalClient();

                var data = await client.LoadPlaylistAsync(server.Url + "x", null, "u", "p", CancellationToken.None);

                Assert.Equal(PortalType.UserPass, data.EntryType);
                Assert.Equal("Active", data.AccountInfo.status);
                Assert.Equal("News", ((List<XtreamCategory>)data.Entry)[0].category_name);
                Assert.Equal(2, ((List<XtreamCategory>)data.VodCategories)[0].category_id);
                Assert.Equal("Shows", ((List<XtreamCategory>)data.SeriesCategories)[0].category_name);
                Assert.Equal(server.Url + "u2/p2/7", client.BuildStreamUrl("7", UrlTypeEnum.Live, null, null));
            }
        }

        [Fact]
        public async Task AccountFailuresGiveAnEmptyAccountOrTheGetRetry()
        {
            var closed = new LocalHttpServer((path, p, request) => null);
            closed.Dispose();
            var dead = await new XtreamPortalClient().LoadPlaylistAsync(closed.Url.TrimEnd('/'), null, "u", "p", CancellationToken.None);
            Assert.Equal(PortalType.UserPass, dead.EntryType);
            Assert.Null(dead.AccountInfo);

            using var server = new LocalHttpServer((path, p, request) => request.HttpMethod == "GET" ? Account : null);
            var data = await new XtreamPortalClient().LoadPlaylistAsync(server.Url.TrimEnd('/'), null, "u", "p", CancellationToken.None);
            Assert.Equal("u", data.AccountInfo.username);
        }

        [Fact]
        public async Task SortedEpgDropsEndedProgrammesAndOrdersTheRest()
        {
            var now = DateTimeOffset.Now.ToUnixTimeSeconds();
            using var server = new LocalHttpServer((path, p, request) =>
                p["action"] == null ? Account
                : p["action"] == "get_simple_data_table" && p["stream_id"] == "5"
                    ? "{\"epg_listings\":[{\"title\":\"later\",\"start_timestamp\":\"" + (now + 100) + "\",\"stop_timestamp\":\"" + (now + 200) + "\"},"
                      + "{\"title\":\"ended\",\"start_timestamp\":\"" + (now - 100) + "\",\"stop_timestamp\":\"" + (now - 10) + "\"},"
                      + "{\"title\":\"running\",\"start_timestamp\":\"" + (now - 50) + "\",\"stop_timestamp\":\"" + (now + 50) + "\"}]}"
                : null);
            var client = new XtreamPortalClient();
            await client.LoadPlaylistAsync(server.Url.TrimEnd('/'), null, "u", "p", CancellationToken.None);

            var epg = await client.GetSortedEpgListingsAsync("5", CancellationToken.None);

            Assert.Equal(new[] { "running", "later" }, epg.epg_listings.ConvertAll(e => e.title));
        }

        [Fact]
        public async Task StreamUrlPutsKindSegmentAndCategory()
        {
            Assert.Equal(string.Empty, new XtreamPortalClient().BuildStreamUrl("7", UrlTypeEnum.Live, "live", "3"));
            using var server = new LocalHttpServer((path, p, request) => p["action"] == null ? Account : null);
            var client = new XtreamPortalClient();
            await client.LoadPlaylistAsync(server.Url.TrimEnd('/'), null, "u", "p", CancellationToken.None);

            Assert.Equal(server.Url + "live/u/p/7?category_id=3", client.BuildStreamUrl("7", UrlTypeEnum.Live, "live", "3"));
            Assert.Equal(server.Url + "movie/u/p/7.mp4", client.BuildStreamUrl("7.mp4", UrlTypeEnum.Vod, "movie", null));
            Assert.Equal(server.Url + "series/u/p/8.mkv?category_id=8", client.BuildStreamUrl("8.mkv", UrlTypeEnum.Vod, "series", "8"));
        }
    }
}

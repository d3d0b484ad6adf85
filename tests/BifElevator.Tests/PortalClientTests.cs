using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using System.Threading.Tasks;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using Xunit;

namespace BifElevator.Tests
{
    // A MAC portal on 127.0.0.1. Calls that build M3UEntry (channels, films, series) need WPF and cannot run here.
    public class PortalClientTests
    {
        private const string Mac = "00:1A:79:12:34:56";

        private static string Call(NameValueCollection p) => p["type"] + "/" + p["action"];

        [Fact]
        public async Task LoadPortalFindsTheEndpointThenReadsProfileExpiryGenresAndCategories()
        {
            NameValueCollection profile = null;
            string bearer = null, macCookie = null;
            using var server = new LocalHttpServer((path, p, request) =>
            {
                if (path == "/c/xpcom.common.js") return "this.ajax_loader = this.portal_protocol + \"://\" + this.portal_ip + \"/portal.php\";";
                if (path == "/c/version.js") return "var ver = '5.3.1';";
                if (path != "/portal.php") return null;
                switch (Call(p))
                {
                    case "stb/handshake": return "{\"js\":{\"token\":\"TOKEN1\",\"random\":\"r1\"}}";
                    case "stb/get_profile":
                        profile = p;
                        bearer = request.Headers["Authorization"];
                        macCookie = request.Cookies["mac"]?.Value;
                        return "{\"js\":{\"id\":7,\"status\":0}}";
                    case "account_info/get_main_info": return "{\"js\":{\"end_date\":\"2030-01-01 00:00:00\"}}";
                    case "itv/get_genres": return "{\"js\":[{\"id\":\"*\",\"title\":\"All\"},{\"id\":\"2\",\"title\":\"News\"}]}";
                    case "vod/get_categories": return "{\"js\":[{\"id\":\"10\",\"title\":\"Films\"}]}";
                    case "series/get_categories": return "{\"js\":[{\"id\":\"20\",\"title\":\"Shows\"}]}";
                }
                return null;
            });
            var client = new PortalClient();
            client.SetMac(Mac);

            var data = await client.LoadPortalAsync(server.Url + "c/", CancellationToken.None);

            Assert.Null(data.Msg);
            Assert.Equal(server.Url + "portal.php?", client.GetEndpoint());
            Assert.Equal("News", ((List<MagGenre>)data.Entry)[1].title);
            Assert.Equal("Films", ((List<MagCategory>)data.VodCategories)[0].title);
            Assert.Equal("Shows", ((List<MagCategory>)data.SeriesCategories)[0].title);
            Assert.Equal("2030-01-01 00:00:00", data.AccountInfo.exp_date);
            Assert.Equal("Bearer TOKEN1", bearer);
            Assert.Equal("00%3A1A%3A79%3A12%3A34%3A56", macCookie);
            var serial = Hash.Md5Hash(Mac, 13, 'A', null);
            Assert.Equal(serial, profile["sn"]);
            Assert.Equal(Hash.Sha256Hash(serial + Mac, 0, 'A', null), profile["signature"]);
            Assert.Equal("MAG250", profile["stb_type"]);
            Assert.Contains("PORTAL version: 5.3.1;", profile["ver"]);
        }

        [Theory]
        [InlineData("{\"js\":{\"token\":\"\",\"cut_off_msg\":\"Account cut off\"}}", "{\"js\":{\"id\":7}}", "Account cut off")]
        [InlineData("{\"js\":{\"token\":\"T\"}}", "{\"js\":{\"status\":1,\"block_msg\":\"Blocked by operator\"}}", "Blocked by operator")]
        [InlineData("{\"js\":{\"token\":\"T\"}}", "{\"js\":{\"status\":1}}", null)]
        public async Task RefusedAccountsGiveThePortalsMessageAndNoData(string handshake, string profile, string message)
        {
            using var server = new LocalHttpServer((path, p, request) =>
                Call(p) == "stb/handshake" ? handshake : Call(p) == "stb/get_profile" ? profile : "{\"js\":[]}");
            var client = new PortalClient();
            client.SetMac(Mac);

            var data = await client.LoadPortalAsync(server.Url + "portal.php", CancellationToken.None);

            Assert.Equal(message, data.Msg);
            Assert.Null(data.AccountInfo);
        }

        [Theory]
        [InlineData("stalker_portal/c/", "/server/load.php", "5.6.2", "stalker_portal/server/load.php?", "5.6.2")]
        [InlineData("c/", null, null, "portal.php?", "5.3.0")]
        public async Task ResolvePortalUrlReadsEndpointAndVersionFromTheClientFiles(string dir, string loader, string version, string endpoint, string readVersion)
        {
            using var server = new LocalHttpServer((path, p, request) =>
                path == "/" + dir + "xpcom.common.js" && loader != null ? "this.ajax_loader = this.portal_protocol + '://' + this.portal_ip + '/' + this.portal_path + '" + loader + "';"
                : path == "/" + dir + "version.js" && version != null ? "var ver = '" + version + "';"
                : null);
            var client = new PortalClient();

            Assert.Equal(server.Url + endpoint, await client.ResolvePortalUrl(server.Url + dir, "", CancellationToken.None));
            Assert.Equal(server.Url + dir, client.GetOrigin());
            Assert.Contains("PORTAL version: " + readVersion + ";", client.GetFirmware());
        }

        [Theory]
        [InlineData(UrlTypeEnum.Live, "HTTP_TMP_LINK", "itv", "", true)]
        [InlineData(UrlTypeEnum.Vod, "HTTP_TMP_LINK", "vod", "", false)]
        [InlineData(UrlTypeEnum.Series, "3", "vod", "3", true)]
        [InlineData(UrlTypeEnum.TvArchive, "", "tv_archive", "", true)]
        public async Task StreamEntryIsTheCreateLinkUrlWithTheChannelsShortEpg(UrlTypeEnum urlType, string streamId, string type, string series, bool epg)
        {
            const string cmd = "ffmpeg http://h/play/live.php?mac=00:1A:79:12:34:56&stream=5 x+y";
            NameValueCollection link = null;
            using var server = new LocalHttpServer((path, p, request) =>
            {
                switch (Call(p))
                {
                    case "stb/handshake": return "{\"js\":{\"token\":\"T\"}}";
                    case "stb/get_profile": return "{\"js\":{\"id\":7}}";
                    case "itv/get_short_epg": return p["ch_id"] == "7" ? "{\"js\":[{\"id\":\"1\",\"ch_id\":\"7\",\"name\":\"News\",\"start_timestamp\":1700000000}]}" : null;
                }
                if (p["action"] != "create_link") return null;
                link = p;
                return "{\"js\":{\"cmd\":\"ffmpeg http://127.0.0.1:1/stream.ts\"}}";
            });
            var client = new PortalClient();
            client.SetMac(Mac);
            client.SetHttpMethod(libmpv.HttpWeb.HttpRequestMethods.Get);
            client.SetEndpoint(server.Url + "portal.php?");

            var entry = await client.LoadStreamEntryAsync(urlType, cmd, streamId, "7", CancellationToken.None);

            Assert.Equal("http://127.0.0.1:1/stream.ts", entry.Link);
            Assert.Equal(type, link["type"]);
            Assert.Equal(cmd, link["cmd"]);
            Assert.Equal(series, link["series"]);
            Assert.Equal(epg ? "News" : null, entry.Epg?[0].name);
        }

        [Fact]
        public async Task CatchUpTableReadsEveryPageUpToTotalItems()
        {
            var pages = new List<string>();
            using var server = new LocalHttpServer((path, p, request) =>
            {
                if (Call(p) != "epg/get_simple_data_table" || p["ch_id"] != "7" || p["date"] != "2026-12-10") return null;
                pages.Add(p["p"]);
                return p["p"] == "1" ? "{\"js\":{\"total_items\":3,\"data\":[{\"id\":\"1\"},{\"id\":\"2\"}]}}"
                    : "{\"js\":{\"total_items\":3,\"data\":[{\"id\":\"" + (p["p"] == "2" ? "3" : "extra") + "\"}]}}";
            });
            var client = new PortalClient();
            client.SetEndpoint(server.Url + "portal.php?");

            var items = await client.LoadEpgDataTableAsync("7", "2026-12-10", CancellationToken.None);

            Assert.Equal(new[] { "1", "2", "3" }, items.ConvertAll(i => i.id));
            Assert.Equal(new[] { "1", "2" }, pages);
        }

        [Theory]
        [InlineData("live/u1/p1/5.ts", "Active")]
        [InlineData("u1/p1/5", "Active")]
        [InlineData("u1/5", null)]
        public async Task UserPassInfoAsksPlayerApiWithTheStreamUrlsCredentials(string stream, string status)
        {
            using var server = new LocalHttpServer((path, p, request) =>
                path == "/player_api.php" && p["username"] == "u1" && p["password"] == "p1"
                    ? "{\"user_info\":{\"status\":\"Active\",\"max_connections\":\"2\"}}" : null);

            var info = await new PortalClient().LoadUserPassInfoAsync(server.Url + stream, CancellationToken.None);

            Assert.Equal(status, info?.status);
        }
    }
}

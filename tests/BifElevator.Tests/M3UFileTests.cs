using System.Threading;
using System.Threading.Tasks;
using belreren.M3U;
using Xunit;

namespace BifElevator.Tests
{
    // M3UEntry holds WPF value types, so the playlist parser itself cannot run here: only the account lookup can.
    public class M3UFileTests
    {
        [Fact]
        public async Task UserInfoIsThePlayerApiReplysUserInfoOrNull()
        {
            string agent = null;
            using var server = new LocalHttpServer((path, p, request) =>
            {
                agent = request.UserAgent;
                return path == "/ok/player_api.php" && p["username"] == "u"
                    ? "{\"user_info\":{\"status\":\"Active\",\"exp_date\":\"1893456000\",\"active_cons\":\"1\",\"max_connections\":\"2\"}}"
                    : path == "/bad/player_api.php" ? "<html>not an account</html>" : null;
            });

            var info = await M3UFile.Instance.GetUserInfoAsync(server.Url + "ok/player_api.php?username=u&password=p", "VLC/3.0", CancellationToken.None);

            Assert.Equal("VLC/3.0", agent);
            Assert.Equal("Active", info.status);
            Assert.Equal("1893456000", info.exp_date);
            Assert.Equal("1", info.active_cons);
            Assert.Equal("2", info.max_connections);
            Assert.Null(await M3UFile.Instance.GetUserInfoAsync(server.Url + "bad/player_api.php", "VLC/3.0", CancellationToken.None));
        }
    }
}

// TEMPORARY: stands in for MainWindow.xaml(.cs), LocalPlayer, PortalClient, XtreamPortalClient and M3UFile (which
// BitmapExtensions and LibraryPage call) until they come into the build; drop this file then. The signatures are
// copied from the real files (MainWindow.xaml.cs, LocalPlayer.xaml.cs, PortalClient.cs, UserProfileClient.cs, M3UFile.cs).
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Media.Effects;
using libmpv.HttpWeb;
using libthemes.Controls;
using belreren.Classes;
using belreren.M3U.Models;

namespace belreren
{
    public partial class MainWindow : MetroWindow
    {
        public static MainWindow Instance { get; set; }
        public static belreren.Config.SettingsMng ConfigMng;
        public static belreren.Logging.LogWriter Log;
        public static string DefaultLanguage = "English";

        internal BlurEffect Blur;
        internal Grid HalfShowGrid;
        internal Frame PinDialog;

        public static void AddPage(Page page) { }
        public static void SetBlurEffect() { }
        public static void RemovePage() { }
        public void SetBackgroundImage(string imageFile) { }
        public static string GetSearchBarText() => null;
        public static void SetPageCustomization(PageCustomization custom) { }
        public static void SetTitleCountItems(int count) { }
    }
}

namespace belreren.Pages.VideoPlayer
{
    public partial class LocalPlayer : Page
    {
        public LocalPlayer(Account account, PlaylistData data, Dictionary<string, List<M3UEntry>> liveData) { }
    }
}

namespace belreren.M3U
{
    public class M3UFile
    {
        public static IM3UFile Instance => null;
    }
}

public sealed class PortalClient
{
    public static PortalClient GetInstance() => null;
    public void SetHttpMethod(HttpRequestMethods c) { }
    public void SetBaseUrl(string c) { }
    public void SetUsername(string c) { }
    public void SetPassword(string c) { }
    public void SetSerialNumber(string c) { }
    public void SetReferrer(string c) { }
    public void SetAcceptHeader(string c) { }
    public string GetContentType() => null;
    public void SetContentType(string c) { }
    public void SetAuthorization(string c) { }
    public void SetDeviceId(string c) { }
    public Task<PlaylistData> LoadPortalAsync(string url, CancellationToken ct) => null;
    public Task<Dictionary<string, List<M3UEntry>>> LoadGenreGroupsAsync(CancellationToken ct) => null;
}

public sealed class XtreamPortalClient
{
    public static XtreamPortalClient GetInstance() => null;
    public void SetRequestMethod(HttpRequestMethods value) { }
    public void SetUserAgent(string value) { }
    public void SetServerUrl(string value) { }
    public Task<PlaylistData> LoadPlaylistAsync(string player_api, string user_info, string username, string password, CancellationToken cancellationToken) => null;
}

// TEMPORARY: stands in for MainWindow.xaml(.cs), LocalPlayer and PortalClient (which BitmapExtensions calls) until
// they come into the build; drop this file then.
using System.Windows.Controls;
using System.Windows.Media.Effects;
using libthemes.Controls;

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
    }
}

namespace belreren.Pages.VideoPlayer
{
    public partial class LocalPlayer : Page { }
}

public static class PortalClient
{
    public static IStreamPortal GetInstance() => null;
}

// TEMPORARY (drop when MainWindow.xaml.cs compiles): the one member of MainWindow that PortalClient and M3UParser read.
namespace belreren
{
    public partial class MainWindow
    {
        public static belreren.Config.SettingsMng ConfigMng;
    }
}

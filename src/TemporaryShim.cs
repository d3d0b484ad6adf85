// TEMPORARY: stands for MainWindow.ConfigMng until MainWindow.xaml.cs compiles; drop with MainWindow.
namespace belreren { public partial class MainWindow { public static belreren.Config.SettingsMng ConfigMng; } }

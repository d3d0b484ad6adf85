using System;
using System.Windows;
using libthemes.Themes;
using belreren.Helpers;
namespace Player.Ui
{
    public sealed class ThemedApplication : Application
    {
        public static ThemedApplication Current;
        bool _contentLoaded;
        public ThemedApplication()
        {
            DispatcherHelper.Initialize();
            Current = this;
        }
        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            StyleManager.SetAppTheme(Current.Resources, ThemesStyle.Blue);
        }
        [System.Diagnostics.DebuggerNonUserCode()]
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        public void InitializeComponent()
        {
            if (_contentLoaded)
            {
                return;
            }
            _contentLoaded = true;
            this.StartupUri = new System.Uri("MainWindow.xaml", System.UriKind.Relative);

            global::System.Uri resourceLocater = new global::System.Uri("/BifElevator;component/app.xaml", global::System.UriKind.Relative);

            global::System.Windows.Application.LoadComponent(this, resourceLocater);
        }
        [System.CodeDom.Compiler.GeneratedCodeAttribute("PresentationBuildTasks", "4.0.0.0")]
        [System.STAThreadAttribute()]
        [System.Diagnostics.DebuggerNonUserCodeAttribute()]
        public static void Main()
        {
            if (!SingleInstance.IsSingleInstance())
                return;
            ThemedApplication app = new ThemedApplication();
            app.InitializeComponent();
            app.Run();
        }
    }
}

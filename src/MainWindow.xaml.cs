/*
 * Runs the application's main window. The constructor loads settings, applies size, background,
 * language and theme, centres the window in the work area and records a WindowSnapshot of those
 * bounds. The Loaded and Closing handlers finish startup and then write size and state back to the
 * settings. Static wrappers forward to Instance, so other code can swap the main content, stack
 * overlay frames over a blurred base grid, or change the title bar and search box. ViewSwitcher
 * moves between the Standard, Fullscreen and PiP layouts, and uses _dimensions to restore the
 * bounds it saved on leaving Standard.
 */
#region Using Directives
using System;
using System.Collections.Generic;
using System.CodeDom.Compiler;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Effects;

using libmpv.Extensions;
using libmpv.Player;

using libthemes.Controls;
using libthemes.Themes;

using Player.Ui;

using belreren.Classes;
using belreren.Config;
using belreren.Extensions;
using belreren.Helpers;
using belreren.Language;
using belreren.Logging;
using belreren.Pages.Other;
using belreren.Pages.VideoPlayer;
#endregion

namespace belreren
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : MetroWindow
    {
        /// <summary>
        /// Set to AppWindow in the constructor. Every static page and state wrapper below
        /// dereferences it, so they can only be used once the window has been constructed.
        /// </summary>
        public static MainWindow Instance { get; set; }
        /// <summary>
        /// Created and loaded in the constructor, and recreated in the Loaded handler if it is
        /// null. Settings are read from and written to ConfigMng.Instance throughout, and the
        /// Closing handler saves them.
        /// </summary>
        public static SettingsMng ConfigMng;
        public static LogWriter Log;
        /// <summary>
        /// Set from the application domain before the log writer is created. Folder names and the
        /// library file name are appended to it directly when probing for the mpv library.
        /// </summary>
        public static string BaseDirectory;
        /// <summary>
        /// Fallback used when the configured language is empty; it is also always passed as the
        /// first argument to SetAppLanguage.
        /// </summary>
        public static string DefaultLanguage = "English";
        /// <summary>
        /// Set in the Loaded handler: true when no candidate folder holds the mpv library file, or
        /// when probing throws.
        /// </summary>
        public static bool IsMissingMpvDllFile = false;
        /// <summary>
        /// Bounds of the window in its normal layout, restored when leaving Fullscreen or PiP. It
        /// is replaced on entering those states unless the window is maximized, in which case the
        /// older snapshot is kept.
        /// </summary>
        private WindowSnapshot _dimensions;
        /// <summary>
        /// Tracks whether the right button strip is slid out. The More button toggles it, and
        /// PageCustomizationSetter resets it to false.
        /// </summary>
        private bool _rightSideVisible;
        private string CurrentVersion { get; set; }
        /// <summary>
        /// The search TextChanged handler currently attached, kept so it can be detached when the
        /// next page customization arrives; without this, handlers from earlier pages would keep
        /// firing.
        /// </summary>
        private TextChangedEventHandler _lastHandler;
        
        public MainWindow()
        {
            InitializeComponent();

            // Must be set before LogWriter, because the writer is built from this directory.
            BaseDirectory = AppDomain.CurrentDomain.BaseDirectory;

            Log = new LogWriter(BaseDirectory);
            Instance = AppWindow;
            ConfigMng = new SettingsMng();

            // Loading must come before any read of ConfigMng.Instance below.
            ConfigMng.LoadConfig();

            AppWindow.Height = ConfigMng.Instance.Height;
            AppWindow.Width = ConfigMng.Instance.Width;

            // A null path sends SetBackgroundImage down its resource-brush branch; a stored path
            // is loaded asynchronously, so the image appears after the constructor returns.
            if (!ConfigMng.Instance.IsBackgroundImage)
                SetBackgroundImage( null );
            else
                SetBackgroundImage( ConfigMng.Instance.BackgroundImage );

            // An empty language is replaced by the default and written into the settings, so it is
            // saved on close.
            if ( ConfigMng.Instance.Language.IsNullOrEmpty() )
                ConfigMng.Instance.Language = DefaultLanguage;

            LanguageManager.SetAppLanguage(DefaultLanguage, ConfigMng.Instance.Language );

            InvalidateVisual();

            // FirstOrDefault yields '\0' for an empty theme name. Empty names and names starting
            // with 'B' leave the current application theme resources as they are.
            char themeFirstChar = ConfigMng.Instance.Theme.FirstOrDefault();

            if ( themeFirstChar != 'B' && themeFirstChar != '\0' )
            {

                Theme theme = Theme.FromName( ConfigMng.Instance.Theme );

                // An unknown theme name yields null, and the theme is then left unchanged.
                if( theme != null )

                    StyleManager.SetAppTheme( ThemedApplication.Current.Resources, theme );

            }

            var version = System.Reflection.Assembly.GetExecutingAssembly().GetName().Version;

            var extraVer = "-beta";

            CurrentVersion = version.Major + "." +
                             version.Minor + "." +
                             version.Build + "." +
                             version.Revision + extraVer;

            AppWindow.Title = AppWindow.Title + CurrentVersion;

            // Centres the window in the work area. For example, a work area 1920 wide at left 0
            // and a window 1280 wide give Left = (1920 - 1280) / 2 + 0 = 320.
            Rect workingArea = SystemParameters.WorkArea;
            AppWindow.Left = (workingArea.Width - AppWindow.Width) / 2 + workingArea.Left;
            AppWindow.Top = (workingArea.Height - AppWindow.Height) / 2 + workingArea.Top;

            AppWindow.IsAlwaysOnTop = ConfigMng.Instance.IsAlwaysOnTop;

            // Command that only empties SearchBox.
            SearchBoxClearCommand = new RelayCommand( SearchBoxClear );

            // Both branches snapshot the centred bounds and differ only in the window state stored
            // with them.
            if ( ConfigMng.Instance.IsMaximized )
            {
                _dimensions = new WindowSnapshot
                {
                    Width  = AppWindow.Width,
                    Height = AppWindow.Height,

                    Left = AppWindow.Left,
                    Top  = AppWindow.Top
                };

                _dimensions.SetWindowState( WindowState.Maximized );
            }
            else
            {
                _dimensions = new WindowSnapshot
                {
                    Width  = AppWindow.Width,
                    Height = AppWindow.Height,

                    Left = AppWindow.Left,
                    Top  = AppWindow.Top
                };

                _dimensions.SetWindowState( WindowState.Normal );
            }
        }

        /// <summary>
        /// Completes startup after layout: ensures settings exist, optionally waits for the update
        /// check, applies maximized state, shows the library and probes for the mpv library.
        /// </summary>
        private async void MainWindow_OnLoaded( object sender, RoutedEventArgs e )
        {
            if ( ConfigMng == null )
            {
                ConfigMng = new SettingsMng();

                ConfigMng.LoadConfig();
            }
         
            // The update check is awaited, so the library page is set only after it finishes.
            if ( ConfigMng.Instance.AutoUpdate )
                await UpdateApplication.CheckForUpdates();

            if ( ConfigMng.Instance.IsMaximized ) AppWindow.WindowState = WindowState.Maximized;

            SetPage( new LibraryPage( true, true ) );

            try
            {
                // The flag is true when no listed folder contains the file. The path is plain
                // concatenation, so each folder entry must carry its own trailing separator for
                // the path to be well formed.
                IsMissingMpvDllFile = !MpvPlayerHelper.PossibleLibMpvPaths.AnyEnumerable(folder =>
                {
                    return File.Exists(BaseDirectory + folder + "mpv-1.dll");
                });
            }
            catch
            {
                // Any exception while probing is treated as the library being absent.
                IsMissingMpvDllFile = true;
            }
        }

        /// <summary>
        /// Persists size, maximized state and topmost state before the window closes.
        /// </summary>
        private void MainWindow_OnClosing( object sender, CancelEventArgs e )
        {
            var isMaximized = AppWindow.WindowState == WindowState.Maximized;

            // When maximized, the stored size is taken from the snapshot rather than from the
            // window.
            if ( _dimensions != null && isMaximized )
            {
                ConfigMng.Instance.Width  = _dimensions.Width;
                ConfigMng.Instance.Height = _dimensions.Height;
            }
            else
            {
                ConfigMng.Instance.Width  = AppWindow.Width;
                ConfigMng.Instance.Height = AppWindow.Height;
            }

            ConfigMng.Instance.IsMaximized     = isMaximized;

            ConfigMng.Instance.IsAlwaysOnTop = AppWindow.IsAlwaysOnTop;

            // Saved only after every value above has been written into the settings.
            ConfigMng.SaveConfig();

            Log.Write("exiting content.");

            // Blocks the closing thread for 200 ms after the log entry.
            Thread.Sleep( 200 );
        }

        /// <summary>
        /// A non-empty path is loaded on a worker thread: success sets an image brush and the flag,
        /// failure falls back to the theme brush. An empty or null path goes straight to the theme
        /// brush.
        /// </summary>
        public void SetBackgroundImage( string imageFile )
        {
            if ( !imageFile.IsNullOrEmpty() )
            {
                Task.Run( async () =>
                {
                    var img = ( await imageFile.LoadImage() );

                    if ( img != null )
                    {
                        // BaseGrid belongs to the UI thread, so the brush change is marshalled
                        // through the dispatcher.
                        DispatcherHelper.CheckInvokeOnUI( () => BaseGrid.Background = new ImageBrush( img ) );

                        ConfigMng.Instance.IsBackgroundImage = true;
                    }
                    else
                    {
                        DispatcherHelper.CheckInvokeOnUI( SetDefaultBackground );

                        ConfigMng.Instance.IsBackgroundImage = false;
                    }

                } );
            }
            else
            {
                // SetResourceReference makes the background a dynamic resource reference, so it
                // follows later theme changes.
                BaseGrid.SetResourceReference( Panel.BackgroundProperty, "BackgroundBrush" );

                ConfigMng.Instance.IsBackgroundImage = false;
            }
        }

        private void SetDefaultBackground()
        {
            BaseGrid.SetResourceReference( Panel.BackgroundProperty, "BackgroundBrush" );
        }

        /// <summary>
        /// FindResource throws for a missing key; the null check only covers a resource that is not
        /// a Storyboard.
        /// </summary>
        private void StartAnimation( string resourceName, FrameworkElement element )
        {
            var storyboard = FindResource( resourceName ) as Storyboard;

            storyboard?.Begin( element );
        }

        private void HiderGrid_MouseUp( object sender, MouseButtonEventArgs e )
        {
            // The side menu is closed only when its left margin shows it slid in (greater than
            // -200) and it accepts hits.
            if ( SideMenu.Margin.Left > -200 && SideMenu.IsHitTestVisible ) HideSideBar();
        }

        private void SideButton_OnMouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {
            // Made visible before the fade so it covers the content and catches the click that
            // closes the menu.
            HiderGrid.Visibility = Visibility.Visible;

            StartAnimation( "MoveLeftAnimate", SideMenu );

            StartAnimation( "FadeAnimate", HiderGrid );
        }

        private void HideSideBar()
        {
            StartAnimation( "FadeOutAnimate", SideMenu );

            StartAnimation( "FadeOutAnimate", HiderGrid );

            // Hidden at once so it stops catching clicks while the fade-out storyboard runs.
            HiderGrid.Visibility = Visibility.Hidden;
        }

        private void HideSearchBar()
        {
            // Clearing the text raises TextChanged on the handler attached by
            // PageCustomizationSetter, so the current page sees an empty query.
            SearchBoxClear();

            StartAnimation( "HideSearchControl", SearchBar );

            StartAnimation( "FadeOutAnimate", SearchBar );

            StartAnimation( "FadeInSearchButtonAnimate", SearchButton );
        }

        public void SearchBoxClear()
        {
            SearchBox.Text = string.Empty;
        }

        private void SearchButton_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            // Any opacity below 1 counts as hidden, so a click during a fade-out shows the bar
            // again; only a fully opaque bar is hidden.
            if ( SearchBar.Opacity < 1 )
            {
                StartAnimation( "ShowSearchControl", SearchBar );

                StartAnimation( "FadeAnimate", SearchBar );

                StartAnimation( "FadeOutSearchButtonAnimate", SearchButton );

                return;
            }

            if ( SearchBar.Opacity > 0 )
                HideSearchBar();
        }

        private void MoreButton_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            if ( _rightSideVisible )
            {
                StartAnimation( "MoveRightAnimate", RightButtons );

                // Completed is added to a copy, so the shared resource storyboard does not collect
                // handlers across clicks.
                var floatingAnimation = ( (Storyboard) FindResource( "FadeOutAnimate" ) ).Clone();

                floatingAnimation.Completed += (c, t) => { NotificationArea.Visibility = Visibility.Hidden; };

                floatingAnimation.Begin( NotificationArea );

                _rightSideVisible = false;
            }
            else
            {
                double margin;

                // Slides the strip far enough to reveal the custom buttons. With exactly one
                // custom child whose ActualWidth parses, for example 120, the margin is 120 + 40 =
                // 160; otherwise it is 40.
                if ( CustomContent.Children.Count == 1 && double.TryParse( CustomContent.Children[0].GetValue( ActualWidthProperty ).ToString(), out double width ) )
                    margin = width + 40;
                else
                    margin = 40;

                // Animates the right margin over 250 ms.
                var animationMove = new ThicknessAnimation( new Thickness( 0, 0, margin, 0 ), new TimeSpan( 0, 0, 0, 0, 250 ) );

                RightButtons.BeginAnimation( MarginProperty, animationMove );

                NotificationArea.Visibility = Visibility.Visible;

                StartAnimation( "FadeAnimate", NotificationArea );

                _rightSideVisible = true;
            }
        }

        public enum ContentStateKind
        {
            PiP,
            Fullscreen,
            Standard
        }

        /// <summary>
        /// Starts in Standard; changed only at the end of ViewSwitcher.
        /// </summary>
        private ContentStateKind _currentState = ContentStateKind.Standard;

        /// <summary>
        /// Returns the state after the switch. Requesting the current state toggles back: calling
        /// with Fullscreen twice returns Fullscreen, then Standard.
        /// </summary>
        public static ContentStateKind SwitchState( ContentStateKind state )
        {
            Instance.ViewSwitcher( state );

            return Instance._currentState;
        }

        public void ViewSwitcher( ContentStateKind state )
        {
            // A repeated request is turned into a request for Standard.
            if ( _currentState == state )
                state = ContentStateKind.Standard;

            // Standard to Standard only clears any leftover fullscreen or PiP flags, restoring
            // bounds if fullscreen was set. It returns without touching _currentState, and
            // exceptions are ignored.
            if ( _currentState == ContentStateKind.Standard && state == ContentStateKind.Standard )
            {
                try

                {

                    if ( AppWindow.IsFullscreen )
                    {

                        AppWindow.IsFullscreen = false;

                        AppWindow.Top    = _dimensions.Top;
                        AppWindow.Left   = _dimensions.Left;
                        AppWindow.Height = _dimensions.Height;
                        AppWindow.Width  = _dimensions.Width;

                    }

                    if ( AppWindow.IsPiPChanged ) AppWindow.IsPiPChanged = false;

                }

                catch

                {

                    // ignored

                }

                return;
            }

            // A direct Fullscreen/PiP swap goes through Standard first. For PiP to Fullscreen, the
            // recursive call saves the PiP bounds, restores the snapshot and sets _currentState to
            // Standard, so the PiP block below is skipped on return.
            if ( _currentState == ContentStateKind.Fullscreen && state == ContentStateKind.PiP ||
                 _currentState == ContentStateKind.PiP && state == ContentStateKind.Fullscreen )
            {

                ViewSwitcher( ContentStateKind.Standard );

            }

            // Leaving PiP saves its bounds to the settings for the next PiP session before moving
            // the window back to the snapshot position.
            if ( _currentState == ContentStateKind.PiP )
            {

                ConfigMng.Instance.PipWidth  = AppWindow.Width;

                ConfigMng.Instance.PipHeight = AppWindow.Height;

                ConfigMng.Instance.PipLeft   = AppWindow.Left;

                ConfigMng.Instance.PipTop    = AppWindow.Top;

                AppWindow.Top = _dimensions.Top;

                AppWindow.Left = _dimensions.Left;

            }

            switch ( state )
            {

                case ContentStateKind.Fullscreen:

                    // The snapshot is taken only from a non-maximized window, so a maximized
                    // window keeps its earlier normal bounds.
                    if ( AppWindow.WindowState != WindowState.Maximized )
                    {

                        _dimensions = new WindowSnapshot
                        {
                            Width  = AppWindow.Width,
                            Height = AppWindow.Height,

                            Left = AppWindow.Left,
                            Top  = AppWindow.Top
                        };

                        _dimensions.SetWindowState( AppWindow.WindowState );

                    }

                    AppWindow.IsFullscreen = true;

                    break;

                case ContentStateKind.PiP:

                    if ( AppWindow.WindowState != WindowState.Maximized )
                    {

                        _dimensions = new WindowSnapshot
                        {
                            Width  = AppWindow.Width,
                            Height = AppWindow.Height,

                            Left = AppWindow.Left,
                            Top  = AppWindow.Top
                        };

                        _dimensions.SetWindowState( AppWindow.WindowState );

                    }

                    // Read before the window is resized, because the fallback below replaces these
                    // values.
                    var pipLeft = ConfigMng.Instance.PipLeft;

                    var pipTop = ConfigMng.Instance.PipTop;

                    if ( AppWindow.IsFullscreen )
                    {

                        AppWindow.IsFullscreen = false;

                        AppWindow.Top          = _dimensions.Top;
                        AppWindow.Left         = _dimensions.Left;
                        AppWindow.Height       = _dimensions.Height;
                        AppWindow.Width        = _dimensions.Width;

                    }

                    AppWindow.IsPiPChanged = true;

                    // Applies minimum sizes of 320 by 180 before the saved PiP size.
                    AppWindow.MinWidth = 320d;
                    AppWindow.Width    = ConfigMng.Instance.PipWidth;

                    AppWindow.MinHeight = 180d;
                    AppWindow.Height    = ConfigMng.Instance.PipHeight;

                    // A non-positive saved position puts PiP at the top right of the primary
                    // screen. For example, screen width 1920 and PipWidth 480 give Left = 1920 -
                    // 500 = 1420 and Top = 20.
                    if ( pipLeft <= 0 || pipTop <= 0 )
                    {
                        pipLeft = SystemParameters.PrimaryScreenWidth - ( ConfigMng.Instance.PipWidth + 20 );
                        pipTop = 20;
                    }

                    AppWindow.Left = pipLeft;
                    AppWindow.Top  = pipTop;

                    break;

                case ContentStateKind.Standard:

                    if ( AppWindow.IsFullscreen )
                        AppWindow.IsFullscreen = false;

                    if ( AppWindow.IsPiPChanged )
                        AppWindow.IsPiPChanged = false;

                    // Restores the minimum sizes and then all four bounds from the snapshot.
                    AppWindow.MinHeight = 180d;
                    AppWindow.MinWidth  = 320d;
                    AppWindow.Top       = _dimensions.Top;
                    AppWindow.Height    = _dimensions.Height;
                    AppWindow.Left      = _dimensions.Left;
                    AppWindow.Width     = _dimensions.Width;

                    break;

            }

            // Recorded only after the layout is applied.
            _currentState = state;
        }

        public static string GetSearchBarText()
        {
            return Instance.SearchBox.Text;
        }

        public static void SwitchWindowMaximized()
        {
            Instance.WindowState = Instance.WindowState == WindowState.Maximized ? WindowState.Normal : WindowState.Maximized;
        }

        public static void AddPage( Page page )
        {
            Instance.PageCreator( page );
        }

        public static void SetBlurEffect()
        {
            Instance.PageBlurEffect();
        }

        public static void RemovePage()
        {
            Instance.PageRemover();
        }

        public static void RemoveAllPages()
        {
            Instance.PageRemoverFull();
        }

        /// <summary>
        /// The page's content changes only when the fade-out completes. Customization is reset to a
        /// default PageCustomization right away, so a page that needs its own title, search handler
        /// or buttons must call SetPageCustomization after SetPage.
        /// </summary>
        public static void SetPage( FrameworkElement page )
        {
            Instance.PageSetter( page );

            SetPageCustomization( new PageCustomization() );
        }

        /// <summary>
        /// Collapses the base grid; exceptions are ignored.
        /// </summary>
        public static void HideContent()
        {
            try
            {

                Instance.BaseGrid.Visibility = Visibility.Collapsed;

            }

            catch
            {

                // ignored

            }
        }

        public static void ShowContent()
        {
            try
            {

                Instance.BaseGrid.Visibility = Visibility.Visible;

            }

            catch
            {

                // ignored

            }
        }

        public static void SetPageCustomization( PageCustomization custom )
        {
            Instance.PageCustomizationSetter( custom );
        }

        public static void SetTitleCountItems( int count )
        {
            Instance.TitleCountItemsSetter( count );
        }

        public IRelayCommand SearchBoxClearCommand { get; }

        /// <summary>
        /// A positive count is appended to the localized title and tooltip; for example, 12 gives
        /// "&lt;library text&gt; 12". Zero or less shows the plain title with no tooltip.
        /// </summary>
        private void TitleCountItemsSetter( int count )
        {
            if ( count > 0 )
            {

                var title = LanguageManager.GetLanguageValue( "MainWindow.LibraryText" );
                var tooltip = LanguageManager.GetLanguageValue( "PageTitle.ToolTip.LibraryText" );
                var countText = count.ToString();

                PageTitle.Text = title + " " + countText;
                PageTitle.ToolTip = tooltip + " " + countText;

                return;

            }

            PageTitle.Text = LanguageManager.GetLanguageValue( "MainWindow.LibraryText" );
            PageTitle.ToolTip = string.Empty;
        }

        /// <summary>
        /// Slides the right strip back and fades out the notification area. It then sets the title,
        /// swaps the search handler and replaces the custom buttons.
        /// </summary>
        private void PageCustomizationSetter( PageCustomization custom )
        {
            StartAnimation( "MoveRightAnimate", RightButtons );

            var floatingAnimation = ( (Storyboard) FindResource( "FadeOutAnimate" ) ).Clone();

            floatingAnimation.Completed += ( c, e) => { NotificationArea.Visibility = Visibility.Hidden; };

            floatingAnimation.Begin( NotificationArea );

            _rightSideVisible = false;

            PageTitle.Text = custom.MainTitle;

            // The previous handler is detached before any new one is attached. Removing a delegate
            // that is no longer subscribed leaves the event unchanged.
            if ( _lastHandler != null )
                SearchBox.TextChanged -= _lastHandler;

            if ( custom.SearchBarEvent != null )
            {
                SearchButton.Visibility = Visibility.Visible;

                _lastHandler = custom.SearchBarEvent;

                SearchBox.TextChanged += custom.SearchBarEvent;
            }
            else
            {
                SearchButton.Visibility = Visibility.Collapsed;
            }

            if ( custom.Buttons != null )
            {
                // The panel's width follows the new buttons, and the More button handler measures
                // it later.
                CustomContent.Children.RemoveRange(0, CustomContent.Children.Count);
                CustomContent.Width = custom.Buttons.Width;
                CustomContent.Children.Add( custom.Buttons );
            }
            else
                CustomContent.Children.RemoveRange( 0, CustomContent.Children.Count );

        }

        /// <summary>
        /// Fades out the current content, then swaps in the new page and fades it in from the
        /// Completed handler; the content therefore changes only after the fade-out ends.
        /// </summary>
        private void PageSetter( FrameworkElement page )
        {
            var floatingAnimation = ( (Storyboard) FindResource( "FadeOutAnimate" ) ).Clone();

            floatingAnimation.Completed += ( c, e ) =>

            {

                ActiveContent.Content = page;

                StartAnimation( "FadeAnimate", ActiveContent );

            };

            floatingAnimation.Begin( ActiveContent );
        }

        /// <summary>
        /// Wraps the page in a frame spanning two rows. The frame starts transparent, the base grid
        /// is blurred and the hider grid shown, and then the frame is added and faded in.
        /// </summary>
        private void PageCreator( Page page )
        {
            var frame = new Frame();

            Grid.SetRowSpan( frame, 2 );

            frame.Opacity = 0d;
            frame.Content = page;

            var showAnimation = FindResource( "FadeAnimate" ) as Storyboard;

            ( FindResource( "BlurAnimate" ) as Storyboard )?.Begin( BaseGrid );

            HiderGrid.Visibility = Visibility.Visible;

            StartAnimation( "FadeAnimate", HiderGrid );

            ContentOnTop.Children.Add( frame );

            showAnimation?.Begin( frame );
        }

        /// <summary>
        /// Applies the same blur and hider grid as PageCreator, without adding a frame.
        /// </summary>
        private void PageBlurEffect()
        {
            ( FindResource( "BlurAnimate" ) as Storyboard )?.Begin( BaseGrid );

            HiderGrid.Visibility = Visibility.Visible;

            StartAnimation( "FadeAnimate", HiderGrid );
        }

        /// <summary>
        /// Removal happens only when each fade-out completes, so the count does not drop during the
        /// loop, and Clear then removes every frame at once.
        /// </summary>
        private void PageRemoverFull()
        {
            for ( int i = 0; i < ContentOnTop.Children.Count; i++ )

                PageRemover();

            ContentOnTop.Children.Clear();
        }

        /// <summary>
        /// Hides the hider grid, removes the blur and fades out the topmost frame, which is removed
        /// when the fade completes. With no frames, the index lookup throws and the exception is
        /// ignored.
        /// </summary>
        private void PageRemover()
        {
            try
            {

                HiderGrid.Visibility = Visibility.Hidden;

                StartAnimation( "FadeOutAnimate", HiderGrid );

                var pageToClose = ContentOnTop.Children[ContentOnTop.Children.Count - 1] as FrameworkElement;

                if ( pageToClose != null )
                {

                    var floatingAnimation = FindResource( "FadeOutAnimate" ) as Storyboard;

                    if ( floatingAnimation != null )
                    {

                        var closingAnimation = floatingAnimation.Clone();

                        ( (Storyboard) FindResource( "NoBlurAnimate" ) ).Begin( BaseGrid );

                        closingAnimation.Completed += ( x, y ) =>
                                                      {

                                                          // Detaches the opacity animation clock from the
                                                          // element before it is removed.
                                                          pageToClose.ApplyAnimationClock( OpacityProperty, null );

                                                          FinishedRemove( pageToClose );

                                                      };

                        closingAnimation.Begin( pageToClose );

                    }

                }

            }

            catch
            {

                // ignored

            }
        }

        private void FinishedRemove( UIElement element )
        {
            ContentOnTop.Children.Remove( element );
        }

        /// <summary>
        /// Works out the next theme on a worker thread. If the settings page is shown, its selected
        /// item is set; otherwise the name is saved and the theme applied behind a wait overlay
        /// that stays for 500 ms.
        /// </summary>
        private void ThemeSwitch_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            Task.Run( async () =>
            {
                var themeName = ConfigMng.Instance.Theme;

                // An empty theme name is treated as "Dark" when finding the next theme.
                if ( themeName.IsNullOrEmpty() )
                    themeName = "Dark";

                var nextTheme = Theme.GetNextTheme( themeName );

                if ( nextTheme != null )
                {

                    themeName = nextTheme.Name;

                    await DispatcherHelper.InvokeSynchronouslyOnUI( async () =>
                    {

                        var settings = ActiveContent.Content as SettingsPage;

                        if ( settings != null )
                        {

                            settings.ThemeSelectedItem = themeName;

                        }
                        else
                        {

                            ConfigMng.Instance.Theme = themeName;

                            // The cancel button is collapsed because the theme change cannot be
                            // cancelled.
                            var pleaseWait = new PleaseWait { CancelButton = { Visibility = Visibility.Collapsed } };

                            AddPage( pleaseWait );

                            StyleManager.SetAppTheme( ThemedApplication.Current.Resources, nextTheme );

                            await Task.Delay(500);

                            pleaseWait.IsArcsActive = false;

                            RemovePage();

                        }

                        InvalidateVisual();

                    }, DispatcherPriority.Background );

                }

            } );
        }

        private void Logo_MouseLeftButtonDown( object sender, MouseButtonEventArgs e )
        {
            // Opens the project web page through the shell, which uses the default browser.
            Process.Start( new ProcessStartInfo( "https://project.example/" ) { UseShellExecute = true } );
        }

        private void AboutSideBar_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {
            // The version string built in the constructor is passed to the about view; the three
            // Selected elements act as sidebar highlight markers.
            SetPage( new AboutView( CurrentVersion ) );

            HideSideBar();

            HideSearchBar();

            LibrarySelected.Opacity  = 0;
            SettingsSelected.Opacity = 0;
            AboutSelected.Opacity    = 1;

            PageTitle.ToolTip = string.Empty;
        }

        private void SettingsSideBar_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {
            SetPage( new SettingsPage() );

            HideSideBar();

            HideSearchBar();

            LibrarySelected.Opacity  = 0;
            AboutSelected.Opacity    = 0;
            SettingsSelected.Opacity = 1;

            PageTitle.ToolTip = string.Empty;
        }

        public void SetLibrary()
        {
            SetPage( new LibraryPage( false, true ) );

            HideSideBar();

            HideSearchBar();

            LibrarySelected.Opacity  = 1;
            AboutSelected.Opacity    = 0;
            SettingsSelected.Opacity = 0;
        }

        private void LibrarySidebar_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {
            SetLibrary();
        }

        /// <summary>
        /// Shows the library underneath if it is not already selected, forces a full garbage
        /// collection, then overlays a LocalPlayer created with null arguments.
        /// </summary>
        private void PlayerSidebar_MouseLeftButtonUp( object sender, MouseButtonEventArgs e )
        {
            if ( LibrarySelected.Opacity < 1 )

                SetPage( new LibraryPage( false, true ) );

            HideSideBar();

            LibrarySelected.Opacity  = 1;
            AboutSelected.Opacity    = 0;
            SettingsSelected.Opacity = 0;


            GC.Collect( GC.MaxGeneration, GCCollectionMode.Forced );

            AddPage( new LocalPlayer( null, null, null ) );
        }

        /// <summary>
        /// Both methods forward to SysCommands with the flag for the desired screen saver state.
        /// </summary>
        public static void DisableScreenSaver()
        {
            SysCommands.ToggleScreenSaver( false );
        }

        public static void EnableScreenSaver()
        {
            SysCommands.ToggleScreenSaver( true );
        }

        /// <summary>
        /// Holds the window bounds and state captured before leaving the normal layout;
        /// ViewSwitcher and the Closing handler read the bounds back.
        /// </summary>
        internal sealed class WindowSnapshot
        {
            private WindowState _windowState;

            public double Width { get; set; }

            public double Height { get; set; }

            public double Left { get; set; }

            public double Top { get; set; }

            public WindowState GetWindowState()
            {
                return _windowState;
            }

            public void SetWindowState( WindowState state )
            {
                _windowState = state;
            }
        }
    }
}

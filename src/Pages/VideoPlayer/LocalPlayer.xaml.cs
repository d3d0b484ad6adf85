/*
 * Builds the playback page that shows live, VOD, series and favorite lists beside an mpv-based
 * player, and sets up all of that state in the constructor. The constructor loads localized
 * strings, wraps one ObservableCollectionEx per tab in a ListCollectionView, and then uses the
 * account and its portal type to choose which tabs, back buttons and account controls stay visible
 * and which user agents apply. Next it checks the configured volume against the configured
 * maximum, creates the player with the checked values, and creates three dispatcher timers that
 * start disabled. FilterText filters only the view of the selected tab, and three flags are each
 * read and written under their own lock object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Documents;
using System.Windows.Forms;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Media.Imaging;
using System.Windows.Shapes;
using System.Windows.Threading;
using libmpv.Collections;
using libmpv.Extensions;
using libmpv.Player;
using libthemes.Controls;
using belreren.Classes;
using belreren.Controls;
using belreren.Language;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.M3U.Xtream.Entities;
using UserControl = System.Windows.Controls.UserControl;
using Path = System.Windows.Shapes.Path;

namespace belreren.Pages.VideoPlayer
{
    /// <summary>
    /// Local Player for M3U usage.
    /// </summary>
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {
        #region Private&Public fields

        /// <summary>
        /// Localized default aspect caption; the constructor also copies it into _lastAspectRatio,
        /// so the remembered aspect ratio starts as the default caption.
        /// </summary>
        private readonly string _contextMenuAspectDefault;

        /// <summary>
        /// This field and the other readonly strings in this region are assigned once in the
        /// constructor from LanguageManager keys; readonly means they cannot be reassigned anywhere
        /// else.
        /// </summary>
        private readonly string _playerVolumeString;

        private readonly string _playerGenreString;

        private readonly string _playerCategoryString;

        private readonly string _playbackFinishedString;

        private readonly string _repeatOneString;

        private readonly string _repeatAllString;

        private readonly string _repeatOffString;

        private readonly string _playerPlayingString;

        private readonly string _playerPlaybackResumedString;

        private readonly string _playerPlaybackPausedString;

        private readonly string _playerFullscreenString;

        private readonly string _playerRestoreScreenString;

        private readonly string _progressBarLoadingString;

        private readonly string _playerUnmutedString;

        private readonly string _playerMutedString;

        private readonly string _playerPlaybackStoppedString;

        private readonly string _playerPiPString;

        private readonly string _playerSubtitleFontSizeString;

        private readonly string _playerSubtitlePositionString;

        private readonly string _playerSubtitleDelayString;

        private readonly string _playerResetVideoFiltersString;

        private readonly string _equalizerContrastString;

        private readonly string _equalizerBrightnessString;

        private readonly string _equalizerSaturationString;

        private readonly string _equalizerHueString;

        private readonly string _playerJumpForwardString;

        private readonly string _playerJumpBackwardString;

        private readonly string _playerPlaylistOnString;

        private readonly string _playerPlaylistOffString;

        private readonly string _playerPinErrorMessage;

        private readonly string _playerAspectRatioString;

        private readonly string _addedFavoriteString;

        private readonly string _removedFavoriteString;

        private readonly string _playerCropVideo;

        private readonly string _playerVideoZoom;

        private readonly string _playerDeinterlace;

        private readonly string _playerContextMenuSubtitle;

        /// <summary>
        /// A 300 ms Duration, kept as a field so the same length can be reused wherever it is
        /// applied.
        /// </summary>
        private Duration _thicknessDuration = new Duration(TimeSpan.FromMilliseconds(300));

        private int _modeSeries = 1;

        private int _modeVod = 1;

        #endregion

        #region Public properties

        
        /// <summary>
        /// Set to the account name, or to StringExtensions.Empty when the page is built without an
        /// account.
        /// </summary>
        private string FavoriteName { get; set; }

        /// <summary>
        /// Comes from data.EntryType when an account is given and is set to PortalType.None
        /// otherwise; the constructor's switch on it decides tab visibility and user agent
        /// fallback.
        /// </summary>
        private PortalType AccountType { get; set; }

        private RepeatModeKind RepeatMode { get; set; }

        private MagUserInfo AccountInfo { get; set; }

        private M3UEntry CurrentEntry { get; set; }

        private M3UEntry RecallEntry { get; set; }

        private Dictionary<UrlTypeEnum, M3UEntry> LastEntry { get; set; }

        /// <summary>
        /// Starts from the IsLogo config value but is forced to false for portal types other than
        /// UserPass and Mac, and when there is no account; the logo images are loaded from the
        /// config value before that override.
        /// </summary>
        private bool IsLogoEnabled { get; set; }

        private bool IsInstallEvent { get; set; }

        /// <summary>
        /// The account's proxy string after TrimFast; it stays null when no account is passed.
        /// </summary>
        public string HttpProxy { get; set; }

        /// <summary>
        /// Getter-only and raises no change notification, so it is assigned before
        /// InitializeComponent loads the XAML; it forwards the bound M3UEntry to FavoriteClick.
        /// </summary>
        public IRelayCommand FavoriteClickCommand { get; }

        public IRelayCommand SearchBoxClearCommand { get; }

        /// <summary>
        /// Each get or set takes _screenshotSyncLock for that single read or write only; a read
        /// followed by a write is two separately locked steps.
        /// </summary>
        private bool IsCaptureInProgress
        {
            get
            {
                lock (_screenshotSyncLock)
                {
                    return _isCaptureInProgress;
                }
            }
            set
            {
                lock (_screenshotSyncLock)
                {
                    _isCaptureInProgress = value;
                }
            }
        }

        /// <summary>
        /// Same pattern as IsCaptureInProgress, using _userInfoSyncLock around _isUserInfoOpen.
        /// </summary>
        private bool IsUserInfoOpen
        {
            get
            {
                lock (_userInfoSyncLock)
                {
                    return _isUserInfoOpen;
                }
            }
            set
            {
                lock (_userInfoSyncLock)
                {
                    _isUserInfoOpen = value;
                }
            }
        }

        /// <summary>
        /// Same pattern again, using _openingSyncLock around _isOpeningUrl.
        /// </summary>
        private bool IsOpeningUrl
        {
            get
            {
                lock (_openingSyncLock)
                {
                    return _isOpeningUrl;
                }
            }
            set
            {
                lock (_openingSyncLock)
                {
                    _isOpeningUrl = value;
                }
            }
        }

        /// <summary>
        /// The setter casts to ListCollectionView, so assigning any other ICollectionView type
        /// throws InvalidCastException, while null passes through; raising PropertyChanged lets
        /// bindings pick up a replaced view.
        /// </summary>
        public ICollectionView LiveSourceCollectionView
        {
            get => _liveSourceCollectionView;
            set
            {
                _liveSourceCollectionView = (ListCollectionView)value;
                RaisePropertyChanged(nameof(LiveSourceCollectionView));
            }
        }

        /// <summary>
        /// Same cast-and-notify setter as LiveSourceCollectionView, backed by
        /// _vodSourceCollectionView.
        /// </summary>
        public ICollectionView VodSourceCollectionView
        {
            get => _vodSourceCollectionView;
            set
            {
                _vodSourceCollectionView = (ListCollectionView)value;
                RaisePropertyChanged(nameof(VodSourceCollectionView));
            }
        }

        /// <summary>
        /// Same cast-and-notify setter, backed by _seriesSourceCollectionView.
        /// </summary>
        public ICollectionView SeriesSourceCollectionView
        {
            get => _seriesSourceCollectionView;
            set
            {
                _seriesSourceCollectionView = (ListCollectionView)value;
                RaisePropertyChanged(nameof(SeriesSourceCollectionView));
            }
        }

        /// <summary>
        /// Same cast-and-notify setter, backed by _favoriteSourceCollectionView.
        /// </summary>
        public ICollectionView FavoriteSourceCollectionView
        {
            get => _favoriteSourceCollectionView;
            set
            {
                _favoriteSourceCollectionView = (ListCollectionView)value;
                RaisePropertyChanged(nameof(FavoriteSourceCollectionView));
            }
        }

        /// <summary>
        /// Setting the text filters only the view of the tab that is selected at that moment; the
        /// other tabs keep whatever filter they had before.
        /// </summary>
        public string FilterText
        {
            get => _filterText;
            set
            {
                _filterText = value;
                ICollectionView view;
                // The tabs are checked in order live, VOD, series; when none of those is selected,
                // the favorites view is filtered.
                if (LiveTabItem.IsSelected)
                {
                    view = LiveSourceCollectionView;
                }
                else if (VodTabItem.IsSelected)
                {
                    view = VodSourceCollectionView;
                }
                else if (SeriesTabItem.IsSelected)
                {
                    view = SeriesSourceCollectionView;
                }
                else
                {
                    view = FavoriteSourceCollectionView;
                }

                // Null or empty text removes the filter so that every entry shows. Otherwise each
                // item is cast to M3UEntry and kept when FastIndexOfIgnoreCase returns something
                // other than -1 for its Title. The lambda reads the _filterText field, not a copy,
                // so any later re-evaluation uses the current text.
                view.Filter = _filterText.IsNullOrEmpty()
                    ? null
                    : new Predicate<object>(item => ((M3UEntry)item).Title.FastIndexOfIgnoreCase(_filterText) != -1);
                RaisePropertyChanged(nameof(FilterText));
            }
        }

        #endregion

        #region Private fields

        /// <summary>
        /// Created at the end of the constructor from the checked volume and maximum volume.
        /// </summary>
        private IMpvPlayer _player;

        /// <summary>
        /// Default STB user agent. Only the constructor replaces it, with the account's agent
        /// (quotes stripped) or with the VLC agent.
        /// </summary>
        private readonly string _stbUserAgent = Defaults.StbFingerPrint;

        /// <summary>
        /// Default player user agent. It is replaced only when the account has a non-empty
        /// PlayerUserAgent.
        /// </summary>
        private readonly string _playerUserAgent = Defaults.PlayerFingerPrint;

        private DispatcherTimer _contentUpdate;

        private DispatcherTimer _positionUpdate;

        private DispatcherTimer _streamInfoTimer;

        private DispatcherTimer _clockTimer;

        /// <summary>
        /// Guards _isCaptureInProgress through IsCaptureInProgress; the two lock objects below
        /// guard the opening and user-info flags in the same way.
        /// </summary>
        private readonly object _screenshotSyncLock = new object();

        private DateTime _lastMouseMoveTime;

        private Point _lastMousePosition;

        private DispatcherTimer _mouseMoveTimer;

        private readonly object _openingSyncLock = new object();

        private readonly object _userInfoSyncLock = new object();

        private DispatcherTimer _recTimer;

        private CancellationTokenSource _logoCancelToken;

        private CancellationTokenSource _magCancelToken;

        private CancellationTokenSource _playCancelToken;

        private MagEpgItem _epgItemTemp;

        private IList<M3UEntry> _liveCategory;

        private IList<M3UEntry> _vodCategory;

        private IList<M3UEntry> _seriesCategory;

        private ObservableCollectionEx<M3UEntry> _liveCollectionEntry;

        private ObservableCollectionEx<M3UEntry> _vodCollectionEntry;

        private ObservableCollectionEx<M3UEntry> _seriesCollectionEntry;

        private ObservableCollectionEx<M3UEntry> _favoriteCollectionEntry;

        /// <summary>
        /// Maps a string key to a pair of a string and a dictionary of string keys to lists of EPG
        /// table items; it starts empty.
        /// </summary>
        private Dictionary<string, KeyValuePair<string, Dictionary<string, List<MagEpgDataTableItem>>>> _epgDictionary;

        /// <summary>
        /// Holds liveData, or a new empty dictionary when liveData is null, so it is never null
        /// after construction.
        /// </summary>
        private Dictionary<string, List<M3UEntry>> _liveDict;

        private Storyboard _sbOpacityDown;

        private Storyboard _sbOpacityUp;

        private Storyboard _sbOpacityUpRightArrow;

        private Visibility _mediaLoadedVisibility = Visibility.Collapsed;

        private double _durationPlayer = 100D;

        private string _positionTime = "0.00";

        private string _durationTime = "0.00";

        private string _lastAspectRatio;

        /// <summary>
        /// Stores the ContentStateKind enum as an int; the constructor sets it to Standard again.
        /// </summary>
        private int _screenState = (int)MainWindow.ContentStateKind.Standard;

        private double _videoZoom;

        private string _cropVideo;

        /// <summary>
        /// Volatile, so each read sees the latest write from any thread without taking a lock.
        /// </summary>
        private volatile bool _isReturn;

        private bool _isCaptureInProgress;

        private bool _isUserInfoOpen;

        private bool _isOpeningUrl;

        private double _playerFont = 13.667D;

        private string _notificationMessage = StringExtensions.Empty;

        /// <summary>
        /// Both tab indexes start at -1, which is below any valid tab index.
        /// </summary>
        private int _tabControlPrevIndex = -1;

        private int _tabControlCurrIndex = -1;

        /// <summary>
        /// The backing fields are typed ListCollectionView, which is why the ICollectionView
        /// setters above cast.
        /// </summary>
        private ListCollectionView _liveSourceCollectionView;

        private ListCollectionView _vodSourceCollectionView;

        private ListCollectionView _seriesSourceCollectionView;

        private ListCollectionView _favoriteSourceCollectionView;

        private string _filterText;

        private bool _toggleFullscreenState;

        private bool _togglePlaylist;

        private bool _toggleIsPlaying;

        private bool _toggleIsMuted;

        private double _positionPlayer;

        /// <summary>
        /// Loaded from config; a value of zero or less is replaced by 130 and written back.
        /// </summary>
        private double _maxVolume;

        private double _volumePlayer;

        private MagEpgItem _epgNotification;

        private ObservableCollectionEx<MagEpgItem> _epgListItems;

        /// <summary>
        /// TimeSpan ticks are 100 ns, so 6,000,000 ticks is 0.6 s; the next two are 0.3 s and 1 s.
        /// </summary>
        private readonly TimeSpan _opacityDuration = new TimeSpan(6000000L);

        private readonly TimeSpan _translateXDuration = new TimeSpan(3000000L);

        private readonly TimeSpan _translateYDuration = new TimeSpan(10000000L);

        /// <summary>
        /// Loaded only when the IsLogo config value is true at construction; otherwise it stays
        /// null, and the same holds for the next field.
        /// </summary>
        private readonly ImageSource _fileFolderBitmapLogo;

        private readonly ImageSource _notAvailableBitmapLogo;

        private bool _isBuffering;

        private bool _resizeInProcess;

        #endregion

        /// <summary>
        /// Wires commands, strings and collections, then configures visibility and user agents from
        /// account and data, and finally creates the player and timers. With a non-null account,
        /// data is read without a null check.
        /// </summary>
        public LocalPlayer(Account account, PlaylistData data,
            Dictionary<string, List<M3UEntry>> liveData)
        {
            // Both commands must exist before InitializeComponent, because their properties are
            // getter-only and never notify.
            FavoriteClickCommand = new RelayCommand<M3UEntry>(FavoriteClick);
            SearchBoxClearCommand = new RelayCommand(SearchBoxClear);
            // Named XAML elements such as TimeTableButton and the tab items are null until this
            // call, so every visibility change below must come after it.
            InitializeComponent();
            IsLogoEnabled = MainWindow.ConfigMng.Instance.IsLogo;
            if (IsLogoEnabled)
            {
                // Pack URIs load both images from the application's own resources.
                _fileFolderBitmapLogo = new BitmapImage(new Uri("pack://application:,,,/Assets/Logos/FolderLogo.png", UriKind.Absolute));
                _notAvailableBitmapLogo = new BitmapImage(new Uri("pack://application:,,,/Assets/Logos/NotAvailableLogo.png", UriKind.Absolute));
            }

            _contextMenuAspectDefault = LanguageManager.GetLanguageValue("ContextMenuAspectDefaultCaption");
            // The remembered aspect ratio starts as the default caption, matching the default
            // aspect context menu entry.
            _lastAspectRatio = _contextMenuAspectDefault;
            _playerVolumeString = LanguageManager.GetLanguageValue("PlayerVolumeString");
            _playerGenreString = LanguageManager.GetLanguageValue("PlayerGenreString");
            _playerCategoryString = LanguageManager.GetLanguageValue("PlayerCategoryString");
            _playbackFinishedString = LanguageManager.GetLanguageValue("PlaybackFinishedString");
            _repeatOneString = LanguageManager.GetLanguageValue("RepeatOneString");
            _repeatAllString = LanguageManager.GetLanguageValue("RepeatAllString");
            _repeatOffString = LanguageManager.GetLanguageValue("RepeatOffString");
            _playerPlayingString = LanguageManager.GetLanguageValue("PlayerPlayingString");
            _playerPlaybackResumedString = LanguageManager.GetLanguageValue("PlayerPlaybackResumedString");
            _playerPlaybackPausedString = LanguageManager.GetLanguageValue("PlayerPlaybackPausedString");
            _playerFullscreenString = LanguageManager.GetLanguageValue("PlayerFullscreenString");
            _playerRestoreScreenString = LanguageManager.GetLanguageValue("PlayerRestoreScreenString");
            _progressBarLoadingString = LanguageManager.GetLanguageValue("ProgressBarLoadingString");
            _playerUnmutedString = LanguageManager.GetLanguageValue("PlayerUnmutedString");
            _playerMutedString = LanguageManager.GetLanguageValue("PlayerMutedString");
            _playerPlaybackStoppedString = LanguageManager.GetLanguageValue("PlayerPlaybackStoppedString");
            _playerPiPString = LanguageManager.GetLanguageValue("PlayerPiPString");
            _playerSubtitleFontSizeString = LanguageManager.GetLanguageValue("PlayerSubtitleFontSizeString");
            _playerSubtitlePositionString = LanguageManager.GetLanguageValue("PlayerSubtitlePositionString");
            _playerSubtitleDelayString = LanguageManager.GetLanguageValue("PlayerSubtitleDelayString");
            _playerResetVideoFiltersString = LanguageManager.GetLanguageValue("PlayerResetVideoFiltersString");
            _equalizerContrastString = LanguageManager.GetLanguageValue("EqualizerContrastString");
            _equalizerBrightnessString = LanguageManager.GetLanguageValue("EqualizerBrightnessString");
            _equalizerSaturationString = LanguageManager.GetLanguageValue("EqualizerSaturationString");
            _equalizerHueString = LanguageManager.GetLanguageValue("EqualizerHueString");
            _playerJumpForwardString = LanguageManager.GetLanguageValue("PlayerJumpForwardString");
            _playerJumpBackwardString = LanguageManager.GetLanguageValue("PlayerJumpBackwardString");
            _playerPlaylistOnString = LanguageManager.GetLanguageValue("PlayerPlaylistOnString");
            _playerPlaylistOffString = LanguageManager.GetLanguageValue("PlayerPlaylistOffString");
            _playerPinErrorMessage = LanguageManager.GetLanguageValue("PlayerPinErrorMessage");
            _playerAspectRatioString = LanguageManager.GetLanguageValue("PlayerAspectRatioString");
            _addedFavoriteString = LanguageManager.GetLanguageValue("AddedFavoriteString");
            _removedFavoriteString = LanguageManager.GetLanguageValue("RemovedFavoriteString");
            _playerCropVideo = LanguageManager.GetLanguageValue("PlayerCropVideo");
            _playerVideoZoom = LanguageManager.GetLanguageValue("PlayerVideoZoom");
            _playerDeinterlace = LanguageManager.GetLanguageValue("PlayerDeinterlace");
            _playerContextMenuSubtitle = LanguageManager.GetLanguageValue("PlayerContextMenuSubtitle");
            // Hidden by default; only the Mac branch of the switch below shows it again.
            TimeTableButton.Visibility = Visibility.Collapsed;
            // Loads the three notification storyboards by resource key once and keeps them for
            // reuse.
            _sbOpacityDown = GetStoryboardResource<Storyboard>("HideEpgNotification");
            _sbOpacityUp = GetStoryboardResource<Storyboard>("HighNotification");
            _sbOpacityUpRightArrow = GetStoryboardResource<Storyboard>("HighNotificationRightArrow");
            // Each tab gets its own collection wrapped in a ListCollectionView; the views go
            // through the property setters so that PropertyChanged fires for each.
            _liveCollectionEntry = new ObservableCollectionEx<M3UEntry>();
            LiveSourceCollectionView = new ListCollectionView(_liveCollectionEntry);
            _vodCollectionEntry = new ObservableCollectionEx<M3UEntry>();
            VodSourceCollectionView = new ListCollectionView(_vodCollectionEntry);
            _seriesCollectionEntry = new ObservableCollectionEx<M3UEntry>();
            SeriesSourceCollectionView = new ListCollectionView(_seriesCollectionEntry);
            _favoriteCollectionEntry = new ObservableCollectionEx<M3UEntry>();
            FavoriteSourceCollectionView = new ListCollectionView(_favoriteCollectionEntry);
            EpgListItems = new ObservableCollectionEx<MagEpgItem>();
            // Starts empty; nothing here fills it.
            _epgDictionary = new Dictionary<string, KeyValuePair<string, Dictionary<string, List<MagEpgDataTableItem>>>>();
            _liveDict = liveData ?? new Dictionary<string, List<M3UEntry>>();
            // With an account, trimmed proxy and agent strings replace the defaults, and the
            // portal type then picks which lists and controls appear.
            if (account != null)
            {
                HttpProxy = account.HttpProxy.TrimFast();
                var userAgent = account.UserAgent.TrimFast();
                // Any() on a string is true when it has at least one character, so an agent that
                // is empty after trimming keeps the default.
                if (userAgent.Any())
                {
                    // Double and single quotes are removed, e.g. "Agent 'x'" wrapped in double
                    // quotes becomes Agent x.
                    _stbUserAgent = userAgent.Replace("\"", string.Empty).Replace("'", string.Empty);
                }
                var playerAgent = account.PlayerUserAgent.TrimFast();
                if (playerAgent.Any())
                {
                    _playerUserAgent = playerAgent.Replace("\"", string.Empty).Replace("'", string.Empty);
                }

                AccountInfo = data.AccountInfo;
                AccountType = data.EntryType;
                if (AccountInfo != null)
                {
                    // A purely digit expiry value is parsed as a Unix timestamp and rewritten as a
                    // display string; a value of 0 is left as its digits, and non-digit values are
                    // left unchanged.
                    if (AccountInfo.exp_date.IsDigit())
                    {
                        var expTemp = AccountInfo.exp_date.ParseLong();
                        if (expTemp > 0)
                        {
                            AccountInfo.exp_date = expTemp.ParseUnixTimestampToString();
                        }
                    }
                }

                // UserPass and Mac portals get categorized live, VOD and series lists plus
                // favorites, while every other type gets a flat live list.
                switch (AccountType)
                {
                    case PortalType.UserPass:
                    case PortalType.Mac:
                    {
                        // Each list is initialized only when its data has entries; an empty or
                        // null source hides that tab, or the live back button, instead.
                        if (data.Entry != null && data.Entry.Count > 0)
                        {
                            InitializeLiveGenres(data.Entry);
                        }
                        else
                        {
                            BackLiveCategory.Visibility = Visibility.Collapsed;
                        }

                        if (data.VodCategories != null && data.VodCategories.Count > 0)
                        {
                            InitializeVodCategories(data.VodCategories);
                        }
                        else
                        {
                            VodTabItem.Visibility = Visibility.Collapsed;
                            BackVodCategory.Visibility = Visibility.Collapsed;
                        }

                        if (data.SeriesCategories != null && data.SeriesCategories.Count > 0)
                        {
                            InitializeSeriesCategories(data.SeriesCategories);
                        }
                        else
                        {
                            SeriesTabItem.Visibility = Visibility.Collapsed;
                            BackSeriesCategory.Visibility = Visibility.Collapsed;
                        }

                        if (data.FavoriteEntry != null && data.FavoriteEntry.Count > 0)
                        {
                            InitializeFavoriteEntry(data.FavoriteEntry);
                        }
                        else
                        {
                            FavoriteTabItem.Visibility = Visibility.Collapsed;
                        }

                        // For UserPass, an account with no user agent falls back to the VLC agent
                        // and the reload button is hidden. Mac keeps the account agent or the
                        // default STB fingerprint and shows reload and timetable.
                        if (AccountType != PortalType.Mac)
                        {
                            if (userAgent.IsNullOrEmpty())
                            {
                                _stbUserAgent = Constants.VLC_USER_AGENT;
                            }
                            ReloadAccountButton.Visibility = Visibility.Collapsed;
                        }
                        else
                        {
                            ReloadAccountButton.Visibility = Visibility.Visible;
                            TimeTableButton.Visibility = Visibility.Visible;
                        }
                        break;
                    }

                    // Other portal types have no categories or EPG, so the VOD and series tabs,
                    // the back buttons, the EPG button and reload are hidden, and logos are turned
                    // off.
                    default:
                    {
                        if (userAgent.IsNullOrEmpty())
                        {
                            _stbUserAgent = Constants.VLC_USER_AGENT;
                        }
                        VodTabItem.Visibility = Visibility.Collapsed;
                        SeriesTabItem.Visibility = Visibility.Collapsed;
                        if (data.FavoriteEntry != null && data.FavoriteEntry.Count > 0)
                        {
                            InitializeFavoriteEntry(data.FavoriteEntry);
                        }
                        else
                        {
                            FavoriteTabItem.Visibility = Visibility.Collapsed;
                        }

                        // The live list is filled directly from data.Entry, with no genre level;
                        // this is why BackLiveCategory is collapsed next.
                        InitializeLiveEntry(data.Entry);
                        BackLiveCategory.Visibility = Visibility.Collapsed;
                        BackVodCategory.Visibility = Visibility.Collapsed;
                        BackSeriesCategory.Visibility = Visibility.Collapsed;
                        EpgButton.Visibility = Visibility.Collapsed;
                        ReloadAccountButton.Visibility = Visibility.Collapsed;
                        IsLogoEnabled = false;
                        break;
                    }
                }

                // The account name is both shown and used as the favorites name.
                AccNameBlock.Text = account.Name;
                FavoriteName = account.Name;
            }
            else
            {
                // Without an account no list initializer runs, the VLC agent is used, and every
                // tab except live, along with the account, EPG, reload and back controls, is
                // hidden.
                _stbUserAgent = Constants.VLC_USER_AGENT;
                AccountType = PortalType.None;
                FavoriteName = StringExtensions.Empty;
                AccBlock.Visibility = Visibility.Collapsed;
                AccNameBlock.Visibility = Visibility.Collapsed;
                ReloadAccountButton.Visibility = Visibility.Collapsed;
                BackLiveCategory.Visibility = Visibility.Collapsed;
                VodTabItem.Visibility = Visibility.Collapsed;
                SeriesTabItem.Visibility = Visibility.Collapsed;
                FavoriteTabItem.Visibility = Visibility.Collapsed;
                BackSeriesCategory.Visibility = Visibility.Collapsed;
                EpgButton.Visibility = Visibility.Collapsed;
                BackVodCategory.Visibility = Visibility.Collapsed;
                IsLogoEnabled = false;
            }

            // The screen state is set to Standard whichever branch ran above.
            _screenState = (int)MainWindow.ContentStateKind.Standard;
            // Track, subtitle download, aspect and crop menus start disabled.
            VideoTrackMenu.IsEnabled = false;
            AudioTrackMenu.IsEnabled = false;
            SubTrackMenu.IsEnabled = false;
            ItemSubDownload.IsEnabled = false;
            AspectMenu.IsEnabled = false;
            CropMenu.IsEnabled = false;
            // Example: a configured maximum of 0 becomes 130 and is saved back, and a stored
            // volume of 150 is then lowered to 130 and also saved.
            _maxVolume = MainWindow.ConfigMng.Instance.MaxVolume;
            if (_maxVolume <= 0)
            {
                _maxVolume = 130;
                MainWindow.ConfigMng.Instance.MaxVolume = _maxVolume;
            }

            _volumePlayer = MainWindow.ConfigMng.Instance.Volume;
            if (_volumePlayer > _maxVolume)
            {
                MainWindow.ConfigMng.Instance.Volume = _maxVolume;
                _volumePlayer = _maxVolume;
            }
            // The player gets the checked volume and maximum volume, Loop 0, AutoPlay on and
            // KeepOpen.Yes.
            _player = new MpvPlayer
            {
                Loop = 0,
                MaxVolume = _maxVolume,
                Volume = _volumePlayer,
                AutoPlay = true,
                KeepOpen = KeepOpen.Yes
            };

            // All three timers are created disabled at Background priority, at 500 ms, 2 s and 1
            // s. They do nothing until something enables them, and their Tick handlers run on the
            // dispatcher thread.
            _positionUpdate = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromMilliseconds(500),
                IsEnabled = false
            };
            _positionUpdate.Tick += PositionUpdateOnTick;
            _recTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromSeconds(2),
                IsEnabled = false
            };
            _recTimer.Tick += OnRecTimerOnTick;
            _streamInfoTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromSeconds(1),
                IsEnabled = false
            };
            _streamInfoTimer.Tick += StreamInfoTimerOnTick;
        }
    }
}

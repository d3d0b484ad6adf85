/*
 * WPF user control that holds the subtitle search panel's bindable state and exposes its public
 * events and commands. The state is a fixed list of subtitle languages, the result list, the
 * status and search texts, and the selected language. Each property setter raises PropertyChanged
 * so bindings refresh. Two bubbling routed events are declared here: CancelSubDownloaderClick and
 * DownloadFinished. The partial class in the actions file raises them. SearchCommand leads to
 * SearchAsync, which runs SearchCurrentSubs on the thread pool. SelectedLanguage supplies the
 * language code for that search.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.ComponentModel;
using belreren.Classes;
using belreren.Helpers;
using belreren.Language;
using libmpv;
using libmpv.Collections;
using libmpv.Extensions;
using libmpv.OSDB;
using libmpv.OSDB.Models;
using belreren.Controls.Subtitles;

namespace Player.Ui
{
    public partial class SubtitleSearchPanel : UserControl, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing fields for the bindable properties. They are only written through their setters,
        /// which is what raises change notification.
        /// </summary>
        private string _statusText;
        private string _subSearchText = string.Empty;
        private ObservableCollectionEx<SubtitleLanguage> _allLanguages;
        private ObservableCollectionEx<SubtitleEntry> _subtitleList;
        private SubtitleLanguage _selectedLanguage;

        public SubtitleSearchPanel()
        {
            // Built before InitializeComponent so that bindings to AllLanguages find a populated
            // list when the XAML loads. Some codes repeat under two display names (CHI, ENG, SPA),
            // so either variant sends the same code to the search.
            _allLanguages = new ObservableCollectionEx<SubtitleLanguage>
            {
                new SubtitleLanguage("ALB", "Albanian"),
                new SubtitleLanguage("ARA", "Arabic"),
                new SubtitleLanguage("ARM", "Armenian"),
                new SubtitleLanguage("BAQ", "Basque"),
                new SubtitleLanguage("BEN", "Bengali"),
                new SubtitleLanguage("BRE", "Breton"),
                new SubtitleLanguage("BUL", "Bulgarian"),
                new SubtitleLanguage("BUR", "Burmese"),
                new SubtitleLanguage("CAT", "Catalan"),
                new SubtitleLanguage("CHI", "Chinese (simplified)"),
                new SubtitleLanguage("CHI", "Chinese (traditional)"),
                new SubtitleLanguage("HRV", "Croatian"),
                new SubtitleLanguage("CZE", "Czech"),
                new SubtitleLanguage("DAN", "Danish"),
                new SubtitleLanguage("DUT", "Dutch"),
                new SubtitleLanguage("ENG", "English (US)"),
                new SubtitleLanguage("ENG", "English (UK)"),
                new SubtitleLanguage("EPO", "Esperanto"),
                new SubtitleLanguage("EST", "Estonian"),
                new SubtitleLanguage("FIN", "Finnish"),
                new SubtitleLanguage("FRE", "French"),
                new SubtitleLanguage("GLG", "Galician"),
                new SubtitleLanguage("GEO", "Georgian"),
                new SubtitleLanguage("GER", "German"),
                new SubtitleLanguage("ELL", "Greek"),
                new SubtitleLanguage("HEB", "Hebrew"),
                new SubtitleLanguage("HIN", "Hindi"),
                new SubtitleLanguage("HUN", "Hungarian"),
                new SubtitleLanguage("ISL", "Icelandic"),
                new SubtitleLanguage("IND", "Indonesian"),
                new SubtitleLanguage("ITA", "Italian"),
                new SubtitleLanguage("JPN", "Japanese"),
                new SubtitleLanguage("KAZ", "Kazakh"),
                new SubtitleLanguage("KHM", "Khmer"),
                new SubtitleLanguage("KOR", "Korean"),
                new SubtitleLanguage("KUR", "Kurdish"),
                new SubtitleLanguage("LAV", "Latvian"),
                new SubtitleLanguage("LIT", "Lithuanian"),
                new SubtitleLanguage("MAC", "Macedonian"),
                new SubtitleLanguage("MAY", "Malay"),
                new SubtitleLanguage("MAL", "Malayalam"),
                new SubtitleLanguage("MNG", "Mongolian"),
                new SubtitleLanguage("NOR", "Norwegian"),
                new SubtitleLanguage("OCI", "Occitan"),
                new SubtitleLanguage("PER", "Persian"),
                new SubtitleLanguage("POL", "Polish"),
                new SubtitleLanguage("POR", "Portuguese (Brazil)"),
                new SubtitleLanguage("RUM", "Romanian"),
                new SubtitleLanguage("RUS", "Russian"),
                new SubtitleLanguage("SRP", "Serbian"),
                new SubtitleLanguage("SIN", "Sinhala"),
                new SubtitleLanguage("SLK", "Slovak"),
                new SubtitleLanguage("SLV", "Slovenian"),
                new SubtitleLanguage("SOM", "Somali"),
                new SubtitleLanguage("SPA", "Spanish (Latin America)"),
                new SubtitleLanguage("SPA", "Spanish (Spain)"),
                new SubtitleLanguage("SWE", "Swedish"),
                new SubtitleLanguage("TGL", "Tagalog"),
                new SubtitleLanguage("TAM", "Tamil"),
                new SubtitleLanguage("THA", "Thai"),
                new SubtitleLanguage("TUR", "Turkish"),
                new SubtitleLanguage("UKR", "Ukrainian"),
                new SubtitleLanguage("URD", "Urdu"),
                new SubtitleLanguage("UZB", "Uzbek"),
                new SubtitleLanguage("VIE", "Vietnamese")
            };

            InitializeComponent();
            // Assigned after InitializeComponent. Going through the setter raises PropertyChanged,
            // so controls already bound to SubtitleList pick up the new collection.
            SubtitleList = new ObservableCollectionEx<SubtitleEntry>();
            StatusText = string.Empty;
        }

        /// <summary>
        /// Raised by CancelSubDownloader_Clicked before the result list is emptied. It bubbles, so
        /// ancestors can handle it without a direct reference to the panel.
        /// </summary>
        public static readonly RoutedEvent CancelSubDownloaderClickEvent = EventManager.RegisterRoutedEvent(
            "CancelSubDownloaderClick",
            RoutingStrategy.Bubble,
            typeof(RoutedEventHandler),
            typeof(SubtitleSearchPanel)
        );

        public event RoutedEventHandler CancelSubDownloaderClick
        {
            add => AddHandler(CancelSubDownloaderClickEvent, value);
            remove => RemoveHandler(CancelSubDownloaderClickEvent, value);
        }

        /// <summary>
        /// Uses DownloadedSubEventHandler, so handlers receive the DownloadedSubEventArgs built in
        /// OnDownloadComplete, including the downloaded file path.
        /// </summary>
        public static readonly RoutedEvent DownloadFinishedEvent = EventManager.RegisterRoutedEvent(
            "DownloadFinished",
            RoutingStrategy.Bubble,
            typeof(DownloadedSubEventHandler),
            typeof(SubtitleSearchPanel)
        );

        public event DownloadedSubEventHandler DownloadFinished
        {
            add => AddHandler(DownloadFinishedEvent, value);
            remove => RemoveHandler(DownloadFinishedEvent, value);
        }

        /// <summary>
        /// Available languages
        /// </summary>
        public ObservableCollectionEx<SubtitleLanguage> AllLanguages
        {
            get => _allLanguages;
            set
            {
                // Replacing the collection notifies bindings. Changes inside the collection rely
                // on ObservableCollectionEx's own notifications.
                _allLanguages = value;
                OnPropertyChanged("AllLanguages");
            }
        }

        public ObservableCollectionEx<SubtitleEntry> SubtitleList
        {
            get => _subtitleList;
            set
            {
                // SearchCurrentSubs and CancelSubDownloader_Clicked add to and clear this
                // collection but never replace it, so bindings keep the same instance.
                _subtitleList = value;
                OnPropertyChanged("SubtitleList");
            }
        }

        public string StatusText
        {
            get => _statusText;
            set
            {
                // Written from the search flow's thread-pool side as well as from the constructor.
                // Bindings are updated through the PropertyChanged notification below.
                _statusText = value;
                OnPropertyChanged("StatusText");
            }
        }
        public string SubSearchText
        {
            get => _subSearchText;
            set
            {
                // Reset by ClearSearch. Every set raises PropertyChanged, even when the value is
                // unchanged.
                _subSearchText = value;
                OnPropertyChanged("SubSearchText");
            }
        }
        public SubtitleLanguage SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                // GetSubtitleResults reads the Code of this value when it builds a query, so a
                // change only affects searches started later.
                _selectedLanguage = value;
                OnPropertyChanged("SelectedLanguage");
            }
        }

        /// <summary>
        /// Clears search text
        /// </summary>
        public IRelayCommand SearchClearCommand => new RelayCommand(ClearSearch);
        /// <summary>
        /// Exposed through SearchClearCommand. Each read of that property creates a new
        /// RelayCommand bound to this method.
        /// </summary>
        public void ClearSearch()
        {
            SubSearchText = StringExtensions.Empty;
        }

        /// <summary>
        /// Like SearchClearCommand, this creates a new command on every get. The command passes its
        /// string parameter to SearchAsync as the query.
        /// </summary>
        public IRelayCommand<string> SearchCommand => new RelayCommand<string>(SearchAsync);
        public async void SearchAsync(string query)
        {
            if (StringExtensions.Any(query))
            {
                // Because SearchCurrentSubs returns void, the awaited task completes when that
                // method reaches its first await, not when the search finishes.
                await Task.Run(() => SearchCurrentSubs(query));
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;
        /// <summary>
        /// Property names are passed as string literals, so they must match the property names
        /// exactly for bindings to refresh.
        /// </summary>
        protected void OnPropertyChanged(string propertyName)
        {
            // The null-conditional call means nothing happens when no binding has subscribed yet,
            // for example during construction.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

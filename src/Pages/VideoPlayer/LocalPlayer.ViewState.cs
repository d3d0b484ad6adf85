using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using libmpv.Collections;
using libmpv.Extensions;
using libmpv.Player;
using belreren.Language;
using belreren.M3U;
using belreren.M3U.Models;
using belreren.Helpers;

namespace belreren.Pages.VideoPlayer
{
    /// <summary>
    /// The page's view-state properties, the temporary mute,
    /// the mouse auto-hide, the list filling and the track menu handlers.
    /// </summary>
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {
        #region Propertys

        private Visibility _loadingOnTopVisibility = Visibility.Collapsed;
        private Visibility _favoriteVisibility = Visibility.Collapsed;
        private Visibility _categoriesVisible = Visibility.Visible;
        private Visibility _zoomBlockVisibility = Visibility.Collapsed;
        private Visibility _centerPopupControlsVisibility = Visibility.Collapsed;
        private Visibility _videoinfoVisibility = Visibility.Collapsed;
        private Visibility _isOffConfigVisibility = Visibility.Collapsed;
        private Visibility _changeLanguageVisibility = Visibility.Collapsed;
        private Visibility _homeVisibility = Visibility.Collapsed;
        private Visibility _playlistVisibility = Visibility.Collapsed;
        private Visibility _clockListVisibility = Visibility.Collapsed;
        private Visibility _settingsListVisibility = Visibility.Collapsed;

        private readonly string _playerContextMenuSubtitleHeaderDisable = LanguageManager.GetLanguageValue("PlayerContextMenuSubtitleHeaderDisable");

        private bool _isTemporaryMute;

        private UrlTypeEnum LastUrlType { get; set; }

        public Visibility LoadingOnTopVisibility
        {
            get { return _loadingOnTopVisibility; }
            set
            {
                _loadingOnTopVisibility = value;
                RaisePropertyChanged("LoadingOnTopVisibility");
            }
        }

        public Visibility FavoriteVisibility
        {
            get { return _favoriteVisibility; }
            set
            {
                _favoriteVisibility = value;
                RaisePropertyChanged("FavoriteVisibility");
            }
        }

        public Visibility CategoriesVisible
        {
            get { return _categoriesVisible; }
            set
            {
                _categoriesVisible = value;
                RaisePropertyChanged("CategoriesVisible");
            }
        }

        public Visibility ZoomBlockVisibility
        {
            get { return _zoomBlockVisibility; }
            set
            {
                _zoomBlockVisibility = value;
                RaisePropertyChanged("ZoomBlockVisibility");
            }
        }

        public Visibility CenterPopupControlsVisibility
        {
            get { return _centerPopupControlsVisibility; }
            set
            {
                _centerPopupControlsVisibility = value;
                RaisePropertyChanged("CenterPopupControlsVisibility");
            }
        }

        public Visibility VideoinfoVisibility
        {
            get { return _videoinfoVisibility; }
            set
            {
                _videoinfoVisibility = value;
                RaisePropertyChanged("VideoinfoVisibility");
            }
        }

        public Visibility IsOffConfigVisibility
        {
            get { return _isOffConfigVisibility; }
            set
            {
                _isOffConfigVisibility = value;
                RaisePropertyChanged("IsOffConfigVisibility");
            }
        }

        public Visibility ChangeLanguageVisibility
        {
            get { return _changeLanguageVisibility; }
            set
            {
                _changeLanguageVisibility = value;
                RaisePropertyChanged("ChangeLanguageVisibility");
            }
        }

        public Visibility HomeVisibility
        {
            get { return _homeVisibility; }
            set
            {
                _homeVisibility = value;
                RaisePropertyChanged("HomeVisibility");
            }
        }

        public Visibility PlaylistVisibility
        {
            get { return _playlistVisibility; }
            set
            {
                _playlistVisibility = value;
                RaisePropertyChanged("PlaylistVisibility");
            }
        }

        public Visibility ClockListVisibility
        {
            get { return _clockListVisibility; }
            set
            {
                _clockListVisibility = value;
                RaisePropertyChanged("ClockListVisibility");
            }
        }

        public Visibility SettingsListVisibility
        {
            get { return _settingsListVisibility; }
            set
            {
                _settingsListVisibility = value;
                RaisePropertyChanged("SettingsListVisibility");
            }
        }

        // The window the page is shown in; MainWindow.ConfigMng and the other statics still read through the type.
        private MainWindow MainWindow => MainWindow.Instance;

        #endregion // Propertys

        #region Methods

        /// <summary>
        /// Adds one part of a list to the collection the grid shows, on the UI thread.
        /// </summary>
        private void UpdateItemSource(ref ObservableCollectionEx<M3UEntry> collection, IEnumerable<M3UEntry> items)
        {
            var target = collection;
            DispatcherHelper.InvokeOnUI(() =>
            {
                foreach (var item in items)
                {
                    target.Add(item);
                }
            });
        }

        /// <summary>
        /// Mutes the sound while the right mouse button is held over the video, and gives it back.
        /// </summary>
        private void ToggleTemporaryMute()
        {
            if (_player == null)
                return;

            _isTemporaryMute = !_isTemporaryMute;
            _player.IsMuted = _isTemporaryMute || ToggleIsMuted;
            NotificationMessage = _player.IsMuted ? _playerMutedString : _playerUnmutedString;
        }

        /// <summary>
        /// Notes the mouse move and starts the wait that fades the controls and the cursor (VideoViewHandlers).
        /// </summary>
        private void ShowHideMouse()
        {
            _lastMouseMoveTime = UnixtimeExtensions.UtcNow;

            if (!_mouseMoveTimer.IsEnabled)
            {
                _mouseMoveTimer.Start();
            }
        }

        /// <summary>
        /// Fades the bars and the cursor out once the mouse has rested for two seconds, and back in when it moved.
        /// </summary>
        private void AutoHideMouse()
        {
            _mouseMoveTimer.Start();
            new VideoViewHandlers { Player = this }.UpdateControlsVisibility(this, EventArgs.Empty);
        }

        /// <summary>
        /// Plays the dropped file or link a player context menu item holds.
        /// </summary>
        private void ContextMenuPlayerPlaylistItemClick(object sender, RoutedEventArgs e)
        {
            var mi = sender as MenuItem;
            var url = mi?.Tag as string;

            if (url.IsNullOrEmpty())
                return;

            var playItem = new M3UEntry
            {
                Index = 0,
                Title = mi.Header?.ToString(),
                Url = url,
                LogoSize = MainWindow.ConfigMng.Instance.LogoSize,
                Logo = _fileFolderBitmapLogo,
                LogoVisible = IsLogoEnabled ? Visibility.Visible : Visibility.Collapsed,
                UrlType = UrlTypeEnum.Clipboard
            };

            PlayAsync(playItem);
        }

        private void SubtitleTrack_Click(object sender, RoutedEventArgs e)
        {
            var mi = (MenuItem)sender;

            if (mi == null)
                return;

            var value = (string)mi.Header;

            foreach (var item in SubtitleMenu.Items)
            {
                ((MenuItem)item).IsChecked = item == mi;
            }

            if (value == _playerContextMenuSubtitleHeaderDisable)
            {
                _player.SubtitleTrack = string.Empty;
                return;
            }

            _player.Track(MediaType.Subtitle).ForEachEnumerable(x =>
            {
                if (value == string.Format("{0:00}s", x.Id))
                {
                    _player.CycleTrack(MediaType.Subtitle, x.Id);
                }
            });
        }

        private void ChapterTrack_Click(object sender, RoutedEventArgs e)
        {
            var mi = (MenuItem)sender;

            if (mi == null)
                return;

            foreach (var item in ChapterMenu.Items)
            {
                ((MenuItem)item).IsChecked = item == mi;
            }

            NotificationMessage = mi.Tag?.ToString();
            _player.ChapterTrack(out var chapters);
            chapters.ForEachEnumerable(x =>
            {
                if ((string)mi.Header == string.Format("{0:00}c", x.Id))
                {
                    _player.Api.SetPropertyString("chapter", x.Id.ToString());
                }
            });
        }

        #endregion // Methods
    }
}

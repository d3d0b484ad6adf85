using System;
using System.Collections;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using libthemes;
using libthemes.Interactivity;
using libmpv;
using libmpv.Collections;
using libmpv.Extensions;
using libmpv.Host.Types;
using libmpv.Player;
using libmpv.Player.AudioDevice;
using belreren.M3U.Xtream.Entities;
using belreren.M3U.Models;
using belreren.M3U;
using belreren.Classes;
using belreren.Pages.Other;
using belreren.Helpers;
using belreren.Extensions;
using System.Runtime.CompilerServices;

namespace belreren.Pages.VideoPlayer
{
    /// <summary>
    /// Логика взаимодействия для LocalPlayer.xaml
    /// </summary>
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    { 
        #region Propertys

        public bool ToggleFullscreenState
        {
            get { return _toggleFullscreenState; }
            set
            {
                _toggleFullscreenState = value;
                RaisePropertyChanged("ToggleFullscreenState");
            }
        }

        public bool TogglePlaylist
        {
            get { return _togglePlaylist; }
            set
            {
                _togglePlaylist = value;
                RaisePropertyChanged("TogglePlaylist");
            }
        }

        public bool ToggleIsPlaying
        {
            get { return _toggleIsPlaying; }
            set
            {
                _toggleIsPlaying = value;
                RaisePropertyChanged("ToggleIsPlaying");
            }
        }

        public Visibility MediaLoadedVisibility
        {
            get { return _mediaLoadedVisibility; }
            set
            {
                _mediaLoadedVisibility = value;
                RaisePropertyChanged("MediaLoadedVisibility");
            }
        }

        public bool ToggleIsMuted
        {
            get { return _toggleIsMuted; }
            set
            {
                _toggleIsMuted = value;
                RaisePropertyChanged("ToggleIsMuted");
            }
        }

        public double PositionPlayer
        {
            get { return _positionPlayer; }
            set
            {
                _positionPlayer = value;
                RaisePropertyChanged("PositionPlayer");
            }
        }

        public double DurationPlayer
        {
            get { return _durationPlayer; }
            set
            {
                _durationPlayer = value;
                RaisePropertyChanged("DurationPlayer");
            }
        }

        public string PositionTime
        {
            get { return _positionTime; }
            set
            {
                _positionTime = value;
                RaisePropertyChanged("PositionTime");
            }
        }

        public string DurationTime
        {
            get { return _durationTime; }
            set
            {
                _durationTime = value;
                RaisePropertyChanged("DurationTime");
            }
        }

        public double MaxVolume
        {
            get { return _maxVolume; }
            set
            {
                _maxVolume = value;
                if (_player != null)
                {
                    _player.MaxVolume = _maxVolume;
                }
                RaisePropertyChanged("MaxVolume");
            }
        }

        public double VolumePlayer
        {
            get { return _volumePlayer; }

            set
            {
                _volumePlayer = value;

                if (_volumePlayer < 0)
                    _volumePlayer = 0;
                else if (_volumePlayer > _maxVolume)
                    _volumePlayer = _maxVolume;

                if (_player != null)
                {
                    _player.Volume = _volumePlayer;
                }

                NotificationMessage = _playerVolumeString + ": " + (int)_volumePlayer + "%";
                MainWindow.ConfigMng.Instance.Volume = _volumePlayer;
                RaisePropertyChanged("VolumePlayer");
            }
        }

        public double PlayerFont
        {
            get { return _playerFont; }
            set
            {
                _playerFont = value;
                if (_playerFont < 8)
                {
                    _playerFont = 12.667d;
                }
                RaisePropertyChanged("PlayerFont");
            }
        }

        public string NotificationMessage
        {
            get { return _notificationMessage; }
            set
            {
                _notificationMessage = value;
                RaisePropertyChanged("NotificationMessage");
                Helpers.DispatcherHelper.CheckBeginInvokeOnUI(UpdateNotificationDisplay);
            }
        }

        public MagEpgItem EpgNotification
        {
            get { return _epgNotification; }
            set
            {
                if (!MainWindow.ConfigMng.Instance.IsOsd)
                {
                    return;
                }

                Helpers.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                {
                    try
                    {
                        if (value != null)
                        {
                            if (!string.IsNullOrEmpty(value.name) &&
                                !string.IsNullOrEmpty(value.time) &&
                                !string.IsNullOrEmpty(value.time_to))
                            {
                                _epgNotification = new MagEpgItem
                                {
                                    name = value.name,
                                    time = value.time,
                                    time_to = value.time_to,
                                    descr = value.descr,
                                    t_time_to = value.t_time_to,
                                };
                            }
                            else
                            {
                                _epgNotification = value;
                            }
                        }
                        else
                        {
                            _epgNotification = value;
                        }

                        RaisePropertyChanged("EpgNotification");
                    }
                    catch (Exception)
                    {
                        // ignored
                    }
                });
            }
        }

        public ObservableCollectionEx<MagEpgItem> EpgListItems
        {
            get { return _epgListItems; }
            set
            {
                _epgListItems = value;
                RaisePropertyChanged("EpgListItems");
            }
        }

        public bool IsBuffering
        {
            get { return _isBuffering; }
            set
            {
                if (_isBuffering != value)
                {
                    _isBuffering = value;
                    RaisePropertyChanged("IsBuffering");
                }
            }
        }

        #endregion // Propertys

        #region Public

        /// <summary>
        /// Создает плейлист liveone каналов
        /// </summary>
        /// <param name="data">Список каналов</param>
        public void InitializeLiveEntry(IList data)
        {
            _liveCollectionEntry.Clear();
            var hasFavorites = _favoriteCollectionEntry.Count > 0;

            Task.Run(async () =>
            {
                LoadingOnTopVisibility = Visibility.Visible;
                FavoriteVisibility = Visibility.Collapsed;

                await Task.Delay(100);

                var collection = data?.OfType<M3UEntry>().ToList();

                if (!(collection?.Count > 0))
                {
                    LoadingOnTopVisibility = Visibility.Collapsed;
                    return;
                }

                var chunks = collection.PartitionEvery(500).GetEnumerator();

                while (chunks.MoveNext())
                {
                    await Task.Delay(10);

                    if (chunks.Current != null)
                    {
                        UpdateItemSource(ref _liveCollectionEntry, chunks.Current);
                    }
                }

                await Task.Delay(100);

                Helpers.DispatcherHelper.InvokeOnUI(() =>
                {
                    // Each row's favourite checkbox, ticked for the favourites read back, as the MAC/Xtream channel loader gives them.
                    _liveCollectionEntry.ForEachEnumerable(new LiveRefreshContext { Player = this, FavoriteVisibility = Visibility.Visible, FavoriteChecked = _favoriteCollectionEntry.Count > 0 }.UpdateFavoriteFlag);
                    TotalChannelsBlock.Text = _liveCollectionEntry.Count.ToString();
                    ChannelsBlock.Visibility = Visibility.Visible;
                    TotalChannelsBlock.Visibility = Visibility.Visible;
                });

                FavoriteVisibility = hasFavorites ? Visibility.Visible : Visibility.Collapsed;
                LoadingOnTopVisibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Создает плейлист liveone избранных
        /// </summary>
        /// <param name="favorite">Список каналов</param>
        public void InitializeFavoriteEntry(IList favorite)
        {
            _favoriteCollectionEntry.Clear();

            Task.Run(() =>
            {
                // The favourites come as the channels Database.ReadFavoritesFromFileAsync read back (FavoriteBuildContext.AddChannel's fields).
                var items = favorite?.OfType<MagChannel>().Select((channel, index) => new M3UEntry
                {
                    Index = index + 1,
                    Title = channel.name,
                    Url = channel.cmd,
                    LogoUrl = channel.logo,
                    LogoSize = MainWindow.ConfigMng.Instance.LogoSize,
                    Logo = _fileFolderBitmapLogo,
                    LogoVisible = IsLogoEnabled ? Visibility.Visible : Visibility.Collapsed,
                    Id = channel.id,
                    GenreId = channel.tv_genre_id,
                    UseHttpTmpLink = channel.use_http_tmp_link,
                    FavoriteVisibility = Visibility.Visible,
                    IsFavorite = true,
                    UrlType = UrlTypeEnum.Live
                }).ToList();

                if (!(items?.Count > 0))
                {
                    return;
                }

                var chunks = items.PartitionEvery(500).GetEnumerator();

                while (chunks.MoveNext())
                {
                    if (chunks.Current != null)
                    {
                        UpdateItemSource(ref _favoriteCollectionEntry, chunks.Current);
                    }
                }
            });
        }

        /// <summary>
        /// Отображает жанры liveone каналов
        /// </summary>
        /// <param name="genres">Список жанров</param>
        public void InitializeLiveGenres(IList genres)
        {
            _liveCollectionEntry.Clear();

            var logoSize = MainWindow.ConfigMng.Instance.LogoSize;
            var visibility = !IsLogoEnabled ? Visibility.Collapsed : Visibility.Visible;
            Task.Run(async () =>
            {
                LoadingOnTopVisibility = Visibility.Visible;

                await Task.Delay(100);

                if (!(genres?.Count > 0))
                {
                    LoadingOnTopVisibility = Visibility.Collapsed;
                    return;
                }

                await new CategoryLoadContext { Owner = this, Items = genres, Position = logoSize, TargetVisibility = visibility }.LoadAsync();

                await Task.Delay(100);

                LoadingOnTopVisibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Отображает vod категории
        /// </summary>
        /// <param name="categories">Список категорий</param>
        public void InitializeVodCategories(IList categories)
        {
            _vodCollectionEntry.Clear();

            var logoSize = MainWindow.ConfigMng.Instance.LogoSize;
            var visibility = !IsLogoEnabled ? Visibility.Collapsed : Visibility.Visible;
            Task.Run(async () =>
            {
                LoadingOnTopVisibility = Visibility.Visible;

                await Task.Delay(100);

                if (!(categories?.Count > 0))
                {
                    LoadingOnTopVisibility = Visibility.Collapsed;
                    return;
                }

                var loader = new CategoryLoader { Player = this, ItemSize = logoSize, PanelVisibility = visibility };
                var index = 1;
                foreach (var category in categories)
                {
                    if (category is XtreamCategory xtreamCategory)
                    {
                        await Helpers.DispatcherHelper.RunAsyncOnUI(new CategoryEntryContext { Owner = loader, Index = index++, Category = xtreamCategory }.AddCategoryEntry, DispatcherPriority.Send);
                    }
                    else if (category is MagCategory magCategory)
                    {
                        await Helpers.DispatcherHelper.RunAsyncOnUI(new MagVodCategoryAdder { Owner = loader, Index = index++, Category = magCategory }.AddVodEntry, DispatcherPriority.Send);
                    }
                }

                Helpers.DispatcherHelper.InvokeOnUI(() =>
                {
                    _vodCategory = new List<M3UEntry>(_vodCollectionEntry);
                    BackVodCategory.IsEnabled = true;
                });

                await Task.Delay(100);

                LoadingOnTopVisibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Отображает сериалы категории
        /// </summary>
        /// <param name="categories">Список категорий</param>
        public void InitializeSeriesCategories(IList categories)
        {
            _seriesCollectionEntry.Clear();

            var logoSize = MainWindow.ConfigMng.Instance.LogoSize;
            var visibility = !IsLogoEnabled ? Visibility.Collapsed : Visibility.Visible;
            Task.Run(async () =>
            {
                LoadingOnTopVisibility = Visibility.Visible;

                await Task.Delay(100);

                if (!(categories?.Count > 0))
                {
                    LoadingOnTopVisibility = Visibility.Collapsed;
                    return;
                }

                await new SeriesCategoryLoader { player = this, entries = categories, logoSize = logoSize, logoVisibility = visibility }.StartLoadingCategories();

                await Task.Delay(100);

                LoadingOnTopVisibility = Visibility.Collapsed;
            });
        }

        /// <summary>
        /// Метод клика по блоку "Избранное".
        /// </summary>
        /// <param name="entry">Entry</param>
        public async void FavoriteClick(M3UEntry entry)
        {
            try
            {
                if (entry == null)
                    return;

                var machine = default(FavoriteToggleStateMachine);
                machine.Builder = AsyncVoidMethodBuilder.Create();
                machine.Owner = this;
                machine.Entry = entry;
                machine.State = -1;
                machine.Builder.Start(ref machine);
            }
            catch (Exception)
            {
            }
        }

        #endregion // Public

        #region Other

        private T GetStoryboardResource<T>(string resourceKey)
        {
            return (T)FindResource(resourceKey);
        }

        private void Player_Loaded(object sender, RoutedEventArgs e)
        {
            ItemCopyToClipboard.IsEnabled = false;

            Videoview.Visibility = Visibility.Hidden;
            NotificationPlayerInfo.Visibility = Visibility.Collapsed;

            PlayerFont = MainWindow.ConfigMng.Instance.PlayerFontSize;
            DigClock.ClockFontSize = MainWindow.ConfigMng.Instance.DigitalClockFontSize;
            MaxVolume = MainWindow.ConfigMng.Instance.MaxVolume;
            VolumePlayer = MainWindow.ConfigMng.Instance.Volume;

            if (_player == null)
            {
                _player = new MpvPlayer
                {
                    Loop = 0,
                    MaxVolume = _maxVolume,
                    Volume = _volumePlayer,
                    AutoPlay = true,
                    KeepOpen = KeepOpen.Yes
                };
            }

            if (_player != null)
            {
                _player.OsdFontSize = 25L;
                _player.OsdColor = "#FFB8B8B8";
                _player.OsdBorderSize = 2L;
                _player.OsdBorderColor = "#FF333333";

                var pathConfig = Path.Combine(MainWindow.BaseDirectory, "config");
                _player.LoadConfig(pathConfig);

                var pathScripts = Path.Combine(MainWindow.BaseDirectory, "scripts");
                _player.LoadScripts(pathScripts);

                Videoview.Player = _player;
            }
            
            var audioDeviceInfo = _player.AudioDeviceList();
            AudioDeviceMenu.IsEnabled = false;

            if (audioDeviceInfo != null && audioDeviceInfo.Count > 0)
            {
                string audioDevice;

                if (MainWindow.ConfigMng.Instance.AudioDevice.IsNullOrEmpty())
                {
                    audioDevice = _player.AudioDevice.TrimFast();

                    if (audioDevice.IsNullOrEmpty())
                    {
                        audioDevice = "auto";
                    }

                    MainWindow.ConfigMng.Instance.AudioDevice = audioDevice;
                }
                else
                {
                    audioDevice = MainWindow.ConfigMng.Instance.AudioDevice.TrimFast();
                    _player.AudioDevice = audioDevice;
                }

                audioDeviceInfo.ForEachEnumerable(x =>
                {
                    var menuItem = new MenuItem
                    {
                        Header = x.Name,
                        Tag = x.Description,
                        Style = GetStoryboardResource<Style>("TrackMenuItemTemplate")
                    };

                    menuItem.IsCheckable = true;
                    menuItem.Click += (menuSender, args) =>
                    {
                        foreach (var item in AudioDeviceMenu.Items)
                        {
                            ((MenuItem)item).IsChecked = false;
                        }

                        var mi = (MenuItem)menuSender;
                        var value = mi.Header.ToString();

                        _player.AudioDevice = value;
                        audioDevice = value;

                        MainWindow.ConfigMng.Instance.AudioDevice = audioDevice;

                        mi.IsChecked = true;
                    };

                    AudioDeviceMenu.Items.Add(menuItem);

                    if (audioDevice == x.Name)
                    {
                        menuItem.IsChecked = true;
                    }
                });

                AudioDeviceMenu.IsEnabled = true;
            }

            var localRightPanelWidth = MainWindow.ConfigMng.Instance.PlaylistWidth;

            if (localRightPanelWidth > ActualWidth - 100.0)
            {
                localRightPanelWidth = ActualWidth - 100.0;
                MainWindow.ConfigMng.Instance.PlaylistWidth = localRightPanelWidth;
            }

            RightPanel.Width = localRightPanelWidth;
            var localRightPanelMargin = localRightPanelWidth - (localRightPanelWidth * 2.0);
            RightPanel.Margin = new Thickness(0, 0, localRightPanelMargin, 0);

            try
            {
                var repeatMode = MainWindow.ConfigMng.Instance.RepeatMode;
                switch (repeatMode)
                {
                    case (int)RepeatModeKind.RepeatOff:
                        this.RepeatMode = RepeatModeKind.RepeatOff;
                        RepeatPath.Data = GetStoryboardResource<Geometry>("IconStop");
                        break;
                    case (int)RepeatModeKind.RepeatOne:
                        this.RepeatMode = RepeatModeKind.RepeatOne;
                        RepeatPath.Data = GetStoryboardResource<Geometry>("IconRepeatOne");
                        break;
                    default:
                        this.RepeatMode = RepeatModeKind.RepeatAll;
                        RepeatPath.Data = GetStoryboardResource<Geometry>("IconRepeatAll");
                        break;
                }
            }
            catch
            {
                // ignored
            }

            _lastMousePosition = new Point(0, 0);

            Videoview.VideoMouseDown += (s, ea) =>
            {
                if (!ea.Handled && ea.Button == MouseButton.Left)
                {
                    ea.Handled = true;
                }
            };

            Videoview.VideoMouseDown += (s, ea) =>
            {
                if (!ea.Handled && ea.Button == MouseButton.Right)
                {
                    ea.Handled = true;

                    var point = ea.Position;
                    var lastMousePosition = _lastMousePosition;

                    if (Math.Abs(lastMousePosition.X - point.X) > 5 ||
                            Math.Abs(lastMousePosition.Y - point.Y) > 5)
                    {
                        _lastMousePosition = point;

                        ToggleTemporaryMute();
                    }
                }
            };

            Videoview.VideoMouseUp += (s, ea) =>
            {
                if (!ea.Handled && ea.Button == MouseButton.Left)
                {
                    if (ea.ClickCount == 2)
                    {
                        MainWindow.SwitchWindowMaximized();
                        if (MainWindow.WindowState == WindowState.Maximized)
                            ToggleFullscreen();
                    }
                }
            };

            Videoview.VideoMouseUp += (s, ea) =>
            {
                if (!ea.Handled && ea.Button == MouseButton.Right)
                {
                    ea.Handled = true;

                    if (_isTemporaryMute)
                    {
                        ToggleTemporaryMute();
                    }
                }
            };

            Videoview.VideoMouseUp += new VideoViewHandlers { Player = this }.HandleRightClick;

            var mouseDownOwner = new VideoViewHandlers { Player = this, Sender = sender };

            Videoview.VideoMouseDown += (s, ea) =>
            {
                if (ea.ClickCount == 1)
                {
                    mouseDownOwner.HandleMouseDown(s, ea);
                }
            };

            _lastMouseMoveTime = UnixtimeExtensions.UtcNow;

            Videoview.VideoMouseMove += (s, ea) =>
            {
                ShowHideMouse();

                if (_isTemporaryMute)
                {
                    var point = ea.Position;
                    var lastMousePosition = _lastMousePosition;

                    if (Math.Abs(lastMousePosition.X - point.X) > 5 ||
                            Math.Abs(lastMousePosition.Y - point.Y) > 5)
                    {
                        _lastMousePosition = point;

                        ToggleTemporaryMute();
                    }
                }
            };

            Videoview.VideoMouseLeave += (s, ea) =>
            {
                _lastMousePosition = new Point(0, 0);

                if (_isTemporaryMute)
                {
                    ToggleTemporaryMute();
                }
            };



            _mouseMoveTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromMilliseconds(200),
                IsEnabled = false
            };

            _mouseMoveTimer.Tick += (s, ea) =>
            {
                _mouseMoveTimer.Stop();
                AutoHideMouse();
            };

            _clockTimer = new DispatcherTimer(DispatcherPriority.Background)
            {
                Interval = TimeSpan.FromSeconds(1),
                IsEnabled = false
            };

            _clockTimer.Tick += (s, ea) =>
            {
                _clockTimer.Stop();
                var dt = DateTime.Now;
                DigClock.Hours = dt.Hour;
                DigClock.Minutes = dt.Minute;
                DigClock.Seconds = dt.Second;

                _clockTimer.Start();
            };

            if (MainWindow.ConfigMng.Instance.IsDigitalClock)
            {
                var dt = DateTime.Now;
                DigClock.Hours = dt.Hour;
                DigClock.Minutes = dt.Minute;
                DigClock.Seconds = dt.Second;

                var digClockBeginOpacity = GetStoryboardResource<Storyboard>("DigClockBeginOpacity");
                digClockBeginOpacity.Clone().Begin(DigClock);
                MenuDigitalClock.IsChecked = true;
                _clockTimer.Start();
            }

            var clockAlignment = MainWindow.ConfigMng.Instance.DigitalClockAlignment;
            switch (clockAlignment)
            {
                case 0:
                    {
                        DigClock.HorizontalAlignment = HorizontalAlignment.Right;
                        DigClock.VerticalAlignment = VerticalAlignment.Top;
                        DigClock.Margin = new Thickness(0, 50, 50, 0);
                    }
                    break;
                case 1:
                    {
                        DigClock.HorizontalAlignment = HorizontalAlignment.Right;
                        DigClock.VerticalAlignment = VerticalAlignment.Bottom;
                        DigClock.Margin = new Thickness(0, 0, 50, 110);
                    }
                    break;
                case 2:
                    {
                        DigClock.HorizontalAlignment = HorizontalAlignment.Left;
                        DigClock.VerticalAlignment = VerticalAlignment.Top;
                        DigClock.Margin = new Thickness(50, 50, 0, 0);
                    }
                    break;
                case 3:
                    {
                        DigClock.HorizontalAlignment = HorizontalAlignment.Left;
                        DigClock.VerticalAlignment = VerticalAlignment.Bottom;
                        DigClock.Margin = new Thickness(50, 0, 0, 110);
                    }
                    break;
            }

            if (DigClock.ContextMenu != null && clockAlignment >= 0 && clockAlignment < 4)
            {
                ((MenuItem)DigClock.ContextMenu.Items[clockAlignment]).IsChecked = true;
            }


            Videoview.Visibility = Visibility.Visible;
            RightPanel.Visibility = Visibility.Collapsed;
            ClickTogglePlaylist();
            NotificationPlayerInfo.Visibility = Visibility.Visible;

            if (_liveCollectionEntry.Count > 0)
            {
                TotalChannelsBlock.Text = _liveCollectionEntry.Count.ToString();
                ChannelsBlock.Visibility = Visibility.Visible;
                TotalChannelsBlock.Visibility = Visibility.Visible;
            }
            else
            {
                TotalChannelsBlock.Text = string.Empty;
                ChannelsBlock.Visibility = Visibility.Hidden;
                TotalChannelsBlock.Visibility = Visibility.Hidden;
            }

            LiveDataGrid.PreviewMouseDoubleClick += LiveDataGrid_PreviewMouseDoubleClick;
            VodDataGrid.PreviewMouseDoubleClick += VodDataGrid_PreviewMouseDoubleClick;
            SeriesDataGrid.PreviewMouseDoubleClick += SeriesDataGrid_PreviewMouseDoubleClick;
            FavoriteDataGrid.PreviewMouseDoubleClick += FavoriteDataGrid_PreviewMouseDoubleClick;

            LiveDataGrid.PreviewKeyDown += PlayerPage_PreviewKeyDown;
            VodDataGrid.PreviewKeyDown += PlayerPage_PreviewKeyDown;
            SeriesDataGrid.PreviewKeyDown += PlayerPage_PreviewKeyDown;
            FavoriteDataGrid.PreviewKeyDown += PlayerPage_PreviewKeyDown;
            Videoview.VideoPreviewKeyDown += PlayerPage_PreviewKeyDown;

            Videoview.VideoDragDrop += (s, ea) =>
            {
                if (ea != null)
                {
                    var dragDropPacket = ea;

                    if (dragDropPacket != null)
                    {
                        if (dragDropPacket.Data.GetDataPresent(DataFormats.FileDrop))
                        {
                            var droppedFiles = dragDropPacket.Data.GetData(DataFormats.FileDrop) as string[];
                            DropFiles(droppedFiles);
                        }
                        else if (dragDropPacket.Data.GetDataPresent(DataFormats.UnicodeText))
                        {
                            var droppedLink = dragDropPacket.Data.GetData(DataFormats.UnicodeText) as string;

                            var description = droppedLink.SafeFileName();
                            var logoSize = MainWindow.ConfigMng.Instance.LogoSize;
                            var visibility = !IsLogoEnabled ? Visibility.Collapsed : Visibility.Visible;

                            Helpers.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                            {
                                var submenuItem = new MenuItem
                                {
                                    Style = GetStoryboardResource<Style>(
                                        "SubmenuItemTemplate1"),
                                    Header = description,
                                    Tag = droppedLink
                                };

                                submenuItem.Click += ContextMenuPlayerPlaylistItemClick;

                                var icon = new Image
                                {
                                    Style = GetStoryboardResource<Style>("PreviewImageStyle"),
                                    Visibility = visibility,
                                    Tag = logoSize
                                };

                                submenuItem.Icon = icon;
                                PlayerContextMenu.Items.Add(submenuItem);
                            });
                        }
                    }
                }
            };

            PreviewMouseWheel += (s, ea) =>
            {
                if (RightPanel.IsMouseOver ||
                        SubDownloader.IsMouseOver ||
                        KeyboardControlInfo.IsMouseOver ||
                        EpgViewInfo.IsMouseOver ||
                        EpgTimeTableView.IsMouseOver)
                    return;

                if (Keyboard.Modifiers == ModifierKeys.Control)
                {
                    VolumePlayer = ea.Delta > 0 ? VolumePlayer + 5 : VolumePlayer - 5;
                    ea.Handled = true;
                }
            };

            Videoview.VideoMouseWheel += VideoviewOnVideoMouseWheel;

            ContrastSlider.Value = MainWindow.ConfigMng.Instance.Contrast;
            BrightnessSlider.Value = MainWindow.ConfigMng.Instance.Brightness;
            SaturationSlider.Value = MainWindow.ConfigMng.Instance.Saturation;
            HueSlider.Value = MainWindow.ConfigMng.Instance.Hue;
            TotalChannelsBlock.Text = _liveCollectionEntry.Count.ToString();

            LastEntry = new Dictionary<UrlTypeEnum, M3UEntry>()
            {
                { UrlTypeEnum.Live, null },
                { UrlTypeEnum.Vod, null },
                { UrlTypeEnum.Series, null }
            };

            try
            {
                ((MenuItem)AspectMenu.Items[0]).IsChecked = true;
            }
            catch
            {
                // ignored
            }

            MainWindow.DisableScreenSaver();
            MainWindow.HideContent();

            try
            {
                FocusManager.SetIsFocusScope(this, true);
                FocusManager.SetFocusedElement(this, this);
            }
            catch
            {
                // ignored
            }
        }

        private void VideoviewOnVideoMouseWheel(object sender, MouseWheelDeltaEventArgs e)
        {
            if (RightPanel.IsMouseOver ||
                    SubDownloader.IsMouseOver ||
                    KeyboardControlInfo.IsMouseOver ||
                    EpgViewInfo.IsMouseOver ||
                    EpgTimeTableView.IsMouseOver)
                return;

            if (Keyboard.Modifiers == ModifierKeys.Control)
            {
                if (_player.IsMediaLoaded && _player.IsMediaLoaded)
                {
                    _videoZoom = e.Delta > 0 ? _videoZoom + 0.01 : _videoZoom - 0.01;
                    _player.VideoZoom = _videoZoom;
                    NotificationMessage = _playerVideoZoom + ": " + $"zoom: {_videoZoom:0.00}";
                }
            }
            else
            {
                VolumePlayer = e.Delta > 0 ? VolumePlayer + 5 : VolumePlayer - 5;
            }
        }
        #endregion // Other

        #region Methods

        public void AddPage(Page page)
        {
            var frame = new Frame
            {
                Opacity = 0,
                Content = page
            };

            Grid.SetRowSpan(frame, 2);
            var sbOpacityUpStart = _sbOpacityUp.Clone();

            LoadingOnTop.Visibility = Visibility.Visible;
            LoadingOnTop.Children.Add(frame);
            sbOpacityUpStart.Begin(frame);
        }

        public void RemovePage()
        {
            try
            {
                if (LoadingOnTop.Children.Count > 0)
                {
                    var topChild = LoadingOnTop.Children[LoadingOnTop.Children.Count - 1];
                    var element = topChild as FrameworkElement;

                    if (element != null)
                    {
                        var fadeOut = _sbOpacityDown.Clone();
                        fadeOut.Completed += (o, e) =>
                        {
                            FinishedRemove(topChild);
                        };
                        fadeOut.Begin(element);
                    }
                }

                PlayerPage.Focus();
            }
            catch
            {
                // ignored
            }
        }

        private void FinishedRemove(UIElement child)
        {
            // ReSharper disable once PossibleNullReferenceException
            LoadingOnTop.Children.Remove(child);
            LoadingOnTop.Visibility = Visibility.Collapsed;
            PlayerPage.Focus();
        }

        private void FileDragDropBehavior_OnFilesDropped(object sender, FilesDroppedEventArgs e)
        {
            if (e.Files != null)
            {
                DropFiles(e.Files);
            }
        }

        private void DropFiles(string[] files)
        {
            if (files == null)
            {
                return;
            }

            if (files.Length == 0)
            {
                return;
            }

            files.ForEachEnumerable((file, i) =>
            {
                var extension = file.SafeExtension().FastToUpper();

                switch (extension)
                {
                    case ".M3U":
                    case ".M3U8":
                        {
                            var cancelToken = _magCancelToken = new CancellationTokenSource();

                            var pleaseWait = new PleaseWait();
                            pleaseWait.CancelClick += (obj, ea) =>
                            {
                                cancelToken.Cancel();
                                RemovePage();
                            };

                            AddPage(pleaseWait);

                            _liveCollectionEntry.Clear();
                            Task.Run(async () =>
                            {
                                await Task.Delay(100);

                                try
                                {
                                    await LoadRemoteM3U(file, cancelToken.Token);

                                    await Task.Delay(100);

                                    if (!cancelToken.IsCancellationRequested)
                                    {
                                        await LoadAccountInfo(cancelToken.Token);
                                        Helpers.DispatcherHelper.CheckBeginInvokeOnUI(RemovePage);
                                    }
                                }
                                catch (Exception)
                                {
                                    if (!cancelToken.IsCancellationRequested)
                                        Helpers.DispatcherHelper.CheckBeginInvokeOnUI(RemovePage);
                                }
                            }, cancelToken.Token);
                        }
                        break;
                    case ".SRT":
                    case ".SSA":
                    case ".ASS":
                    case ".VTT":
                        {
                            if (_player.IsMediaLoaded)
                            {
                                _player.RemoveSubtitle();
                                _player.AddSubtitle(file);
                                NotificationMessage = _playerContextMenuSubtitle + ": " + file.SafeFileName();
                                LoadAllTracks();
                            }
                        }
                        break;
                    default:
                        {
                            if (extension.Any() && Constants.DropFormats.AnyEnumerable(format => format.EndsWith(extension, StringComparison.OrdinalIgnoreCase)))
                            {
                                var description = file.SafeFileName();
                                var logoSize = MainWindow.ConfigMng.Instance.LogoSize;
                                var visibility = !IsLogoEnabled ? Visibility.Collapsed : Visibility.Visible;

                                Helpers.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                                {
                                    var submenuItem = new MenuItem
                                    {
                                        Style = GetStoryboardResource<Style>("SubmenuItemTemplate1"),
                                        Header = description,
                                        Tag = file
                                    };

                                    submenuItem.Click += ContextMenuPlayerPlaylistItemClick;

                                    var icon = new Image
                                    {
                                        Style = GetStoryboardResource<Style>("PreviewImageStyle"),
                                        Visibility = visibility,
                                        Tag = logoSize
                                    };

                                    submenuItem.Icon = icon;
                                    PlayerContextMenu.Items.Add(submenuItem);
                                });
                            }
                        }
                        break;
                }
            }, _liveCollectionEntry.Count + 1, default(CancellationToken));
        }

        private async void BackCategory_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                BackCategory();
                CategoriesVisible = Visibility.Visible;
                ZoomBlockVisibility = _player.IsMediaLoaded ? Visibility.Visible : Visibility.Collapsed;
                CenterPopupControlsVisibility = Visibility.Collapsed;
                VideoinfoVisibility = Visibility.Collapsed;
                IsOffConfigVisibility = Visibility.Collapsed;
                ChangeLanguageVisibility = Visibility.Collapsed;
                HomeVisibility = Visibility.Collapsed;
                PlaylistVisibility = Visibility.Collapsed;
                ClockListVisibility = Visibility.Collapsed;
                SettingsListVisibility = Visibility.Collapsed;
                SubtitleRenderPopup.Visibility = Visibility.Collapsed;
                VideoControlsPopup1.Visibility = Visibility.Collapsed;
                VideoControlsPopup2.Visibility = Visibility.Collapsed;
                CodecInfoPopup.Visibility = Visibility.Collapsed;
                CategoryLine.Height = 32;
                CategoryLine.Visibility = Visibility.Collapsed;
                CategoryLine.BorderBrush = GetStoryboardResource<LinearGradientBrush>("NullColor");
                DomainName.Text = AccNameBlock.Text;
                CategoryText.Text = string.Empty;
                CategoryText.Visibility = Visibility.Collapsed;
                CategoryText.BorderBrush = GetStoryboardResource<LinearGradientBrush>("NullColor");
                MinusArrowIcon.Visibility = Visibility.Collapsed;
                PlusArrowIcon.Visibility = Visibility.Visible;
                ((Storyboard)LeftPanelView.Resources["sbOpacity"]).Begin(LeftPanelContent);
                LeftPanel.Visibility = Visibility.Visible;
                ChannelsLine.Visibility = Visibility.Collapsed;
                ChannelsInfo.Visibility = Visibility.Collapsed;
                ChannelLine.Visibility = Visibility.Collapsed;
                ChannelName.MaxLines = 1;
                ChannelLogo.Visibility = Visibility.Collapsed;
                ChannelMiniLogo.Visibility = Visibility.Collapsed;
                ChannelName.Text = string.Empty;
                Genresbox.Visibility = Visibility.Collapsed;
                HomeIcon.Visibility = Visibility.Collapsed;
                GenresIcon.Visibility = Visibility.Collapsed;
                EpgIcon.Visibility = Visibility.Collapsed;
                EpgBox.Visibility = Visibility.Collapsed;
                EpgListBox.Visibility = Visibility.Collapsed;

                if (_player.IsPlaying)
                {
                    _player.Stop();
                }

                TotalChannelsBlock.Text = _liveCollectionEntry.Count.ToString();
                ChannelsBlock.Visibility = Visibility.Visible;
                TotalChannelsBlock.Visibility = Visibility.Visible;

                if (_logoCancelToken != null)
                {
                    _logoCancelToken.Cancel(false);
                    await Task.Delay(100);
                }

                _logoCancelToken = null;
            }
            catch (Exception)
            {
            }
        }

        private async void LiveItemSelected(string genreId, string genreName)
        {
            try
            {
                EpgViewInfo.Visibility = Visibility.Collapsed;
                EpgTimeTableView.Visibility = Visibility.Collapsed;
                EpgEventView.Visibility = Visibility.Collapsed;
                CategoriesVisible = Visibility.Collapsed;
                ZoomBlockVisibility = Visibility.Collapsed;
                MinusArrowIcon.Visibility = Visibility.Visible;
                PlusArrowIcon.Visibility = Visibility.Collapsed;
                ChannelsLine.Visibility = Visibility.Visible;
                ChannelsInfo.Visibility = Visibility.Visible;
                ChannelLine.Visibility = Visibility.Visible;
                ChannelName.MaxLines = 3;
                ChannelLogo.Visibility = Visibility.Collapsed;
                ChannelMiniLogo.Visibility = Visibility.Collapsed;
                ChannelName.Text = string.Empty;
                EpgBox.Visibility = Visibility.Collapsed;
                EpgListBox.Visibility = Visibility.Collapsed;

                FetchLiveStreaming(genreId, genreName);
                CategoryText.Visibility = Visibility.Visible;
                CategoryLine.Height = 38;
                CategoryText.Text = genreName;
                ((Storyboard)LeftPanelView.Resources["sbOpacity"]).Begin(LeftPanelContent);
                await Task.Delay(10);
            }
            catch (Exception)
            {
            }
        }

        private async void VodItemSelected(string categoryId, string categoryName, int mode)
        {
            try
            {
                CategoriesVisible = Visibility.Collapsed;
                ZoomBlockVisibility = Visibility.Collapsed;
                MinusArrowIcon.Visibility = Visibility.Visible;
                PlusArrowIcon.Visibility = Visibility.Collapsed;
                ChannelsLine.Visibility = Visibility.Visible;
                ChannelsInfo.Visibility = Visibility.Visible;
                ChannelLine.Visibility = Visibility.Visible;
                ChannelName.MaxLines = 3;
                ChannelLogo.Visibility = Visibility.Collapsed;
                ChannelMiniLogo.Visibility = Visibility.Collapsed;
                ChannelName.Text = string.Empty;

                LastUrlType = UrlTypeEnum.Vod;
                ProcessCurrentVodAsync(categoryId, mode, categoryName);
                CategoryText.Visibility = Visibility.Visible;
                CategoryLine.Height = 38;
                CategoryText.Text = categoryName;
                ((Storyboard)LeftPanelView.Resources["sbOpacity"]).Begin(LeftPanelContent);
                await Task.Delay(10);
            }
            catch (Exception)
            {
            }
        }

        private async void SeriesItemSelected(string seriesId, string categoryId, string seriesName, int mode)
        {
            try
            {
                CategoriesVisible = Visibility.Collapsed;
                ZoomBlockVisibility = Visibility.Collapsed;
                MinusArrowIcon.Visibility = Visibility.Visible;
                PlusArrowIcon.Visibility = Visibility.Collapsed;
                ChannelsLine.Visibility = Visibility.Visible;
                ChannelsInfo.Visibility = Visibility.Visible;
                ChannelLine.Visibility = Visibility.Visible;
                ChannelName.MaxLines = 3;
                ChannelLogo.Visibility = Visibility.Collapsed;
                ChannelMiniLogo.Visibility = Visibility.Collapsed;
                ChannelName.Text = string.Empty;

                LastUrlType = UrlTypeEnum.Series;
                var machine = default(SeriesItemSelectedStateMachine);
                machine.Builder = AsyncTaskMethodBuilder.Create();
                machine.Player = this;
                machine.Mode = mode;
                machine.CategoryId = categoryId;
                machine.SeriesName = seriesName;
                machine.SeriesId = seriesId;
                machine.State = -1;
                machine.Builder.Start(ref machine);
                CategoryText.Visibility = Visibility.Visible;
                CategoryLine.Height = 38;
                CategoryText.Text = seriesName;
                ((Storyboard)LeftPanelView.Resources["sbOpacity"]).Begin(LeftPanelContent);
                await Task.Delay(10);
            }
            catch (Exception)
            {
            }
        }

        private async Task UpdateLogo(UrlTypeEnum type, CancellationToken ct)
        {
            try
            {
                switch (type)
                {
                    case UrlTypeEnum.Live:
                        {
                            var entries = _liveCollectionEntry.GetEnumerator();
                            while (entries.MoveNext())
                            {
                                if (entries.Current != null)
                                {
                                    if (entries.Current.LogoUrl.Any())
                                    {
                                        var icon = await entries.Current.LogoUrl.DownloadRemoteImageAsync(_stbUserAgent, ct) ?? _notAvailableBitmapLogo;
                                        if (icon != null)
                                        {
                                            entries.Current.Logo = icon;
                                        }
                                        ct.ThrowIfCancellationRequested();
                                    }
                                }
                            }

                            LastUrlType = UrlTypeEnum.Live;
                        }
                        break;
                    case UrlTypeEnum.Vod:
                        {
                            var entries = _vodCollectionEntry.GetEnumerator();
                            while (entries.MoveNext())
                            {
                                if (entries.Current != null)
                                {
                                    if (entries.Current.LogoUrl.Any())
                                    {
                                        var icon = await entries.Current.LogoUrl.DownloadRemoteImageAsync(_stbUserAgent, ct) ?? _notAvailableBitmapLogo;
                                        if (icon != null)
                                        {
                                            entries.Current.Logo = icon;
                                        }
                                        ct.ThrowIfCancellationRequested();
                                    }
                                }
                            }

                            LastUrlType = UrlTypeEnum.Vod;
                        }
                        break;
                    case UrlTypeEnum.Series:
                        {
                            var entries = _seriesCollectionEntry.GetEnumerator();
                            while (entries.MoveNext())
                            {
                                if (entries.Current != null)
                                {
                                    if (entries.Current.LogoUrl.Any())
                                    {
                                        var icon = await entries.Current.LogoUrl.DownloadRemoteImageAsync(_stbUserAgent, ct) ?? _notAvailableBitmapLogo;
                                        if (icon != null)
                                        {
                                            entries.Current.Logo = icon;
                                        }
                                        ct.ThrowIfCancellationRequested();
                                    }
                                }
                            }

                            LastUrlType = UrlTypeEnum.Series;
                        }
                        break;
                }
            }
            catch (Exception)
            {
            }
        }

        private async void LoadAllTracks()
        {
            try
            {
                if (!_player.IsMediaLoaded)
                {
                    return;
                }

                await Task.Run(() =>
                {
                    Helpers.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        var id = _player.VideoTrack;
                        VideoTrackMenu.Items.Clear();
                        _player.Track(MediaType.Video).ForEachEnumerable(x =>
                        {
                            var menuItem = new MenuItem
                            {
                                Header = string.Format("{0:00}f", x.Id),
                                Tag = x.Title,
                                Style = GetStoryboardResource<Style>("TrackMenuItemTemplate")
                            };

                            menuItem.IsCheckable = true;
                            menuItem.Click += VideoTrack_Click;
                            VideoTrackMenu.Items.Add(menuItem);

                            if (id == x.Id.ToString())
                            {
                                menuItem.IsChecked = true;
                            }
                        });
                        VideoTrackMenu.IsEnabled = VideoTrackMenu.Items.Count > 0;

                        var aid = _player.AudioTrack;
                        AudioTrackMenu.Items.Clear();
                        _player.Track(MediaType.Audio).ForEachEnumerable(a =>
                        {
                            var menuItem = new MenuItem
                            {
                                Header = string.Format("{0:00}f", a.Id),
                                Tag = $"{a.Language} {a.Title}",
                                Style = GetStoryboardResource<Style>("TrackMenuItemTemplate")
                            };

                            menuItem.IsCheckable = true;
                            menuItem.Click += AudioTrack_Click;
                            AudioTrackMenu.Items.Add(menuItem);

                            if (aid == a.Id.ToString())
                            {
                                menuItem.IsChecked = true;
                            }
                        });
                        AudioTrackMenu.IsEnabled = AudioTrackMenu.Items.Count > 0;

                        var sid = _player.SubtitleTrack;
                        SubtitleMenu.Items.Clear();

                        var menuItemDisable = new MenuItem
                        {
                            Header = _playerContextMenuSubtitleHeaderDisable,
                            Style = GetStoryboardResource<Style>("TrackMenuItemTemplate")
                        };

                        menuItemDisable.IsCheckable = true;
                        menuItemDisable.Click += SubtitleTrack_Click;
                        SubtitleMenu.Items.Add(menuItemDisable);

                        var subData = _player.Track(MediaType.Subtitle);
                        subData.ForEachEnumerable(s =>
                        {
                            var menuItem = new MenuItem
                            {
                                Header = string.Format("{0:00}s", s.Id),
                                Tag = $"{s.Language} {s.Title}",
                                Style = GetStoryboardResource<Style>("TrackMenuItemTemplate")
                            };

                            menuItem.IsCheckable = true;
                            menuItem.Click += SubtitleTrack_Click;
                            SubtitleMenu.Items.Add(menuItem);

                            if (sid == s.Id.ToString())
                            {
                                menuItem.IsChecked = true;
                            }
                        });

                        if (subData == null || subData.Count == 0)
                        {
                            menuItemDisable.IsChecked = true;
                        }
                    });

                    var cid = _player.ChapterTrack(out var chapters);

                    Helpers.DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        ChapterMenu.Items.Clear();
                        chapters.ForEachEnumerable(x =>
                        {
                            var menuItem = new MenuItem
                            {
                                Header = string.Format("{0:00}c", x.Id),
                                Tag = x.Title,
                                Style = GetStoryboardResource<Style>("TrackMenuItemTemplate")
                            };

                            menuItem.IsCheckable = true;
                            menuItem.Click += ChapterTrack_Click;
                            ChapterMenu.Items.Add(menuItem);

                            if (cid == x.Id)
                            {
                                menuItem.IsChecked = true;
                            }
                        });
                    });
                });
            }
            catch
            {
                // ignored
            }
        }

        private void VideoTrack_Click(object sender, RoutedEventArgs e)
        {
            var mi = (MenuItem)sender;

            if (mi == null)
                return;

            var value = (string)mi.Header;

            VideoTrackMenu.Items.Cast<object>().ForEachEnumerable(x =>
            {
                ((MenuItem)x).IsChecked = (string)((MenuItem)x).Header == value;
            });

            Helpers.DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _player.Track(MediaType.Video).ForEachEnumerable(x =>
                {
                    if (value == string.Format("{0:00}f", x.Id))
                    {
                        _player.CycleTrack(MediaType.Video, x.Id);
                    }
                });
            });
        }

        private void AudioTrack_Click(object sender, RoutedEventArgs e)
        {
            var mi = (MenuItem)sender;

            if (mi == null)
                return;

            var value = (string)mi.Header;

            AudioTrackMenu.Items.Cast<object>().ForEachEnumerable(x =>
            {
                ((MenuItem)x).IsChecked = (string)((MenuItem)x).Header == value;
            });

            Helpers.DispatcherHelper.CheckBeginInvokeOnUI(() =>
            {
                _player.Track(MediaType.Audio).ForEachEnumerable(x =>
                {
                    if (value == string.Format("{0:00}f", x.Id))
                    {
                        _player.CycleTrack(MediaType.Audio, x.Id);
                    }
                });
            });
        }
        #endregion // Methods
    }
}

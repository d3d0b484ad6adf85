/*
 * Handles the player page's layout reactions: resetting hue, showing and hiding the playlist side
 * panel, toggling the digital clock, animating playlist tabs, and hiding controls as the page
 * narrows. Whether the panel is open is read from RightPanel.Visibility and mirrored into
 * TogglePlaylist. Opening and hiding hand off between RightPanel and the BorderShowList arrow,
 * fading one out while sliding the other in. Panel widths set by the size grip, or clamped on
 * resize, are saved to ConfigMng.Instance.PlaylistWidth, and the hide animation reads that value
 * to slide the panel off by its own width.
 */
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using belreren.M3U.Models;
using static belreren.MainWindow;

namespace belreren.Pages.VideoPlayer
{
    /// <summary>
    /// Interaction logic for LocalPlayer.xaml
    /// </summary>
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {
        private void HueButton_OnClick(object sender, RoutedEventArgs e)
        {
            // Hue is reset in the player, the slider and the saved config together so the three
            // stay in step.
            _player.Hue = 0;
            HueSlider.Value = 0;
            ConfigMng.Instance.Hue = 0;
        }

        private void BorderShowList_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // This only opens the panel; clicking the arrow while the panel is visible does
            // nothing, unlike the toggle.
            if (RightPanel.Visibility != Visibility.Visible)
            {
                ClickTogglePlaylist();
            }
        }

        private void ClickTogglePlaylist()
        {
            if (RightPanel.Visibility != Visibility.Visible)
            {
                // Each call clones the storyboard, so every Completed handler attaches to its own
                // copy instead of piling up on the shared one across clicks.
                var storyboard = _sbOpacityDown.Clone();
                storyboard.Completed += HideShowListAndFocus;
                storyboard.Begin(BorderShowList);

                // Slides the arrow 40 units past the right edge while it fades out.
                var animation = new ThicknessAnimation(new Thickness(0, 0, -40, 0), _thicknessDuration);
                BorderShowList.BeginAnimation(MarginProperty, animation);

                // The panel is made visible before its fade-in starts, so the opacity animation is
                // seen.
                RightPanel.Visibility = Visibility.Visible;

                GetStoryboardResource<Storyboard>("OpacityUpStoryboard")
                    .Begin(RightPanel);

                // The hide path leaves the right margin at minus the playlist width, so animating
                // it back to zero slides the panel in from the right.
                var animation2 = new ThicknessAnimation(new Thickness(0, 0, 0, 0), _thicknessDuration);
                RightPanel.BeginAnimation(MarginProperty, animation2);

                Cursor = Cursors.Arrow;
                NotificationMessage = _playerPlaylistOnString;

                TogglePlaylist = true;
            }
            else
            {
                // When the panel is already visible, the hide handler does the work; it never
                // reads sender, so null is fine.
                HidePlaylist_Click(null, new RoutedEventArgs());
            }
        }

        private void PlaylistButton_Click(object sender, RoutedEventArgs e)
        {
            ClickTogglePlaylist();
        }

        private void DigitalClockButton_Click(object sender, RoutedEventArgs e)
        {
            // The setting is flipped first because the menu check and the branch below both read
            // it.
            ConfigMng.Instance.IsDigitalClock = !ConfigMng.Instance.IsDigitalClock;
            MenuDigitalClock.IsChecked = ConfigMng.Instance.IsDigitalClock;
            if (ConfigMng.Instance.IsDigitalClock)
            {
                // While recording, the pulse and remaining-time labels move 40 units lower (55 to
                // 95, 120 to 160) to clear the clock.
                if (RecStart.IsChecked)
                {
                    RecordingPulse.Margin = new Thickness(0, 95, 30, 0);
                    RecRemaining.Margin = new Thickness(0, 160, 30, 0);
                }

                var dateTime = DateTime.Now;
                
                // Opacity starts at zero so the fade-in below starts from nothing, and the time is
                // set before the timer starts so the clock shows the current time at once.
                DigClock.Opacity = 0;

                DigClock.Hours = dateTime.Hour;
                DigClock.Minutes = dateTime.Minute;
                DigClock.Seconds = dateTime.Second;

                _clockTimer.Start();

                GetStoryboardResource<Storyboard>("OpacityUpStoryboard").Clone().Begin(DigClock);
            }
            else
            {
                _clockTimer.Stop();

                GetStoryboardResource<Storyboard>("OpacityDownStoryboard").Clone().Begin(DigClock);

                // The labels go back to their upper positions whether or not a recording is
                // running.
                RecordingPulse.Margin = new Thickness(0, 55, 30, 0);
                RecRemaining.Margin = new Thickness(0, 120, 30, 0);
            }
        }

        private void ReloadAccountButton_Click(object sender, RoutedEventArgs e)
        {
            ReloadAccount();
        }

        private void HidePlaylist_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                var sb = _sbOpacityDown.Clone();
                // The panel is hidden and TogglePlaylist cleared only once the fade ends, so the
                // panel stays visible while it fades.
                sb.Completed += (s, args) =>
                {
                    RightPanel.Visibility = Visibility.Hidden;
                    TogglePlaylist = false;

                    // The arrow comes back only while the bottom bar has some opacity; otherwise
                    // it is left as it is.
                    if (BottomBar.Opacity > 0)
                    {
                        var sb2 = _sbOpacityUpRightArrow.Clone();
                        BorderShowList.Visibility = Visibility.Visible;
                        sb2.Begin(BorderShowList);

                        var arrowAnimation = new ThicknessAnimation(new Thickness(0, 0, 0, 0), _thicknessDuration);
                        BorderShowList.BeginAnimation(MarginProperty, arrowAnimation);
                    }
                };

                sb.Begin(RightPanel);

                // This equals minus PlaylistWidth: a width of 300 gives a right margin of -300,
                // which slides the panel fully past the right edge.
                var move = ConfigMng.Instance.PlaylistWidth - ConfigMng.Instance.PlaylistWidth * 2;
                var animation = new ThicknessAnimation(new Thickness(0, 0, move, 0), _thicknessDuration);
                RightPanel.BeginAnimation(MarginProperty, animation);

                NotificationMessage = _playerPlaylistOffString;

                // Keyboard focus goes back to the page once the panel is dismissed.
                PlayerPage.Focus();
            }
            catch
            {
                // ignored
            }
        }

        private void PlaylistTabControl_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            // Indices map to live, VOD, series and favorites grids; any other index animates
            // nothing but still becomes the previous index.
            _tabControlCurrIndex = ((TabControl)sender).SelectedIndex;
            // Animation runs only when the tab really changed, so repeated events with the same
            // index do not replay it.
            if (_tabControlPrevIndex != _tabControlCurrIndex)
            {
                switch (_tabControlCurrIndex)
                {
                    case 0:
                        AnimationTabItem(LiveDataGrid);
                        break;

                    case 1:
                        AnimationTabItem(VodDataGrid);
                        break;

                    case 2:
                        AnimationTabItem(SeriesDataGrid);
                        break;

                    case 3:
                        AnimationTabItem(FavoriteDataGrid);
                        break;
                }

                _tabControlPrevIndex = _tabControlCurrIndex;
            }
        }

        private void AnimationTabItem(UIElement element)
        {
            if (element != null)
            {
                // The grid slides in from 300 units to the right while fading from 0 to 1; the Y
                // animation holds at 0.
                DoubleAnimation translateAnimation = new DoubleAnimation
                {
                    From = 300,
                    To = 0,
                    Duration = _translateXDuration
                }, translateAnimation2 = new DoubleAnimation
                {
                    From = 0,
                    To = 0,
                    Duration = _translateYDuration
                }, opacityAnimation = new DoubleAnimation
                {
                    From = 0,
                    To = 1,
                    Duration = _opacityDuration
                };

                // A fresh transform on each call replaces the previous one, so every tab switch
                // starts again from x = 300.
                var translateTransform = new TranslateTransform();

                element.BeginAnimation(OpacityProperty, opacityAnimation);
                translateTransform.BeginAnimation(TranslateTransform.XProperty, translateAnimation);
                translateTransform.BeginAnimation(TranslateTransform.YProperty, translateAnimation2);

                element.RenderTransform = translateTransform;
            }
        }

        private void LocalPlayer_OnSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var width = e.NewSize.Width;
            // Below 770 wide, the play controls get a right margin of a tenth of the width, for
            // example 70 at a width of 700.
            PlayStackPanel.Margin = width < 770 ? new Thickness(0, 0, width / 10, 10) : new Thickness(0, 0, 0, 10);

            // The timetable button shows only for Mac portal accounts, and only when the page is
            // at least 700 wide.
            TimeTableButton.Visibility = width < 700 || AccountType != PortalType.Mac ? Visibility.Collapsed : Visibility.Visible;

            // Each button has its own width threshold, so buttons drop out one by one as the page
            // narrows; fullscreen is the last, below 305.
            RepeatButton.Visibility = width < 640 ? Visibility.Collapsed : Visibility.Visible;
            RecButton.Visibility = width < 555 ? Visibility.Collapsed : Visibility.Visible;
            EqualizerButton.Visibility = width < 475 ? Visibility.Collapsed : Visibility.Visible;
            AlwaysTopIcon.Visibility = width < 395 ? Visibility.Collapsed : Visibility.Visible;
            FullscreenButton.Visibility = width < 305 ? Visibility.Collapsed : Visibility.Visible;

            MuteButton.Visibility = width < 590 ? Visibility.Collapsed : Visibility.Visible;
            VolumeSlider.Visibility = width < 495 ? Visibility.Collapsed : Visibility.Visible;

            // At least 100 units are kept beside the playlist, and the clamped width is saved so
            // the hide animation uses it.
            if (RightPanel.Width > ActualWidth - 100)
            {
                var maxWidth = ActualWidth - 100;
                RightPanel.Width = maxWidth;
                ConfigMng.Instance.PlaylistWidth = maxWidth;
            }
        }

        private void LeftSizeGrip_OnDragDelta(object sender, DragDeltaEventArgs e)
        {
            try
            {
                // Dragging the left grip to the right narrows the panel: 300 wide with a change of
                // +20 gives 280, then clamped to MinWidth and MaxWidth.
                var newValue = Math.Min(Math.Max(RightPanel.MinWidth, RightPanel.ActualWidth - e.HorizontalChange), RightPanel.MaxWidth);
                // A drag that would leave less than 100 units is dropped instead of clamped, so
                // the width stays as it was.
                if (newValue > ActualWidth - 100)
                {
                    return;
                }

                RightPanel.Width = newValue;
                ConfigMng.Instance.PlaylistWidth = newValue;
            }
            catch
            {
                // ignored
            }
        }

        ~LocalPlayer()
        {
            // The finalizer runs off the UI thread, so Return is queued on the page's dispatcher
            // instead of being called directly.
            Dispatcher.BeginInvoke(new Action(Return));
        }

        #region Grid resize grip

        private void GridResizeGrip_OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            if (sender is Grid g)
            {
                _resizeInProcess = true;
                // The mouse is captured so moves keep arriving after the pointer leaves the small
                // grip.
                g.CaptureMouse();
            }
        }

        private void GridResizeGrip_OnMouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            if (sender is Grid g)
            {
                _resizeInProcess = false;
                g.ReleaseMouseCapture();
            }
        }

        private void GridResizeGrip_OnMouseMove(object sender, MouseEventArgs e)
        {
            if (_resizeInProcess)
            {
                if (sender is Grid g)
                {
                    // The position is taken relative to the main window, so its top-left corner
                    // stays put and the pointer plus 5 becomes the new size; positions at or left
                    // of, or above, the window's origin are ignored.
                    var point = e.GetPosition(MainWindow.Instance);

                    var posX = point.X;
                    var posY = point.Y;

                    g.CaptureMouse();

                    posX += 5;
                    if (posX > 5)
                    {
                        MainWindow.Instance.Width = posX;
                    }

                    posY += 5;
                    if (posY > 5)
                    {
                        MainWindow.Instance.Height = posY;
                    }
                }
            }
        }

        #endregion Grid resize grip

        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // With no subscribers the null-conditional call does nothing.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }
    }
}

/*
 * Turns key presses on the local player page into player, playlist and window commands, and starts
 * loading a VOD category. OnKeyDown splits on whether Ctrl is held: with Ctrl it opens dialogs,
 * copies, marks favorites and fine-tunes zoom and subtitle size, position and delay; without Ctrl
 * it drives playback, volume, fullscreen, list navigation, seeking, snapshots and the video
 * equalizer. Equalizer changes are copied into MainWindow.ConfigMng.Instance. Most branches report
 * the change through NotificationMessage, and each matched key marks the event handled.
 * ProcessCurrentVodAsync cancels earlier logo and category loads, may ask for a PIN, shows a
 * PleaseWait page and hands the work to a VodCategoryLoadContext on a background task.
 * ErrorNotifier carries a snapshot error to the UI thread.
 */
namespace belreren.Pages.VideoPlayer
{
    using libmpv.Extensions;
    using belreren.Controls.MessageBox;
    using belreren.Controls.OpenDialog;
    using belreren.Extensions;
    using belreren.Helpers;
    using belreren.Language;
    using belreren.M3U.Models;
    using belreren.Pages.Other;
    using System;
    using System.ComponentModel;
    using System.Globalization;
    using System.IO;
    using System.Threading;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;

    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {
        /// <summary>
        /// An async void handler, so the caller does not wait for it. Only the Left and Right seek
        /// branches await. Keys that match no case are left unhandled and keep routing.
        /// </summary>
        private async void OnKeyDown(object sender, KeyEventArgs e)
        {
            // Keys typed into text or password fields stay with those controls. Without this
            // check, typing a letter such as F or S in a search box would trigger a player
            // shortcut.
            if (e.OriginalSource is TextBox || e.OriginalSource is PasswordBox)
            {
                return;
            }

            // Makes the page its own focus scope and focuses it, so keyboard focus moves back to
            // the page itself. Any failure is swallowed so that the shortcut still runs.
            try
            {
                FocusManager.SetIsFocusScope(this, true);
                FocusManager.SetFocusedElement(this, this);
            }
            catch
            {
                // ignore
            }

            // Tests the Control flag instead of comparing for equality, so Ctrl combined with
            // Shift or Alt still takes this branch.
            if ((e.KeyboardDevice.Modifiers & ModifierKeys.Control) != 0)
            {
                switch (e.Key)
                {
                    // Ctrl+A runs only while the video track menu is enabled, but the key is
                    // marked handled either way, so it never reaches other handlers.
                    case Key.A:
                        if (VideoTrackMenu.IsEnabled)
                        {
                            this.CycleAspectRatio_Click(null, new RoutedEventArgs());
                        }

                        e.Handled = true;
                        break;
                    case Key.C:
                        if (this.ItemCopyToClipboard.IsEnabled)
                        {
                            this.CopyToClipboard_Click(null, new RoutedEventArgs());
                        }

                        e.Handled = true;
                        break;
                    case Key.B:
                        this.BackAccounts_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.O:
                        this.OpenFile_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.U:
                        this.OpenClipboard_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.S:
                        this.OnOpenSubtitleClick(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.K:
                        this.InfoKeyboardControl_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.D:
                        this.SubDownload_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    // Ctrl+F acts only when the current item of the live list is an M3UEntry. With
                    // no current item, or an item of another type, nothing happens.
                    case Key.F:
                        {
                            if (this.LiveSourceCollectionView.CurrentItem is M3UEntry entry)
                            {
                                this.FavoriteClick(entry);
                            }

                            e.Handled = true;
                            break;
                        }
                    // Ctrl+Z lowers the zoom by 0.01. The page keeps the value in _videoZoom and
                    // pushes it to the player, so Z, Ctrl+Z and X all step from the same number.
                    // For example, two presses from 0 give -0.02, shown as "⊖ -0.02".
                    case Key.Z:
                        if (VideoTrackMenu.IsEnabled && this._player.IsMediaLoaded)
                        {
                            this._videoZoom -= 0.01;
                            this._player.VideoZoom = this._videoZoom;
                            this.NotificationMessage =
                                this._playerVideoZoom + Strings.DoubleDot + @$"⊖ {this._videoZoom:F2}";
                        }

                        e.Handled = true;
                        break;
                    case Key.Add:
                        // Ctrl+Plus and Ctrl+Minus keep the subtitle font size between 0 and 100.
                        // The step happens only while the size is below 100 (or above 0), so 99
                        // goes to 100 and the next press changes nothing.
                        if (this._player.IsMediaLoaded && this._player.IsAddedSub && this._player.SubFontSize < 100)
                        {
                            this._player.SubFontSize++;

                            this.NotificationMessage = this._playerSubtitleFontSizeString +
                                                       Strings.DoubleDot + this._player.SubFontSize;
                        }

                        e.Handled = true;
                        break;
                    case Key.Subtract:
                        if (this._player.IsMediaLoaded && this._player.IsAddedSub && this._player.SubFontSize > 0)
                        {
                            this._player.SubFontSize--;

                            this.NotificationMessage = this._playerSubtitleFontSizeString +
                                                       Strings.DoubleDot + this._player.SubFontSize;
                        }

                        e.Handled = true;
                        break;
                    // Ctrl+Up and Ctrl+Down move the subtitle position one step within 0..100.
                    // Without Ctrl, the same keys move through the list instead.
                    case Key.Up:
                        if (this._player.IsMediaLoaded && this._player.IsAddedSub && this._player.SubPos > 0)
                        {
                            this._player.SubPos--;

                            this.NotificationMessage = this._playerSubtitlePositionString +
                                                       Strings.DoubleDot + this._player.SubPos;
                        }

                        e.Handled = true;
                        break;
                    case Key.Down:
                        if (this._player.IsMediaLoaded && this._player.IsAddedSub && this._player.SubPos < 100)
                        {
                            this._player.SubPos++;

                            this.NotificationMessage = this._playerSubtitlePositionString +
                                                       Strings.DoubleDot + this._player.SubPos;
                        }

                        e.Handled = true;
                        break;
                    // Ctrl+Period and Ctrl+Comma shift the subtitle delay by 0.1 seconds. The
                    // value is printed with the invariant culture, so the decimal separator does
                    // not depend on the system locale.
                    case Key.OemPeriod:
                        if (this._player.IsMediaLoaded && this._player.IsAddedSub)
                        {
                            this._player.SubDelay += 0.1;
                            this.NotificationMessage = this._playerSubtitleDelayString +
                                                       this._player.SubDelay
                                                           .ToString(CultureInfo.InvariantCulture) +
                                                       Strings.CharSecond;
                        }

                        e.Handled = true;
                        break;
                    case Key.OemComma:
                        if (this._player.IsMediaLoaded && this._player.IsAddedSub)
                        {
                            this._player.SubDelay -= 0.1;
                            this.NotificationMessage = this._playerSubtitleDelayString +
                                                       this._player.SubDelay
                                                           .ToString(CultureInfo.InvariantCulture) +
                                                       Strings.CharSecond;
                        }

                        e.Handled = true;
                        break;
                }
            }
            else
            {
                // Without Ctrl, letters and digits act as single-key shortcuts.
                switch (e.Key)
                {
                    case Key.Enter:
                        this.PlaySelectedCurrent();
                        e.Handled = true;
                        break;
                    case Key.Space:
                        this.TogglePlay_Click(sender, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.Escape:
                        // Escape only leaves fullscreen. The stored int state is compared with the
                        // enum value cast to int.
                        if (this._screenState == (int)MainWindow.ContentStateKind.Fullscreen)
                        {
                            this.ToggleFullscreen();
                        }

                        e.Handled = true;
                        break;
                    case Key.A:
                        this.UserInfoButton_Click(sender, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.C:
                        this.DigitalClockButton_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.D:
                        {
                            // The new state is worked out once, so the notification shows exactly
                            // the value that was set. Pressing twice returns to the original
                            // state.
                            var checkDeInterlace = !this._player.IsDeinterlace;
                            this._player.IsDeinterlace = checkDeInterlace;
                            var status = checkDeInterlace
                                ? LanguageManager.GetLanguageValue(Strings.PlayerOn)
                                : LanguageManager.GetLanguageValue(Strings.PlayerOff);
                            this.NotificationMessage = this._playerDeinterlace + Strings.DoubleDot + status;
                            e.Handled = true;
                            break;
                        }
                    case Key.R:
                        this.RecallPlay_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    // Volume moves in steps of 5 per press. The range check happens here, before
                    // the step.
                    case Key.Add:
                        if (this.VolumePlayer <= this.MaxVolume)
                        {
                            this.VolumePlayer += 5;
                        }

                        e.Handled = true;
                        break;
                    case Key.Subtract:
                        if (this.VolumePlayer >= 0)
                        {
                            this.VolumePlayer -= 5;
                        }

                        e.Handled = true;
                        break;
                    // Leaves fullscreen first, then stops playback.
                    case Key.S:
                        if (this._screenState == (int)MainWindow.ContentStateKind.Fullscreen)
                        {
                            this.ToggleFullscreen();
                        }

                        this.StopButton_Click(sender, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.F:
                        this.ToggleFullscreen();
                        e.Handled = true;
                        break;
                    case Key.M:
                        this.ToggleMute_Click(sender, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.P:
                        this.AlwaysTopIcon_Click(sender, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.L:
                        this.ClickTogglePlaylist();
                        e.Handled = true;
                        break;
                    // X sets the shared zoom value back to 0, so later Z or Ctrl+Z presses step
                    // from there.
                    case Key.X:
                        if (this._player.IsMediaLoaded)
                        {
                            this._videoZoom = 0;
                            this._player.VideoZoom = this._videoZoom;
                            this.NotificationMessage =
                                this._playerVideoZoom + Strings.DoubleDot + '⊖' + Strings.Number1;
                        }

                        e.Handled = true;
                        break;
                    case Key.Z:
                        if (this._player.IsMediaLoaded)
                        {
                            this._videoZoom += 0.01;
                            this._player.VideoZoom = this._videoZoom;
                            this.NotificationMessage =
                                this._playerVideoZoom + Strings.DoubleDot + @$"⊕ {this._videoZoom:F2}";
                        }

                        e.Handled = true;
                        break;
                    // Keys 1 to 8 raise or lower contrast, brightness, saturation and hue by 1.
                    // The config receives the value read back from the player, not the result of
                    // the local arithmetic.
                    case Key.D1:
                        if (this._player.IsMediaLoaded)
                        {
                            this._player.Contrast += 1;
                            MainWindow.ConfigMng.Instance.Contrast = this._player.Contrast;
                            this.NotificationMessage =
                                this._equalizerContrastString + Strings.Slash + @$"⊕ {MainWindow.ConfigMng.Instance.Contrast}";
                        }

                        e.Handled = true;
                        break;
                    case Key.D2:
                        if (this._player.IsMediaLoaded)
                        {
                            this._player.Contrast -= 1;
                            MainWindow.ConfigMng.Instance.Contrast = this._player.Contrast;
                            this.NotificationMessage =
                                this._equalizerContrastString + Strings.Slash + @$"⊖ {MainWindow.ConfigMng.Instance.Contrast}";
                        }

                        e.Handled = true;
                        break;
                    case Key.D3:
                        if (this._player.IsMediaLoaded)
                        {
                            this._player.Brightness += 1;
                            MainWindow.ConfigMng.Instance.Brightness = this._player.Brightness;

                            this.NotificationMessage =
                                this._equalizerBrightnessString + Strings.Slash + @$"⊕ {MainWindow.ConfigMng.Instance.Brightness}";
                        }

                        e.Handled = true;
                        break;
                    case Key.D4:
                        if (this._player.IsMediaLoaded)
                        {
                            this._player.Brightness -= 1;
                            MainWindow.ConfigMng.Instance.Brightness = this._player.Brightness;

                            this.NotificationMessage =
                                this._equalizerBrightnessString + Strings.Slash + @$"⊖ {MainWindow.ConfigMng.Instance.Brightness}";
                        }

                        e.Handled = true;
                        break;
                    case Key.D5:
                        if (this._player.IsMediaLoaded)
                        {
                            this._player.Saturation += 1;
                            MainWindow.ConfigMng.Instance.Saturation = this._player.Saturation;
                            this.NotificationMessage =
                                this._equalizerSaturationString + Strings.Slash + @$"⊕ {MainWindow.ConfigMng.Instance.Saturation}";
                        }

                        e.Handled = true;
                        break;
                    case Key.D6:
                        if (this._player.IsMediaLoaded)
                        {
                            this._player.Saturation -= 1;
                            MainWindow.ConfigMng.Instance.Saturation = this._player.Saturation;
                            this.NotificationMessage =
                                this._equalizerSaturationString + Strings.Slash + @$"⊖ {MainWindow.ConfigMng.Instance.Saturation}";
                        }

                        e.Handled = true;
                        break;
                    case Key.D7:
                        if (this._player.IsMediaLoaded)
                        {
                            this._player.Hue += 1;
                            MainWindow.ConfigMng.Instance.Hue = this._player.Hue;
                            this.NotificationMessage =
                                this._equalizerHueString + Strings.Slash + @$"⊕ {MainWindow.ConfigMng.Instance.Hue}";
                        }

                        e.Handled = true;
                        break;
                    case Key.D8:
                        if (this._player.IsMediaLoaded)
                        {
                            this._player.Hue -= 1;
                            MainWindow.ConfigMng.Instance.Hue = this._player.Hue;
                            this.NotificationMessage =
                                this._equalizerHueString + Strings.Slash + @$"⊖ {MainWindow.ConfigMng.Instance.Hue}";
                        }

                        e.Handled = true;
                        break;
                    // Key 9 resets all four equalizer values to 0 in both the player and the
                    // config. It checks only that the player exists, so it also works with no
                    // media loaded.
                    case Key.D9:
                        if (this._player != null)
                        {
                            this._player.Contrast = 0;
                            MainWindow.ConfigMng.Instance.Contrast = 0;

                            this._player.Brightness = 0;
                            MainWindow.ConfigMng.Instance.Brightness = 0;

                            this._player.Saturation = 0;
                            MainWindow.ConfigMng.Instance.Saturation = 0;

                            this._player.Hue = 0;
                            MainWindow.ConfigMng.Instance.Hue = 0;

                            this.NotificationMessage = this._playerResetVideoFiltersString;
                        }

                        e.Handled = true;
                        break;
                    case Key.I:
                        this.FileStreamInfo_Click(null, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    // Without Ctrl, Up/PageUp and Down/PageDown step through the list.
                    case Key.PageUp:
                    case Key.Up:
                        this.PreviousCurrent(false);
                        e.Handled = true;
                        break;
                    case Key.PageDown:
                    case Key.Down:
                        this.MoveCurrent(false);
                        e.Handled = true;
                        break;
                    // Right and Left seek by 5. The second argument is false for forward and true
                    // for backward.
                    case Key.Right:
                        // Handled is set before the await. After the first await the routed event
                        // has already finished its route, so setting it later would have no
                        // effect.
                        e.Handled = true;
                        if (this._player.IsMediaLoaded)
                        {
                            await this._player.SeekAsync(5, false);
                            this.NotificationMessage = this._playerJumpForwardString;
                        }

                        break;
                    case Key.Left:
                        e.Handled = true;
                        if (this._player.IsMediaLoaded)
                        {
                            await this._player.SeekAsync(5, true);
                            this.NotificationMessage = this._playerJumpBackwardString;
                        }

                        break;
                    case Key.Back:
                        this.BackCategory_Click(sender, new RoutedEventArgs());
                        e.Handled = true;
                        break;
                    case Key.T:
                        // IsCaptureInProgress stops a second T press from starting an overlapping
                        // snapshot. The finally block clears the flag even when the capture
                        // throws.
                        if (!this.IsCaptureInProgress)
                        {
                            if (this._player.IsMediaLoaded)
                            {
                                this.IsCaptureInProgress = true;
                                try
                                {
                                    // When no snapshot folder is configured, a default under the
                                    // user's Personal folder is stored in the config, so later
                                    // captures reuse it.
                                    if (MainWindow.ConfigMng.Instance.SnapshotsLocation.IsNullOrEmpty())
                                    {
                                        MainWindow.ConfigMng.Instance.SnapshotsLocation =
                                            Path.Combine(
                                                Environment.GetFolderPath(Environment.SpecialFolder.Personal), Strings.Snapshot, Strings.Snapshot);
                                    }

                                    this._player.TakeSnapshot(
                                        MainWindow.ConfigMng.Instance.SnapshotsLocation.GetCaptureFilePath(Strings.CaptureMedia, Strings.Png));
                                    this.NotificationMessage = LanguageManager.GetLanguageValue("CaptureSuccessNotify");
                                }
                                catch (Exception ex)
                                {
                                    // The exception is handed to ErrorNotifier so that the message
                                    // is built and shown through the UI dispatcher.
                                    var notifier = new ErrorNotifier { Player = this, Error = ex };
                                    DispatcherHelper.InvokeOnUI(notifier.ShowCaptureError);
                                }
                                finally
                                {
                                    this.IsCaptureInProgress = false;
                                }
                            }
                        }

                        e.Handled = true;
                        break;
                    // Slash resets the subtitle delay to 0.
                    case Key.OemQuestion:
                        if (this._player.IsMediaLoaded && this._player.IsAddedSub)
                        {
                            this._player.SubDelay = 0;
                            this.NotificationMessage = LanguageManager.GetLanguageValue(Strings.SubtitleDelayBack);
                        }

                        e.Handled = true;
                        break;
                    // Without Ctrl, Period and Comma set SubSeek to 1 or -1 instead of changing
                    // the delay.
                    case Key.OemPeriod:
                        if (this._player.IsMediaLoaded && this._player.IsAddedSub)
                        {
                            this._player.SubSeek = 1;
                            this.NotificationMessage = LanguageManager.GetLanguageValue(Strings.SubtitleAdvance);
                        }

                        e.Handled = true;
                        break;
                    case Key.OemComma:
                        if (this._player.IsMediaLoaded && this._player.IsAddedSub)
                        {
                            this._player.SubSeek = -1;
                            this.NotificationMessage = LanguageManager.GetLanguageValue(Strings.SubtitleReturn);
                        }

                        e.Handled = true;
                        break;
                }
            }
        }

        /// <summary>
        /// An async void method: it returns to the caller at the first await, and the caller cannot
        /// observe its exceptions. Steps run in a fixed order: cancel the logo load, normalise the
        /// key, clear the search, check the PIN, cancel the previous category load, create new
        /// tokens, show the wait page, then load.
        /// </summary>
        public async void ProcessCurrentVodAsync(string categoryId, int pageNumber, string categoryName)
        {
            var context = new VodCategoryLoadContext { Player = this, Key = categoryId, PageNumber = pageNumber };

            // Only a source that has not already been cancelled is cancelled. The 100 ms delay
            // comes before the field is cleared.
            if (this._logoCancelToken is { IsCancellationRequested: false })
            {
                this._logoCancelToken.Cancel(false);
                await Task.Delay(100);
                this._logoCancelToken = null;
            }

            // A null or empty category id becomes the all-categories key, which also brings it
            // under the PIN check below.
            if (context.Key.IsNullOrEmpty())
            {
                context.Key = Strings.AllCategoriesKey;
            }

            // Clears the current search text, so the new category is not shown filtered by the old
            // filter.
            if (this.FilterText.Any())
            {
                this.SearchBoxClear();
            }

            var pin = MainWindow.ConfigMng.Instance.Pin;
            // A PIN prompt appears when a PIN is set and either all categories were requested or
            // the category name contains any of the adult words, matched case-insensitively. A
            // result of -1 means no word matched.
            if (pin.Any() && (context.Key == Strings.AllCategoriesKey ||
                              categoryName.IndexOfAnyArrayInsensitive(Strings.AdultCategoryWords) != -1))
            {
                var resultPin = await PinDialog.Show(pin, this);
                // Any result other than Yes aborts the load. Only No shows the PIN error; other
                // results return silently.
                if (resultPin != MsgBoxResult.Yes)
                {
                    if (resultPin == MsgBoxResult.No)
                    {
                        this.NotificationMessage = this._playerPinErrorMessage;
                    }

                    return;
                }
            }

            if (!categoryName.IsNullOrEmpty())
            {
                this.NotificationMessage = this._playerCategoryString + Strings.DoubleDot + categoryName;
            }

            // The previous category load is cancelled the same way as the logo load.
            if (this._magCancelToken is { IsCancellationRequested: false })
            {
                this._magCancelToken.Cancel(false);
                await Task.Delay(100);
                this._magCancelToken = null;
            }

            // New sources are created on every call. The logo source is replaced even when none
            // was running.
            this._magCancelToken = new CancellationTokenSource();
            this._logoCancelToken = new CancellationTokenSource();

            // The wait page's cancel button is routed to the context, so cancellation goes through
            // the context.
            context.PleaseWait = new PleaseWait();
            context.PleaseWait.CancelClick += context.OnCancelClick;

            this.AddPage(context.PleaseWait);
            // The old entries are cleared before loading starts, so entries from two categories
            // never mix.
            this._vodCollectionEntry.Clear();
            // The token passed to Task.Run only prevents the task from starting if it is already
            // cancelled. It does not stop LoadAndRefreshAsync once it is running.
            await Task.Run(() => context.LoadAndRefreshAsync(), this._magCancelToken.Token);
        }

        /// <summary>
        /// Holds a page and an exception together, so the error message can be built later on the
        /// UI thread.
        /// </summary>
        private sealed class ErrorNotifier
        {
            public LocalPlayer Player;

            public Exception Error;

            /// <summary>
            /// The message is the localised capture-error text, then the separator, then the
            /// exception's own message.
            /// </summary>
            internal void ShowCaptureError()
            {
                this.Player.NotificationMessage = LanguageManager.GetLanguageValue("CaptureErrorNotify") + Strings.DoubleDot + this.Error.Message;
            }
        }
    }
}

/*
 * Drives the player page's reactions to playback and recording events: it shows notifications,
 * builds track menus, handles playback ending and the two repeat modes, and starts or stops
 * recordings. Most handlers set NotificationMessage and toggle menu availability, and
 * HandlePlaybackStarted turns back on the controls that other paths leave off. Recording start,
 * stop and schedule end share _player, RecSchedule, _recTimer and SchedulerService, and every stop
 * path goes through RecordingStop_Click with a null sender.
 */
using belreren.Language;

namespace belreren.Pages.VideoPlayer;

using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using Controls;
using Controls.Epg;
using Config;
using Extensions;
using libthemes;
using libthemes.Controls;
using libthemes.Interactivity;
using Events;
using libmpv.Extensions;
using libmpv.Player;
using libmpv.Player.AudioDevice;
using M3U;
using M3U.Models;
using M3U.Xtream;
using M3U.Xtream.Entities;
using Scheduling;
using System;
using System.IO;
using Helpers;
using static belreren.MainWindow;

/// <summary>
/// Interaction logic for LocalPlayer.xaml
/// </summary>
public partial class LocalPlayer : INotifyPropertyChanged
{
    #region Methods

    /// <summary>
    /// Chooses the fade animation by whether the user info panel is open, then raises the change
    /// notification for NotificationMessage.
    /// </summary>
    private void UpdateNotificationDisplay()
    {
        // An empty message hides the panel and returns early, so no property change is raised in
        // that case.
        if (_notificationMessage.IsNullOrEmpty())
        {
            NotificationPlayerInfo.Opacity = 0;
            return;
        }

        if (IsUserInfoOpen)
        {
            this.GetStoryboardResource<Storyboard>("FadeTransformYRight")
                .Begin(NotificationPlayerInfo);
        }
        else
        {
            this.GetStoryboardResource<Storyboard>("FadeTransformYDown")
                .Begin(NotificationPlayerInfo);
        }

        RaisePropertyChanged(nameof(NotificationMessage));
    }
    
    private void LoadTrackMenus()
    {
        // Clearing first keeps repeated loads from adding duplicate menu items.
        TrackInfoClear();
        var trackDictionary = _player.TrackList;
        
        // Covers both a null and an empty track list.
        if (trackDictionary is not {Count: > 0})
        {
            return;
        }

        // A menu is filled and enabled only when there are at least two tracks of that kind. With
        // a single track, the menu stays as TrackInfoClear left it.
        if (trackDictionary.TryGetValue(MediaType.Video, out var videoTrack) && videoTrack != null && videoTrack.Count > 1)
        {
            var currentVideoTrack = _player.VideoTrack;
            videoTrack.ForEachEnumerable(kvp =>
            {
                var menuItemTrack = new MenuItem
                {
                    Header = kvp.Value
                };
                // The key is the track id and is compared with the player's current track to check
                // the active entry.
                if (kvp.Key == currentVideoTrack)
                {
                    menuItemTrack.IsChecked = true;
                }
                menuItemTrack.Click += VideoTrack_Click;
                VideoTrackMenu.Items.Add(menuItemTrack);
            });

            VideoTrackMenu.IsEnabled = true;
        }

        if (trackDictionary.TryGetValue(MediaType.Audio, out var audioTrack) && audioTrack != null && audioTrack.Count > 1)
        {
            var currentAudioTrack = _player.AudioTrack;
            audioTrack.ForEachEnumerable(kvp =>
            {
                var menuItemTrack = new MenuItem
                {
                    Header = kvp.Value
                };
                if (kvp.Key == currentAudioTrack)
                {
                    menuItemTrack.IsChecked = true;
                }
                menuItemTrack.Click += AudioTrack_Click;
                AudioTrackMenu.Items.Add(menuItemTrack);
            });

            AudioTrackMenu.IsEnabled = true;
        }

        if (trackDictionary.TryGetValue(MediaType.Subtitle, out var subTrack) && subTrack != null && subTrack.Count > 1)
        {
            var currentSubTrack = _player.SubtitleTrack;
            subTrack.ForEachEnumerable(kvp =>
            {
                // Only subtitle items store the track key in Uid. Video and audio items keep only
                // the label in Header.
                var menuItemTrack = new MenuItem
                {
                    Header = kvp.Value,
                    Uid = kvp.Key
                };
                if (kvp.Key == currentSubTrack)
                {
                    menuItemTrack.IsChecked = true;
                }
                menuItemTrack.Click += SubTrack_Click;
                SubTrackMenu.Items.Add(menuItemTrack);
            });

            SubTrackMenu.IsEnabled = true;
        }
    }
    
    /// <summary>
    /// Clears the channel name before resetting, so no stale title stays on screen after the end.
    /// </summary>
    private void HandlePlaybackFinished()
    {
        FullChannelName.Text = string.Empty;
        NotificationMessage = _playbackFinishedString;
        Log.Write("OnPlaybackFinished");
        ResetPlayer();
    }
    
    private void HandleRepeatOne()
    {
        // PlayAsync is not awaited, so the notification is set before playback actually restarts.
        PlayAsync(CurrentEntry);
        NotificationMessage = _repeatOneString;
    }
    
    private void HandleRepeatAll()
    {
        // Subtitle download stays off until HandlePlaybackStarted enables it again.
        ItemSubDownload.IsEnabled = false;
        MoveCurrent(true);
        NotificationMessage = _repeatAllString;
    }

    private void HandlePlaybackStarted()
    {
        ItemSubDownload.IsEnabled = true;
        MenuRecording.IsEnabled = true;
        AspectMenu.IsEnabled = true;
        CropMenu.IsEnabled = true;
        MediaLoadedVisibility = Visibility.Visible;
        
        // The pending EPG item replaces EpgNotification only when one exists. Otherwise the
        // previous value is kept.
        if (_epgItemTemp != null)
        {
            EpgNotification = _epgItemTemp;
        }

        NotificationMessage = _playerPlayingString + "\n" + _player.MediaTitle;
        Log.Write($"Playing: " + _player.MediaTitle + " with url: " + _player.CurrentUrl + " 00:00");
    }
    
    /// <summary>
    /// Routes through the click handler with a null sender, and logs before stopping.
    /// FinishRecording does the same steps in the reverse order.
    /// </summary>
    private void AbortRecording()
    {
        Log.Write("OnStopRecordingEvent");
        RecordingStop_Click(null, new RoutedEventArgs());
    }
    
    private void StartRecording()
    {
        Log.Write("OnStartRecordingEvent");
        // Falls back to a Recordings folder under the Personal folder and saves it back to the
        // config, so later recordings reuse it.
        if (ConfigMng.Instance.RecordingLocation.IsNullOrEmpty())
        {
            ConfigMng.Instance.RecordingLocation = 
                Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal),
                    "BELREREN", "Recordings");
        }

        // With the digital clock shown, both indicators move 40 units lower (95 instead of 55, 160
        // instead of 120).
        if (ConfigMng.Instance.IsDigitalClock)
        {
            RecordingPulse.Margin = new Thickness(0, 95, 30, 0);
            RecRemaining.Margin = new Thickness(0, 160, 30, 0);
        }
        else
        {
            RecordingPulse.Margin = new Thickness(0, 55, 30, 0);
            RecRemaining.Margin = new Thickness(0, 120, 30, 0);
        }
        
        RecStart.IsChecked = true;
        // The capture path uses the prefix "Record" and the extension "ts" under the configured
        // location.
        _player.StartRecording(ConfigMng.Instance.RecordingLocation
            .GetCaptureFilePath("Record", "ts"));
        NotificationMessage = LanguageManager.GetLanguageValue("RecordingStarted");
        
        // A failed brush lookup is swallowed, so recording goes on without the colour change.
        try
        {
            RecPath.Fill = this.GetStoryboardResource<Brush>("CaptureOn");
        }
        catch
        {
            // ignored
        }
        RecordingPulse.IsActive = true;
        var nextItem = SchedulerService.GetNextEntry();
        // The remaining-time text shows only when the schedule has an end and a next entry exists.
        // Otherwise it is hidden and the timer is stopped.
        if (RecSchedule.IsEnd && nextItem != null)
        {
            RecRemaining.Text = nextItem.ToString();
            RecRemaining.Visibility = Visibility.Visible;
        }
        else
        {
            RecRemaining.Text = string.Empty;
            RecRemaining.Visibility = Visibility.Hidden;
            _recTimer.Stop();
        }
    }
    
    private void FinishRecording()
    {
        RecordingStop_Click(null, new RoutedEventArgs());
        Log.Write("OnStopRecordingEvent");
    }

    private void HandleScheduleEnded()
    {
        // Stops the timer, clears all schedules and ends recording only when RecSchedule.IsStart
        // is false.
        if (!RecSchedule.IsStart)
        {
            _recTimer.Stop();
            SchedulerService.ClearSchedules();
            RecordingStop_Click(null, new RoutedEventArgs());
            Log.Write("OnStopRecordingEvent");
        }
    }

    /// <summary>
    /// The event-handler signature lets this be attached to events. It hides the list and gives
    /// focus back to the page.
    /// </summary>
    private void HideShowListAndFocus(object? sender, EventArgs e)
    {
        BorderShowList.Visibility = Visibility.Hidden;
        PlayerPage.Focus();
    }
    
    #endregion
}

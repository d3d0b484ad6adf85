// Stand-in for libmpv's player interface: the members this program calls on its player, written from its callers.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using libmpv.Player.AudioDevice;

namespace libmpv.Player
{
    public interface IMpvPlayer
    {
        event EventHandler MediaLoaded;
        event EventHandler MediaFinished;
        event EventHandler<MpvErrorEventArgs> MediaError;
        event EventHandler MediaPaused;
        event EventHandler MediaResumed;

        MpvApi Api { get; }

        string CurrentUrl { get; }
        string MediaTitle { get; }
        bool IsMediaLoaded { get; }
        bool IsPlaying { get; }
        bool IsPaused { get; }
        bool IsPausedForCache { get; }

        /// <summary>Position and length in seconds.</summary>
        double Position { get; set; }
        double Duration { get; }
        long Width { get; }
        long Height { get; }

        double Volume { get; set; }
        double MaxVolume { get; set; }
        bool IsMuted { get; set; }

        /// <summary>Times the file is played again at its end: 0 none, int.MaxValue forever.</summary>
        int Loop { get; set; }

        string UserAgent { get; set; }
        string HttpProxy { get; set; }
        long NetworkTimeout { get; set; }

        string AudioDevice { get; set; }

        /// <summary>Selected track ids (the keys of <see cref="TrackList"/>); empty when none.</summary>
        string VideoTrack { get; set; }
        string AudioTrack { get; set; }
        string SubtitleTrack { get; set; }
        Dictionary<MediaType, Dictionary<string, string>> TrackList { get; }

        bool IsAddedSub { get; }
        double SubDelay { get; set; }
        long SubFontSize { get; set; }
        long SubPos { get; set; }
        long SubSeek { get; set; }

        string AspectRatio { get; set; }
        string CropVideo { get; set; }
        double VideoZoom { get; set; }
        bool IsDeinterlace { get; set; }
        long Contrast { get; set; }
        long Brightness { get; set; }
        long Saturation { get; set; }
        long Hue { get; set; }

        long OsdFontSize { get; set; }
        string OsdColor { get; set; }
        long OsdBorderSize { get; set; }
        string OsdBorderColor { get; set; }

        bool IsRecording { get; }

        void LoadConfig(string folder);
        void LoadScripts(string folder);
        void Load(string url, string title, bool force);
        void Pause();
        void Resume();
        void Stop();
        void Quit();
        Task SeekAsync(double seconds, bool backward);

        List<AudioDeviceInfo> AudioDeviceList();
        List<TrackInfo> Track(MediaType type);
        void CycleTrack(MediaType type, long id);
        long ChapterTrack(out List<TrackInfo> chapters);

        void AddSubtitle(string path);
        void RemoveSubtitle();

        void StartRecording(string path = null);
        void StopRecording();
        void TakeSnapshot(string path);

        void ShowInfo();
        void ShowText(string text, long duration = 0);
        void ShowText(string text, string tag);
    }
}

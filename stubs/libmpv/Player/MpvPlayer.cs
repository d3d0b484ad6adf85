// Stand-in for libmpv's player: keeps its state and raises its events, no video.
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using libmpv.Player.AudioDevice;

namespace libmpv.Player
{
    public class MpvPlayer : IMpvPlayer
    {
        private readonly Dictionary<MediaType, List<TrackInfo>> _tracks = new Dictionary<MediaType, List<TrackInfo>>
        {
            { MediaType.Video, new List<TrackInfo>() },
            { MediaType.Audio, new List<TrackInfo>() },
            { MediaType.Subtitle, new List<TrackInfo>() }
        };

        private double _position;
        private double _volume = 100;

        public event EventHandler MediaLoaded;
        /// <summary>Nothing plays to its end without media, so this is never raised.</summary>
        public event EventHandler MediaFinished { add { } remove { } }
        public event EventHandler<MpvErrorEventArgs> MediaError;
        public event EventHandler MediaPaused;
        public event EventHandler MediaResumed;

        public MpvApi Api { get; } = new MpvApi();

        /// <summary>Start playing as soon as a file is loaded.</summary>
        public bool AutoPlay { get; set; }
        public KeepOpen KeepOpen { get; set; }

        public string CurrentUrl { get; private set; } = string.Empty;
        public string MediaTitle { get; private set; } = string.Empty;
        public bool IsMediaLoaded { get; private set; }
        public bool IsPlaying { get; private set; }
        public bool IsPaused { get; private set; }
        public bool IsPausedForCache => false;

        public double Position
        {
            get => _position;
            set
            {
                if (!IsMediaLoaded) return;
                _position = Math.Max(0, value);
            }
        }

        /// <summary>Nothing decodes the media, so the length is 0.</summary>
        public double Duration => 0;
        public long Width => 0;
        public long Height => 0;

        public double Volume
        {
            get => _volume;
            set => _volume = Math.Max(0, MaxVolume > 0 ? Math.Min(value, MaxVolume) : value);
        }

        public double MaxVolume { get; set; } = 100;
        public bool IsMuted { get; set; }
        public int Loop { get; set; }

        public string UserAgent { get; set; }
        public string HttpProxy { get; set; }
        public long NetworkTimeout { get; set; }
        public string AudioDevice { get; set; } = "auto";

        public string VideoTrack { get; set; } = string.Empty;
        public string AudioTrack { get; set; } = string.Empty;
        public string SubtitleTrack { get; set; } = string.Empty;

        public Dictionary<MediaType, Dictionary<string, string>> TrackList
        {
            get
            {
                var list = new Dictionary<MediaType, Dictionary<string, string>>();
                foreach (var pair in _tracks)
                {
                    var tracks = new Dictionary<string, string>();
                    foreach (var track in pair.Value)
                    {
                        tracks[track.Id.ToString()] = track.Title;
                    }
                    list[pair.Key] = tracks;
                }
                return list;
            }
        }

        public bool IsAddedSub => _tracks[MediaType.Subtitle].Count > 0;
        public double SubDelay { get; set; }
        public long SubFontSize { get; set; } = 55;
        public long SubPos { get; set; } = 100;
        public long SubSeek { get; set; }

        public string AspectRatio { get; set; }
        public string CropVideo { get; set; }
        public double VideoZoom { get; set; }
        public bool IsDeinterlace { get; set; }
        public long Contrast { get; set; }
        public long Brightness { get; set; }
        public long Saturation { get; set; }
        public long Hue { get; set; }

        public long OsdFontSize { get; set; }
        public string OsdColor { get; set; }
        public long OsdBorderSize { get; set; }
        public string OsdBorderColor { get; set; }

        public bool IsRecording { get; private set; }

        // mpv's configuration and scripts drive the renderer; there is none here.
        public void LoadConfig(string folder)
        {
        }

        public void LoadScripts(string folder)
        {
        }

        /// <summary>Loads a file or stream; unless forced, the url already loaded is kept as it is.</summary>
        public void Load(string url, string title, bool force)
        {
            if (!force && IsMediaLoaded && url == CurrentUrl) return;

            if (string.IsNullOrWhiteSpace(url))
            {
                MediaError?.Invoke(this, new MpvErrorEventArgs("invalid parameter", "No file or url given.", string.Empty, ErrorMode.Api));
                return;
            }

            string localPath = null;
            if (Uri.TryCreate(url, UriKind.Absolute, out var uri) && uri.IsFile) localPath = uri.LocalPath;
            else if (!url.Contains("://")) localPath = url;
            if (localPath != null && !File.Exists(localPath))
            {
                Stop();
                MediaError?.Invoke(this, new MpvErrorEventArgs("loading failed", "Cannot open file: ", url, ErrorMode.Playback));
                return;
            }

            Stop();
            CurrentUrl = url;
            MediaTitle = string.IsNullOrEmpty(title) ? Path.GetFileName(localPath ?? url) : title;
            IsMediaLoaded = true;
            IsPlaying = AutoPlay;
            IsPaused = !AutoPlay;
            MediaLoaded?.Invoke(this, EventArgs.Empty);
        }

        public void Pause()
        {
            if (!IsMediaLoaded) return;
            IsPlaying = false;
            IsPaused = true;
            MediaPaused?.Invoke(this, EventArgs.Empty);
        }

        public void Resume()
        {
            if (!IsMediaLoaded) return;
            IsPlaying = true;
            IsPaused = false;
            MediaResumed?.Invoke(this, EventArgs.Empty);
        }

        public void Stop()
        {
            IsRecording = false;
            IsPlaying = false;
            IsPaused = false;
            IsMediaLoaded = false;
            CurrentUrl = string.Empty;
            MediaTitle = string.Empty;
            _position = 0;
            foreach (var tracks in _tracks.Values)
            {
                tracks.Clear();
            }
            VideoTrack = AudioTrack = SubtitleTrack = string.Empty;
        }

        public void Quit()
        {
            Stop();
        }

        public Task SeekAsync(double seconds, bool backward)
        {
            Position = backward ? Position - seconds : Position + seconds;
            return Task.CompletedTask;
        }

        /// <summary>Without mpv the only output is the system's default one.</summary>
        public List<AudioDeviceInfo> AudioDeviceList()
        {
            return new List<AudioDeviceInfo> { new AudioDeviceInfo("auto", "Autoselect device") };
        }

        public List<TrackInfo> Track(MediaType type)
        {
            return new List<TrackInfo>(_tracks[type]);
        }

        public void CycleTrack(MediaType type, long id)
        {
            var value = id.ToString();
            switch (type)
            {
                case MediaType.Video:
                    VideoTrack = value;
                    break;
                case MediaType.Audio:
                    AudioTrack = value;
                    break;
                default:
                    SubtitleTrack = value;
                    break;
            }
        }

        /// <summary>The chapters of the media, and the current one's id (-1: none); no media is decoded, so there are none.</summary>
        public long ChapterTrack(out List<TrackInfo> chapters)
        {
            chapters = new List<TrackInfo>();
            return -1;
        }

        /// <summary>Adds an external subtitle file as a subtitle track and selects it.</summary>
        public void AddSubtitle(string path)
        {
            if (!IsMediaLoaded || string.IsNullOrEmpty(path)) return;
            var subtitles = _tracks[MediaType.Subtitle];
            long id = 1;
            foreach (var track in subtitles)
            {
                id = Math.Max(id, track.Id + 1);
            }
            subtitles.Add(new TrackInfo(id, Path.GetFileName(path), string.Empty));
            SubtitleTrack = id.ToString();
        }

        /// <summary>Removes the selected subtitle track.</summary>
        public void RemoveSubtitle()
        {
            _tracks[MediaType.Subtitle].RemoveAll(x => x.Id.ToString() == SubtitleTrack);
            SubtitleTrack = string.Empty;
        }

        /// <summary>Starts recording the stream (no file is written).</summary>
        public void StartRecording(string path = null)
        {
            if (IsMediaLoaded) IsRecording = true;
        }

        public void StopRecording()
        {
            IsRecording = false;
        }

        // The snapshot and the on-screen display are the renderer's; there is none here.
        public void TakeSnapshot(string path)
        {
        }

        public void ShowInfo()
        {
        }

        public void ShowText(string text, long duration = 0)
        {
        }

        public void ShowText(string text, string tag)
        {
        }
    }
}

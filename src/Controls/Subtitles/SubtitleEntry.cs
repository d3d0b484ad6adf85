/*
 * Wraps a Subtitle record for binding, exposing its name, language, rating and release as text,
 * and a command that downloads the file into the configured subtitle folder. Download reports
 * progress through DownloadState and then passes the resulting path to DownloadCompleted
 * subscribers.
 */
using System;
using libmpv.OSDB.Models;

namespace belreren.Controls.Subtitles
{
	public class SubtitleEntry : Notify.NotifyPropertyBase
	{
		public event EventHandler<string> DownloadCompleted;

		private readonly Subtitle _subtitle;

		public SubtitleEntry(Subtitle subtitle)
		{
			_subtitle = subtitle;
		}

		public string Name => _subtitle.SubFileName;
		public string Language => _subtitle.LanguageName;
		public string Rating => _subtitle.SubRating;
		public string Release => _subtitle.MovieReleaseName;

		private string _downloadState;

		public string DownloadState
		{
			get => _downloadState;
			set
			{
				_downloadState = value;
				OnPropertyRaised(nameof(DownloadState));
			}
		}

		public Classes.IRelayCommand DownloadCommand
		{
			get
			{
				// Each read builds a new RelayCommand bound to Download.
				return new Classes.RelayCommand(Download);
			}
		}

		public async void Download()
		{
			// The folder is read at call time, so a changed setting applies to the next download.
			var location = MainWindow.ConfigMng.Instance.SubtitleLocation;
			DownloadState = "Downloading";

			var downloadedPath =
				await _subtitle.DownloadAsync(location, libmpv.Extensions.StringExtensions.Empty);

			// A null path from DownloadAsync is treated as failure and is still passed on to
			// subscribers.
			DownloadState = downloadedPath != null ? "Downloaded" : "Failed";

			DownloadCompleted?.Invoke(this, downloadedPath);
		}

		public Subtitle Subtitle => _subtitle;
	}
}

using System;
using libmpv.OSDB.Models;

namespace belreren.Controls.Subtitles
{
	public class SubtitleEntry : Notify.NotifyPropertyBase
	{
		public event EventHandler<string> DownloadCompleteAction;

		private readonly Subtitle _subtitles;

		public SubtitleEntry(Subtitle subtitles)
		{
			_subtitles = subtitles;
		}

		public string Name => _subtitles.SubFileName;
		public string Language => _subtitles.LanguageName;
		public string Rating => _subtitles.SubRating;
		public string Release => _subtitles.MovieReleaseName;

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
				return new Classes.RelayCommand(Download);
			}
		}

		public async void Download()
		{
			var location = MainWindow.ConfigMng.Instance.SubtitleLocation;
			DownloadState = "Downloading";

			var downloadedPath =
				await _subtitles.DownloadAsync(location, libmpv.Extensions.StringExtensions.Empty);

			DownloadState = downloadedPath != null ? "Downloaded" : "Failed";

			DownloadCompleteAction?.Invoke(this, downloadedPath);
		}

		public Subtitle Subtitle => _subtitles;
	}
}

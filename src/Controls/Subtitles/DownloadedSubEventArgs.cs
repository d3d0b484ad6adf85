/*
 * Routed event arguments that carry the path of a downloaded subtitle file.
 */
using System.Windows;

namespace belreren.Controls.Subtitles
{
	public class DownloadedSubEventArgs : RoutedEventArgs
	{
		public DownloadedSubEventArgs(RoutedEvent routedEvent, string filePath) : base(routedEvent)
		{
			FilePath = filePath;
		}

		public string FilePath { get; private set; }
	}
}

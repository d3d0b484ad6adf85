/*
 * Delegate signature for handlers that receive the sender and a DownloadedSubEventArgs.
 */
namespace belreren.Controls.Subtitles;

public delegate void DownloadedSubEventHandler(object sender, DownloadedSubEventArgs e);

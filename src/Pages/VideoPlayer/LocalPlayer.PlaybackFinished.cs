/*
 * Handles the end of playback and loads channel logos for the local player page. When playback
 * finishes, the UI is cleared and the player is reset unless a URL is being opened. The repeat
 * mode then decides, after a half-second pause, whether the same entry replays or the player moves
 * on. Logo loading picks one loader by URL type and runs it on the UI dispatcher at background
 * priority.
 */
using System;
using System.ComponentModel;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Windows.Threading;
using libmpv.Extensions;
using belreren.Helpers;
using belreren.M3U;

namespace belreren.Pages.VideoPlayer
{
    public partial class LocalPlayer : Page, INotifyPropertyChanged
    {
        private async void OnPlaybackFinished(object sender, EventArgs e)
        {
            // The reset is skipped while a URL is being opened, but the repeat handling below
            // still runs in either case.
            if (!IsOpeningUrl)
            {
                _positionUpdate?.Stop();

                // Update the UI
                await DispatcherHelper.RunAsyncOnUI(() =>
                {
                    FullChannelName.Text = StringExtensions.Empty;
                    NotificationMessage = _playbackFinishedString;
                    MainWindow.Log.Write(nameof(OnPlaybackFinished));
                    ResetPlayer();
                });
            }

            // Any other repeat mode leaves the player stopped after the reset.
            switch (RepeatMode)
            {
                case RepeatModeKind.RepeatOne:
                    // Without a current entry there is nothing to replay, so the handler ends
                    // here.
                    if (CurrentEntry == null) return;

                    await Task.Delay(TimeSpan.FromMilliseconds(500));
                    await DispatcherHelper.RunAsyncOnUI(() =>
                    {
                        PlayAsync(CurrentEntry);
                        NotificationMessage = _repeatOneString;
                    });
                    break;
                case RepeatModeKind.RepeatAll:
                    await Task.Delay(TimeSpan.FromMilliseconds(500));
                    await DispatcherHelper.RunAsyncOnUI(() =>
                    {
                        ItemSubDownload.IsEnabled = false;
                        MoveCurrent(true);
                        NotificationMessage = _repeatAllString;
                    });
                    break;
            }
        }

        public async Task SetImageUrlSource(CancellationToken cancelToken,
            UrlTypeEnum urlType = UrlTypeEnum.Undefined)
        {
            // The loaders hold this page and the caller's token, so cancelling that token reaches
            // whichever loader runs.
            var loaders = new LogoLoaders { Player = this, CancelToken = cancelToken };
            try
            {
                switch (urlType)
                {
                    case UrlTypeEnum.Live:
                        {
                            // The loader is started on the UI thread at Background priority, and
                            // the task it returns is then awaited.
                            await DispatcherHelper.InvokeSynchronouslyOnUI<Task>(
                                loaders.LoadLiveLogosAsync, DispatcherPriority.Background);
                            break;
                        }
                    case UrlTypeEnum.Vod:
                        {
                            await DispatcherHelper.InvokeSynchronouslyOnUI<Task>(
                                loaders.LoadVodLogosAsync, DispatcherPriority.Background);
                            break;
                        }
                    case UrlTypeEnum.Series:
                        {
                            await DispatcherHelper.InvokeSynchronouslyOnUI<Task>(
                                loaders.LoadSeriesLogosAsync, DispatcherPriority.Background);
                            break;
                        }
                    default:
                        {
                            // For any other URL type no logos load, and the stored logo token is
                            // disposed and cleared.
                            _logoCancelToken?.Dispose();
                            _logoCancelToken = null;
                            break;
                        }
                }
            }
            catch
            {
            }
        }
    }
}

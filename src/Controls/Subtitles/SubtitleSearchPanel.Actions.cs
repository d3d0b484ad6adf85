/*
 * Searches for subtitles matching a query or video path, fills SubtitleList with the results and
 * reports progress or errors through StatusText. SearchCurrentSubs drives the flow: it clears the
 * old results, awaits GetSubtitleResults (which queries OsdbClient and wraps each Subtitle in a
 * SubtitleEntry), then adds the entries on the UI thread. Each entry's DownloadCompleted is hooked
 * to OnDownloadComplete, which re-raises it as the panel's DownloadFinished routed event.
 * Cancelling unhooks every entry before raising CancelSubDownloaderClick and emptying the list.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Microsoft.Win32;
using belreren.Classes;
using belreren.Controls.Subtitles;
using belreren.Helpers;
using belreren.Language;
using libmpv.Collections;
using libmpv.Extensions;
using libmpv.OSDB;
using libmpv.OSDB.Models;

namespace Player.Ui
{
    public sealed partial class SubtitleSearchPanel
    {
        /// <summary>
        /// Async void, so no caller can observe its completion. Any exception from the search ends
        /// up in the catch, and its message is shown as the status.
        /// </summary>
        private async void SearchCurrentSubs(string filePath)
        {
            try
            {
                StatusText = LanguageManager.GetLanguageValue("Searching for subtitles...");
                // Dispatched to the UI thread because SearchAsync starts this method through
                // Task.Run, on a thread-pool thread.
                DispatcherHelper.InvokeOnUI(ClearSubSearch);

                var subResults = await GetSubtitleResults(filePath);
                if (subResults == null)
                {
                    StatusText = LanguageManager.GetLanguageValue("Error getting subtitles");
                    return;
                }
                if (subResults.Count == 0)
                {
                    StatusText = LanguageManager.GetLanguageValue("No subtitles found");
                    return;
                }

                await DispatcherHelper.RunAsyncOnUI(() =>
                {
                    foreach (var subResult in subResults)
                    {
                        SubtitleList.Add(subResult);
                    }
                });


                // The count is checked again after the UI-thread add, so the status only clears
                // when entries actually landed in the bound list.
                StatusText = SubtitleList.Count > 0 ? string.Empty : LanguageManager.GetLanguageValue("No subtitles found");
            }
            catch (Exception ex)
            {
                StatusText = ex.Message;
            }
        }

        private void ClearSubSearch()
        {
            SubtitleList.Clear();
        }

        /// <summary>
        /// Returns one SubtitleEntry per Subtitle that the client found, each already wired to
        /// OnDownloadComplete.
        /// </summary>
        private async Task<List<SubtitleEntry>> GetSubtitleResults(string videoFilePathOrUrl)
        {
            var subEntries = new List<SubtitleEntry>();
            // A null SelectedLanguage or a code of "AAA" is treated like no selection, and the
            // code is replaced with StringExtensions.Empty.
            var languageCode = SelectedLanguage?.Code;
            if (StringExtensions.IsNullOrEmpty(languageCode) || languageCode == "AAA")
            {
                languageCode = StringExtensions.Empty;
            }

            IList<Subtitle> subtitles;
            // The client is disposed as soon as the search finishes. The returned subtitles are
            // wrapped only after that.
            using (var osdb = new OsdbClient())
            {
                osdb.SubtitleFolder = belreren.MainWindow.ConfigMng.Instance.SubtitleLocation;
                subtitles = await osdb.SearchSubtitlesFromQueryAsync(languageCode, videoFilePathOrUrl);
            }

            subtitles.ForEachEnumerable(sub =>
            {
                var subResult = new SubtitleEntry(sub);
                subResult.DownloadCompleted += OnDownloadComplete;
                subEntries.Add(subResult);
            });

            return subEntries;
        }

        private void LanguagesComboBox_OnPreviewTextInput(object sender, TextCompositionEventArgs e)
        {
            if (sender is ComboBox comboBox)
            {
                comboBox.IsDropDownOpen = true;
            }
        }

        /// <summary>
        /// Carries the downloaded file path out of the control as a bubbling routed event.
        /// </summary>
        private void OnDownloadComplete(object sender, string filePath)
        {
            RaiseEvent(new DownloadedSubEventArgs(DownloadFinishedEvent, filePath));
        }

        private void CancelSubDownloader_Clicked(object sender, RoutedEventArgs e)
        {
            // Handlers are removed before the list is cleared, so that discarded entries no longer
            // raise DownloadFinished.
            SubtitleList.ForEachEnumerable(RemoveDownloadHandler);
            RaiseEvent(new RoutedEventArgs(CancelSubDownloaderClickEvent, this));
            SubtitleList.Clear();
        }

        private void RemoveDownloadHandler(SubtitleEntry sub)
        {
            sub.DownloadCompleted -= OnDownloadComplete;
        }
    }
}

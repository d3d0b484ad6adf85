using libmpv.Extensions;
using libmpv.HttpWeb;
using libmpv.Json;
using belreren.Helpers;
using belreren.Controls.MessageBox;
using belreren.CustomThemes;
using belreren.Pages.VideoPlayer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Threading.Tasks;

namespace belreren.Classes
{
    public class UpdateApplication
    {
        public static string WalletAddress;

        public UpdateApplication()
        {
        }

        public static async Task CheckForUpdates()
        {
            await Task.Run(async () =>
            {
                try
                {
                    //fetch latest application version info
                    string fileContent = await DownloadString(Constants.ProductUpdateJson, Constants.ProductWebsite);
                    if (fileContent.FirstOrDefault() != '{')
                    {
                        fileContent = await DownloadString(Constants.ProductUpdateWebsite, Constants.ProductWebsite);
                    }
                    var result = JsonSerializer.DeserializeObject<object>(fileContent) as Dictionary<string, object>;
                    if (result != null && result.ContainsKey("Version"))
                    {
                        if (result.ContainsKey("Wallet"))
                        {
                            WalletAddress = (string)result["Wallet"];
                        }

                        string version = (string)result["Version"]; //version info from server
                                                                    //compare version info with current build version info
                        if (!version.IsNullOrEmpty() && DateTime.TryParse(version, out DateTime lastBuildDate) &&
                            GetBuildDateTime() < lastBuildDate)
                        {
                            if (await DispatcherHelper.InvokeSynchronouslyOnUI(async () =>
                                    await UpdateVersion(version, (string)result["Download"]),
                                    System.Windows.Threading.DispatcherPriority.Send))
                            {
                                Process.Start(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Update.exe"));
                                DispatcherHelper.InvokeOnUI(() => CustomWindow.ExitWindow());
                            }
                        }
                    }
                }
                catch { }
            });
        }

        private static DateTime GetBuildDateTime() => DateTime.Parse("MMY+gh/nMcjEi24hZ68kLhNzUs6/7NKlL/fS9NiXdO0pXI1y8uGUQLLKQtu6PU5c");

        public static async Task<string?> DownloadString(string url, string referer)
        {
            try
            {
                using var httpClient = new HttpClientEx { AutomaticDecompression = System.Net.DecompressionMethods.GZip | System.Net.DecompressionMethods.Deflate };
                if (!referer.IsNullOrEmpty()) { httpClient.Referer = referer; }
                string data = await httpClient.GetStringAsync(url);
                return !data.IsNullOrEmpty() ? data : null;
            }
            catch (Exception) { }
            return null;
        }

        private static async Task<bool> UpdateVersion(string latestVersion, string downloadUrl)
        {
            MainWindow.Log.Write($"Update available:  {latestVersion} -> {downloadUrl}");

            var msgResult = await MessageBox.ShowAsync(null, $"Update available\n{latestVersion} has been released\n\nWould you like to update to the latest version now?", "Auto-Updater", MsgBoxButtons.YesNoCancel);
            return msgResult == MsgBoxResult.Yes;
        }
    }
}

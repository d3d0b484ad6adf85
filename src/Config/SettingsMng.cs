using libmpv.Extensions;
using libmpv.Json;
using belreren.Classes;
using System;
using System.Collections.Generic;
using System.IO;

namespace belreren.Config
{
    public class SettingsMng
    {
        private readonly string _myDocumentsDir;

        public SettingsMng()
        {
            SettingsPath = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.ConfigLocationFile);
            _myDocumentsDir = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            LocalDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData), Constants.ProductName);

            try
            { //read settings location from config file
                if (File.Exists(SettingsPath))
                {
                    using var fs = FileExtensions.OpenRead(SettingsPath);
                    var result = JsonSerializer.DeserializeObject<ConfigItem>(fs);
                    if (result != null && result.Location.Any())
                    {
                        RoamingDir = result.Location.Replace("%TEMP%", Path.GetTempPath());
                    }
                }
            }
            catch { RoamingDir = StringExtensions.Empty; }

            if (RoamingDir.IsNullOrEmpty())
            { //create the config folder if it doesn't exist
                RoamingDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.ProductName);
                WriteSettings(RoamingDir);
            }
        }

        public SettingsItem Instance { get; private set; }
        public string RoamingDir { get; set; }
        public string LocalDir { get; private set; }
        public string SettingsPath { get; private set; }

        public void LoadConfig()
        {
            if (RoamingDir.Any())
            {
                var settingsPath = Path.Combine(RoamingDir, Constants.ConfigName);
                if (File.Exists(settingsPath))
                {
                    try
                    {
                        //get last used settings
                        using var fs = FileExtensions.OpenRead(settingsPath);
                        Instance = JsonSerializer.DeserializeObject<SettingsItem>(fs);
                        if (Instance != null && Instance.Theme.Any())
                        {
                            if (Instance.Width <= 320) { Instance.Width = 750; }
                            if (Instance.Height <= 180) { Instance.Height = 450; }
                            if (Instance.BackgroundImage.IsNullOrEmpty())
                            {
                                Instance.IsBackgroundImage = false;
                            }
                            else
                            {
                                if (!File.Exists(Instance.BackgroundImage))
                                {
                                    Instance.BackgroundImage = string.Empty;
                                    Instance.IsBackgroundImage = false;
                                }
                            }
                            if (Instance.Language.IsNullOrEmpty()) { Instance.Language = "English"; }
                            if (Instance.AccountSize < 70) { Instance.AccountSize = 135; }
                            if (Instance.NetworkTimeout <= 0) { Instance.NetworkTimeout = 60; }
                            if (Instance.MaxVolume < 100 || Instance.MaxVolume > 1000) { Instance.MaxVolume = 100; }
                            if (Instance.Volume <= 0 || Instance.Volume > Instance.MaxVolume) { Instance.Volume = 70; }
                            if (Instance.Contrast < -100 || Instance.Contrast > 100) { Instance.Contrast = 0; }
                            if (Instance.Brightness < -100 || Instance.Brightness > 100) { Instance.Brightness = 0; }
                            if (Instance.Saturation < -100 || Instance.Saturation > 100) { Instance.Saturation = 0; }
                            if (Instance.Hue < -100 || Instance.Hue > 100) { Instance.Hue = 0; }
                            if (Instance.PlaylistWidth <= 150) { Instance.PlaylistWidth = 250; }
                            if (Instance.PlayerFontSize < 8) { Instance.PlayerFontSize = 14.667; }
                            if (Instance.LogoSize < 20) { Instance.LogoSize = 30; }
                            if (Instance.PipWidth <= 0) { Instance.PipWidth = 640; }
                            if (Instance.PipHeight <= 0) { Instance.PipHeight = 360; }
                            if (Instance.DigitalClockFontSize < 8) { Instance.DigitalClockFontSize = 26.667; }
                            if (Instance.AudioDevice.IsNullOrEmpty()) { Instance.AudioDevice = string.Empty; }
                            if (Instance.Pin == null) { Instance.Pin = string.Empty; }
                            if (Instance.InfoDuration <= 0) { Instance.InfoDuration = 3000; }

                            //fix save paths
                            Instance.RecordingLocation = Instance.RecordingLocation.IsNullOrEmpty() ? Path.Combine(_myDocumentsDir, Constants.ProductName, "Recordings") : Instance.RecordingLocation.Replace("%TEMP%", Path.GetTempPath());
                            Instance.SnapshotsLocation = Instance.SnapshotsLocation.IsNullOrEmpty() ? Path.Combine(_myDocumentsDir, Constants.ProductName, "Snapshots") : Instance.SnapshotsLocation.Replace("%TEMP%", Path.GetTempPath());
                            Instance.SubtitleLocation = Instance.SubtitleLocation.IsNullOrEmpty() ? Path.Combine(_myDocumentsDir, Constants.ProductName, "Subtitles") : Instance.SubtitleLocation.Replace("%TEMP%", Path.GetTempPath());
                            return;
                        }
                    }
                    catch { }
                }
            }

            Instance = new SettingsItem
            { //could not load the last used settings, so create with default settings
                Theme = "Umber", Width = 750, Height = 450, BackgroundImage = string.Empty, IsBackgroundImage = false, Language = "English",
                IsMaximized = false, IsAlwaysOnTop = false, AutoUpdate = true, IsLogging = false, SortType = 0, AccountSize = 135, AccountView = false,
                IsLogo = false, LogoSize = 30, IsOsd = true, AutohidePlaylist = true, Volume = 70, MaxVolume = 130, Contrast = 0, Brightness = 0, Saturation = 0, Hue = 0,
                RepeatMode = 0, IsDigitalClock = false, DigitalClockFontSize = 26.667, DigitalClockAlignment = 0, PipWidth = 640, PipHeight = 360, PipTop = 0, PipLeft = 0,
                PlaylistWidth = 250, PlayerFontSize = 14.667, AudioDevice = string.Empty, NetworkTimeout = 60,
                RecordingLocation = Path.Combine(_myDocumentsDir, Constants.ProductName, "Recordings"), SnapshotsLocation = Path.Combine(_myDocumentsDir, Constants.ProductName, "Snapshots"), SubtitleLocation = Path.Combine(_myDocumentsDir, Constants.ProductName, "Subtitles"), Pin = string.Empty, InfoDuration = 3000
            };
            SaveConfig();
        }

        public void WriteSettings(string configLocation)
        {
            if (SettingsPath.IsNullOrEmpty()) { return; }
            try
            {
                using var fs = FileExtensions.OpenCreate(SettingsPath);
                var result = new Dictionary<string, object>
                {
                    { "Location", configLocation }
                };
                JsonSerializer.SerializeObject(fs, result);
            }
            catch { }
        }

        public void SaveConfig()
        {
            if (Instance == null) { return; } //config was not valid

            if (RoamingDir.IsNullOrEmpty())
            { //roaming app directory will be created if it does not exist
                RoamingDir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Constants.ProductName);
            }
            try
            {
                if (!Directory.Exists(RoamingDir))
                {
                    Directory.CreateDirectory(RoamingDir);
                }
                using var fs = FileExtensions.OpenCreate(Path.Combine(RoamingDir, Constants.ConfigName));
                JsonSerializer.SerializeObject(fs, Instance);
            }
            catch { }
        }
    }
}

using System;
using System.IO;
using belreren.Classes;
using belreren.Config;
using Xunit;

namespace BifElevator.Tests
{
    // SettingsMng reads the user folders from the environment: each test points them at a fresh temporary directory.
    public sealed class SettingsTests : IDisposable
    {
        private readonly string _home = Path.Combine(Path.GetTempPath(), "bif-settings-" + Guid.NewGuid().ToString("N"));
        private readonly string _oldHome = Environment.GetEnvironmentVariable("HOME");
        private readonly string _oldConfig = Environment.GetEnvironmentVariable("XDG_CONFIG_HOME");

        public SettingsTests()
        {
            Directory.CreateDirectory(Path.Combine(_home, "config"));
            Environment.SetEnvironmentVariable("HOME", _home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", Path.Combine(_home, "config"));
        }

        public void Dispose()
        {
            Environment.SetEnvironmentVariable("HOME", _oldHome);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", _oldConfig);
            Directory.Delete(_home, true);
        }

        private string AppData => Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData);

        [Fact]
        public void FirstRunWritesTheLocationFileAndSavesDefaults()
        {
            var mng = new SettingsMng();
            Assert.StartsWith(_home, mng.RoamingDir);
            Assert.Contains(mng.RoamingDir, File.ReadAllText(Path.Combine(AppData, Constants.ConfigLocationFile)));

            mng.LoadConfig();

            Assert.Equal(70, mng.Instance.Volume);
            Assert.Equal("English", mng.Instance.Language);
            Assert.True(File.Exists(Path.Combine(mng.RoamingDir, Constants.ConfigName)));
        }

        [Fact]
        public void OutOfRangeValuesComeBackClamped()
        {
            var mng = new SettingsMng();
            Directory.CreateDirectory(mng.RoamingDir);
            File.WriteAllText(Path.Combine(mng.RoamingDir, Constants.ConfigName),
                "{\"Theme\":\"Dark\",\"Width\":100,\"Volume\":500,\"MaxVolume\":200,\"Contrast\":-300,\"NetworkTimeout\":0,\"PlayerFontSize\":2}");

            mng.LoadConfig();

            Assert.Equal("Dark", mng.Instance.Theme);
            Assert.Equal(750, mng.Instance.Width);
            Assert.Equal(200, mng.Instance.MaxVolume);
            Assert.Equal(70, mng.Instance.Volume);
            Assert.Equal(0, mng.Instance.Contrast);
            Assert.Equal(60, mng.Instance.NetworkTimeout);
            Assert.Equal(14.667, mng.Instance.PlayerFontSize);
            Assert.Equal(3000, mng.Instance.InfoDuration);
        }

        [Fact]
        public void WhatSaveConfigWroteIsWhatLoadConfigReads()
        {
            var mng = new SettingsMng();
            mng.LoadConfig();
            mng.Instance.Theme = "Blue";
            mng.Instance.Volume = 42;
            mng.Instance.Pin = "1234";
            mng.SaveConfig();

            var again = new SettingsMng();
            again.LoadConfig();

            Assert.Equal(mng.RoamingDir, again.RoamingDir);
            Assert.Equal("Blue", again.Instance.Theme);
            Assert.Equal(42, again.Instance.Volume);
            Assert.Equal("1234", again.Instance.Pin);
        }
    }
}

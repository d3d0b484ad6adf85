using System;
using System.Windows;
using System.Windows.Controls;
using libmpv.Extensions;
using libmpv.VistaDialog;
using libthemes.Themes;
using Player.Ui;
using belreren.Language;

namespace belreren.Pages.Other
{
    /// <summary>
    /// Edits MainWindow.ConfigMng.Instance; theme, background image, language and always-on-top apply at once,
    /// the rest when the player or the library reads them. Save writes the settings file.
    /// </summary>
    public partial class SettingsPage : Page
    {
        public SettingsPage()
        {
            InitializeComponent();

            var settings = MainWindow.ConfigMng.Instance;
            DataContext = settings;

            ThemeBox.ItemsSource = Enum.GetNames(typeof(ThemesStyle));
            ThemeBox.SelectedItem = settings.Theme;
            LanguageBox.ItemsSource = LanguageManager.Languages;
            LanguageBox.SelectedItem = settings.Language;
            BackgroundBox.Text = settings.IsBackgroundImage ? settings.BackgroundImage : string.Empty;
            AlwaysOnTopBox.IsChecked = settings.IsAlwaysOnTop;
            PinBox.Password = settings.Pin;

            ThemeBox.SelectionChanged += ThemeBox_SelectionChanged;
            LanguageBox.SelectionChanged += LanguageBox_SelectionChanged;
        }

        /// <summary>The chosen theme's name; setting it chooses and applies that theme.</summary>
        public string ThemeSelectedItem
        {
            get => ThemeBox.SelectedItem as string;
            set => ThemeBox.SelectedItem = value;
        }

        private void ThemeBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var theme = Theme.FromName(ThemeSelectedItem);
            if (theme == null) return;

            MainWindow.ConfigMng.Instance.Theme = theme.Name;
            StyleManager.SetAppTheme(ThemedApplication.Current.Resources, theme);
        }

        private void LanguageBox_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            var language = LanguageBox.SelectedItem as string;
            if (language.IsNullOrEmpty()) return;

            var oldLanguage = MainWindow.ConfigMng.Instance.Language;
            MainWindow.ConfigMng.Instance.Language = language;
            LanguageManager.SetAppLanguage(oldLanguage, language);
        }

        private void BackgroundButton_OnClick(object sender, RoutedEventArgs e)
        {
            var openFileDialog = new VistaOpenFileDialog
            {
                Title = "Select a background image",
                Multiselect = false,
                RestoreDirectory = true,
                Filter = "Images (*.jpg;*.jpeg;*.png;*.bmp;*.gif)|*.jpg;*.jpeg;*.png;*.bmp;*.gif"
            };
            if (!openFileDialog.ShowDialog(MainWindow.Instance).Value) return;

            MainWindow.ConfigMng.Instance.BackgroundImage = openFileDialog.FileName;
            MainWindow.Instance.SetBackgroundImage(openFileDialog.FileName);
            BackgroundBox.Text = openFileDialog.FileName;
        }

        private void BackgroundClear_OnClick(object sender, RoutedEventArgs e)
        {
            MainWindow.ConfigMng.Instance.BackgroundImage = string.Empty;
            MainWindow.Instance.SetBackgroundImage(null);
            BackgroundBox.Text = string.Empty;
        }

        private void AlwaysOnTopBox_OnClick(object sender, RoutedEventArgs e)
        {
            var isOnTop = AlwaysOnTopBox.IsChecked == true;
            MainWindow.ConfigMng.Instance.IsAlwaysOnTop = isOnTop;
            MainWindow.Instance.IsAlwaysOnTop = isOnTop;
        }

        private void SaveButton_OnClick(object sender, RoutedEventArgs e)
        {
            MainWindow.ConfigMng.Instance.Pin = PinBox.Password;
            MainWindow.ConfigMng.SaveConfig();
        }
    }
}

// Stand-in for the libthemes theme library's StyleManager: written from this program's callers.
using System.Windows;
using System.Windows.Media;

namespace libthemes.Themes
{
    public static class StyleManager
    {
        public static void SetAppTheme(ResourceDictionary resources, ThemesStyle style)
        {
            SetAppTheme(resources, Theme.FromName(style.ToString()));
        }

        public static void SetAppTheme(ResourceDictionary resources, Theme theme)
        {
            resources["BackgroundBrush"] = NewBrush(theme.Background);
            resources["SecondaryColor"] = NewBrush(theme.Secondary);
            resources["ButtonBackground"] = NewBrush(theme.Button);
            resources["ButtonMouseOver"] = NewBrush(theme.ButtonOver);
            resources["TransparentColor"] = Brushes.Transparent;
        }

        private static SolidColorBrush NewBrush(Color color)
        {
            SolidColorBrush brush = new SolidColorBrush(color);
            brush.Freeze();
            return brush;
        }
    }
}

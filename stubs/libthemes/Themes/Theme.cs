// Stand-in for the libthemes theme library's Theme: written from this program's callers.
using System;
using System.Windows.Media;

namespace libthemes.Themes
{
    public sealed class Theme
    {
        private static readonly Theme[] All =
        {
            new Theme("Blue", Color.FromRgb(0x1E, 0x2A, 0x3A), Color.FromRgb(0x2D, 0x7D, 0xD2), Color.FromRgb(0x26, 0x37, 0x4D), Color.FromRgb(0x3A, 0x5A, 0x80)),
            new Theme("Dark", Color.FromRgb(0x1E, 0x1E, 0x1E), Color.FromRgb(0x3E, 0x3E, 0x42), Color.FromRgb(0x2D, 0x2D, 0x30), Color.FromRgb(0x50, 0x50, 0x55)),
            new Theme("Umber", Color.FromRgb(0x2B, 0x21, 0x19), Color.FromRgb(0x8A, 0x5A, 0x2B), Color.FromRgb(0x3B, 0x2D, 0x22), Color.FromRgb(0x5C, 0x44, 0x33))
        };

        internal readonly Color Background;
        internal readonly Color Secondary;
        internal readonly Color Button;
        internal readonly Color ButtonOver;

        private Theme(string name, Color background, Color secondary, Color button, Color buttonOver)
        {
            Name = name;
            Background = background;
            Secondary = secondary;
            Button = button;
            ButtonOver = buttonOver;
        }

        public string Name { get; }

        public static Theme FromName(string name)
        {
            foreach (Theme theme in All)
            {
                if (string.Equals(theme.Name, name, StringComparison.OrdinalIgnoreCase))
                    return theme;
            }
            return null;
        }

        public static Theme GetNextTheme(string name)
        {
            int index = Array.IndexOf(All, FromName(name));
            return All[(index + 1) % All.Length];
        }
    }
}

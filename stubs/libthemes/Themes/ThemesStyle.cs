// Stand-in for the libthemes theme library's ThemesStyle: written from this program's callers.
namespace libthemes.Themes
{
    public enum ThemesStyle
    {
        Blue,
        Dark,
        Umber
    }
}

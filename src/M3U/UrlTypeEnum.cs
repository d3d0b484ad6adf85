namespace belreren.M3U;

/// <summary>
/// Source categories a URL can belong to, including clipboard, favorite and an Undefined fallback.
/// </summary>
public enum UrlTypeEnum
{
    Live,
    Vod,
    Series,
    TvArchive,
    Clipboard,
    Favorite,
    Undefined
}

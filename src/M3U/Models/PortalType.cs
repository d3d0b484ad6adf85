namespace belreren.M3U.Models;

/// <summary>
/// How a portal is addressed: by MAC, by user and password, as a plain playlist, or None.
/// </summary>
public enum PortalType
{
    Mac,
    UserPass,
    Playlist,
    None
}

namespace belreren.Classes
{
    public sealed partial class Constants
    {
        /// <summary>User-Agent sent for plain playlists and logos when the account gives none (a VLC player's).</summary>
        public static readonly string VLC_USER_AGENT = "VLC/3.0.20 LibVLC/3.0.20";
    }
}

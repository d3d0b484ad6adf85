namespace belreren.Classes
{
    public sealed class Constants
    {
        public static readonly string TrackInformation = "localhost API ffff";

        #region Global strings

        public static readonly string DataBaseName = "db.txt";

        public static readonly string ConfigName = "config.json";

        public static readonly string ProductName = "BifElevator";

        public static readonly string ConfigLocationFile = "BifElevator.location.json";

        /// <summary>User-Agent sent for plain playlists and logos when the account gives none (a VLC player's).</summary>
        public static readonly string VLC_USER_AGENT = "VLC/3.0.20 LibVLC/3.0.20";

        // The player's aspect ratio with no override (mpv: "-1").
        public static readonly string AspectDefault = "-1";

        #endregion

        #region Playlist groups

        // Category titles the live list filter treats specially: every channel, and channels with no group.
        public static readonly string AllGroupTitle = "All";

        public static readonly string NoneGroupTitle = "None";

        #endregion

        #region Update check

        // The update check (UpdateApplication) asks no server: with no address it finds no version and ends quietly.
        public static readonly string ProductUpdateJson = string.Empty;

        public static readonly string ProductUpdateWebsite = string.Empty;

        public static readonly string ProductWebsite = "https://project.example/";

        #endregion

        #region Extensions

        public static readonly string OfdFormats = "(*.txt, *.json, *.m3u, *.m3u8, *.tpp)|*.txt;*.json;*.m3u;*.m3u8;*.tpp";

        public static readonly string[] DropFormats = { "1080p.mkv", "1080p10.mkv", "1080p-1600.mp4", "1080p-1600.mkv", "1080p-2600.mkv", "1080p-2600.mp4", "1080p.mp4", "1080p10.mp4", "1080p.x264.mp4", "1080p.BluRay.AAC.mp4", "1080p.BluRay.DTS.mkv", "1080p.BluRay.FLAC.mkv", "1080p.BluRay.FLAC.mp4", "1080p.BluRay.mkv", "1080p.BluRay.mp4", "1080p.WEB-DL.DD.mkv", "1080p.WEB-DL.DDP.mkv", "1080p.WEB-DL.DTS.mkv", "1080p.WEB-DL.DD5.1.mkv", "1080p.WEB-DL.DDP5.1.mkv", "1080p.WEB-DL.DTS5.1.mkv", "1080p.WEBDL.AAC2.0.mp4", "1080p.WEBDL.DD5.1.mp4", "1080p.WEBDL.DDP5.1.mp4", "720p.mkv", "720p.mp4", "720p10.mkv", "720p10.mp4", "720p-1600.mkv", "720p-1600.mp4", "720p-2600.mkv", "720p-2600.mp4", "720p.BluRay.AAC.mp4", "720p.BluRay.DTS.mkv", "720p.BluRay.mkv", "720p.BluRay.mp4", "720p.WEB-DL.DD.mkv", "720p.WEB-DL.DDP.mkv", "720p.WEB-DL.DTS.mkv", "720p.WEB-DL.DD5.1.mkv", "720p.WEB-DL.DDP5.1.mkv", "720p.WEB-DL.DTS5.1.mkv", "720p.WEBDL.AAC2.0.mp4", "720p.WEBDL.DD5.1.mp4", "720p.WEBDL.DDP5.1.mp4", "720p10.WEB.AAC.mkv", "720p10.WEBDL.AAC.mkv", "480p.mkv", "480p.x264.mp4", "480p.mp4", "480p.WEB-DL.DD.mkv", "480p.DVD.Rip.DD5.1.mkv", "480p.DVD.Rip.DD5.1.avi", "480p.DVDRip.DD5.1.avi", "240p.mp4", "240p.mkv", "240p.WEB-DL.DD.mkv", "240p.AAC.TV2.mp4" };


        #endregion

    }
}

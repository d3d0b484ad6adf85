namespace belreren.Classes
{
    public sealed partial class Constants
    {
        #region Playlist groups

        // Category titles the live list filter treats specially: every channel, and channels with no group.
        public static readonly string AllGroupTitle = "All";

        public static readonly string NoneGroupTitle = "None";

        #endregion

        // The player's aspect ratio with no override (mpv: "-1").
        public static readonly string AspectDefault = "-1";
    }
}

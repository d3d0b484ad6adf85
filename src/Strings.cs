namespace belreren
{
    public static class Strings
    {
        public static readonly string StartPrefix = "Start: ";

        public static readonly string StopPrefix = "Stop: ";

        public static readonly string None = "None";

        public static readonly string DoubleDot = ": ";

        public static readonly string Slash = " / ";

        public static readonly string CharSecond = "s";

        public static readonly string Number1 = "1";

        public static readonly string PlayerOn = "PlayerOnString";

        public static readonly string PlayerOff = "PlayerOffString";

        public static readonly string Snapshot = "Snapshots";

        public static readonly string CaptureMedia = "Capture";

        public static readonly string Png = "png";

        public static readonly string SubtitleDelayBack = "SubtitleDelayBack";

        public static readonly string SubtitleAdvance = "SubtitleAdvance";

        public static readonly string SubtitleReturn = "SubtitleReturn";

        public static readonly string AllCategoriesKey = "*";

        public static readonly string[] AdultCategoryWords = { "adult", "xxx", "porn", "18+" };
    }
}

namespace belreren.Classes
{
    /// <summary>Default User-Agents of the player page (an account's own User-Agent replaces them).</summary>
    public static class Defaults
    {
        /// <summary>The MAG set-top box's browser User-Agent.</summary>
        public static readonly string StbFingerPrint = "Mozilla/5.0 (QtEmbedded; U; Linux; C) AppleWebKit/533.3 (KHTML, like Gecko) MAG200 stbapp ver: 2 rev: 250 Safari/533.3";

        /// <summary>The User-Agent the video player sends for streams: the box's player sends the same as its browser.</summary>
        public static readonly string PlayerFingerPrint = StbFingerPrint;
    }
}

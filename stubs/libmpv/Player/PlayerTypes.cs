// Stand-in for libmpv's small player types (track kinds, keep-open mode, error kind, track entry), written from the callers.
namespace libmpv.Player
{
    public enum MediaType
    {
        Video,
        Audio,
        Subtitle
    }

    /// <summary>What the player does at the end of a file: No unloads it, Yes keeps it open, paused at its end.</summary>
    public enum KeepOpen
    {
        No,
        Yes
    }

    /// <summary>Api: a command was refused; Playback: a file could not be played.</summary>
    public enum ErrorMode
    {
        Api,
        Playback
    }

    /// <summary>One track (or chapter) of the loaded media.</summary>
    public sealed class TrackInfo
    {
        public TrackInfo(long id, string title, string language)
        {
            Id = id;
            Title = title;
            Language = language;
        }

        public long Id { get; }
        public string Title { get; }
        public string Language { get; }
    }
}

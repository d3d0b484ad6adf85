// Stand-in for libmpv's OpenSubtitles language entry: a 3-letter code and the name shown for it.
namespace libmpv.OSDB.Models
{
    public sealed class SubtitleLanguage
    {
        public SubtitleLanguage(string code, string name)
        {
            Code = code;
            Name = name;
        }

        public string Code { get; }
        public string Name { get; }

        public override string ToString() => Name;
    }
}

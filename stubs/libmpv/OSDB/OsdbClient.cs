// Stand-in for libmpv's OpenSubtitles client: the server can't be had, so it searches a local folder
// of subtitle files, matching the query words against the file names and the language code
// against the file name's language tag (the last word of the name, e.g. "Movie.Title.2019.eng.srt").
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using libmpv.OSDB.Models;

namespace libmpv.OSDB
{
    public sealed class OsdbClient : IDisposable
    {
        private static readonly string[] SubtitleExtensions = { ".srt", ".ssa", ".ass", ".vtt", ".sub" };

        // Codes with two 3-letter forms (bibliographic and terminology); either one in a file name matches.
        private static readonly string[] CodePairs =
        {
            "fre fra", "ger deu", "dut nld", "chi zho", "cze ces", "arm hye", "baq eus", "bur mya",
            "geo kat", "ell gre", "isl ice", "mac mkd", "per fas", "rum ron", "slk slo"
        };

        // A bare file name as query (mpv's media title of a file without a title tag) is searched without its extension.
        private static readonly string[] MediaExtensions = { ".mkv", ".mp4", ".avi", ".ts", ".m2ts", ".m4v", ".mov", ".wmv", ".webm", ".flv", ".mpg", ".mpeg" };

        private static readonly char[] Separators = " ._-()[]{},;+'\"!?&".ToCharArray();

        /// <summary>The folder searched (with its subfolders).</summary>
        public string SubtitleFolder { get; set; }

        /// <summary>Subtitles whose file name holds every word of <paramref name="query"/> (a title, or a file path
        /// or url whose file name is used) and, when <paramref name="languageCode"/> is given, whose language tag is that code.</summary>
        public Task<IList<Subtitle>> SearchSubtitlesFromQueryAsync(string languageCode, string query)
        {
            return Task.Run<IList<Subtitle>>(() =>
            {
                var found = new List<Subtitle>();
                if (string.IsNullOrEmpty(SubtitleFolder) || !Directory.Exists(SubtitleFolder)) return found;

                var words = Words(QueryName(query ?? string.Empty));
                var codes = Codes(languageCode);
                foreach (var file in Directory.EnumerateFiles(SubtitleFolder, "*", SearchOption.AllDirectories).OrderBy(x => x, StringComparer.OrdinalIgnoreCase))
                {
                    if (!SubtitleExtensions.Contains(Path.GetExtension(file).ToLowerInvariant())) continue;

                    var nameWords = Words(Path.GetFileNameWithoutExtension(file));
                    var tag = nameWords.Count > 0 && nameWords[^1].Length == 3 && nameWords[^1].All(char.IsLetter) ? nameWords[^1] : string.Empty;
                    if (codes.Count > 0 && !codes.Contains(tag)) continue;
                    if (!words.All(nameWords.Contains)) continue;

                    found.Add(new Subtitle(file, tag));
                }
                return found;
            });
        }

        // Nothing is held open.
        public void Dispose()
        {
        }

        private static string QueryName(string query)
        {
            if (query.IndexOfAny(new[] { '/', '\\' }) == -1)
                return MediaExtensions.Contains(Path.GetExtension(query).ToLowerInvariant()) ? Path.GetFileNameWithoutExtension(query) : query;
            var name = query.Split('?', '#')[0].TrimEnd('/', '\\');
            return Path.GetFileNameWithoutExtension(Uri.UnescapeDataString(name.Substring(name.LastIndexOfAny(new[] { '/', '\\' }) + 1)));
        }

        private static List<string> Words(string text)
        {
            return text.ToLowerInvariant().Split(Separators, StringSplitOptions.RemoveEmptyEntries).ToList();
        }

        private static List<string> Codes(string languageCode)
        {
            var codes = new List<string>();
            if (string.IsNullOrWhiteSpace(languageCode)) return codes;
            var code = languageCode.Trim().ToLowerInvariant();
            codes.Add(code);
            foreach (var pair in CodePairs)
            {
                var forms = pair.Split(' ');
                if (forms.Contains(code)) codes.AddRange(forms.Where(x => x != code));
            }
            return codes;
        }
    }
}

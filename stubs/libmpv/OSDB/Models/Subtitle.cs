// Stand-in for libmpv's OpenSubtitles result: a subtitle file found in the local subtitle folder,
// "downloaded" by copying it.
using System;
using System.IO;
using System.Threading.Tasks;

namespace libmpv.OSDB.Models
{
    public sealed class Subtitle
    {
        private readonly string _path;

        public Subtitle(string path, string languageTag)
        {
            _path = path;
            SubFileName = Path.GetFileName(path);
            MovieReleaseName = Path.GetFileNameWithoutExtension(path);
            LanguageName = languageTag;
        }

        public string SubFileName { get; }

        /// <summary>The file name's language tag (e.g. "eng"), or empty.</summary>
        public string LanguageName { get; }

        /// <summary>A local file has no rating.</summary>
        public string SubRating => string.Empty;
        public string MovieReleaseName { get; }

        /// <summary>Copies the file into <paramref name="folder"/>, under <paramref name="fileName"/> or, when that
        /// is empty, its own name; returns the copy's path, or null when it failed.</summary>
        public Task<string> DownloadAsync(string folder, string fileName)
        {
            return Task.Run(() =>
            {
                try
                {
                    Directory.CreateDirectory(folder);
                    var target = Path.Combine(folder, string.IsNullOrEmpty(fileName) ? SubFileName : fileName);
                    if (!string.Equals(Path.GetFullPath(target), Path.GetFullPath(_path), StringComparison.Ordinal))
                    {
                        File.Copy(_path, target, true);
                    }
                    return target;
                }
                catch (Exception)
                {
                    return null;
                }
            });
        }
    }
}

// Stand-in for libmpv's player helper: where the program looks for mpv-1.dll, relative to its base folder.
using System.IO;

namespace libmpv.Player
{
    public static class MpvPlayerHelper
    {
        public static readonly string[] PossibleLibMpvPaths =
        {
            string.Empty,
            "lib" + Path.DirectorySeparatorChar,
            "mpv" + Path.DirectorySeparatorChar
        };
    }
}

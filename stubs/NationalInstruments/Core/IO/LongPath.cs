// Stand-in for the host framework's LongPath: path helpers that work past the OS's short path limit.
using System.IO;

namespace NationalInstruments.Core.IO
{
    /// <summary>Path helpers for paths of any length.</summary>
    public static class LongPath
    {
        public static readonly char DirectorySeparatorChar = Path.DirectorySeparatorChar;

        public static readonly char AltDirectorySeparatorChar = Path.AltDirectorySeparatorChar;

        public static string Combine(string path1, string path2) => Path.Combine(path1, path2);

        public static string GetDirectoryName(string path) => Path.GetDirectoryName(path);

        public static string GetFileName(string path) => Path.GetFileName(path);

        public static bool IsPathRooted(string path) => Path.IsPathRooted(path);

        /// <summary>
        /// The path in the form the OS takes at any length: rooted. An empty path stays empty. This
        /// OS needs no long-path prefix, so a rooted path comes back as it is.
        /// </summary>
        public static string EnsureLongPathCompatible(string path)
        {
            return string.IsNullOrEmpty(path) ? path : Path.GetFullPath(path);
        }
    }
}

// Stand-in for the host framework's LongPath: path helpers that accept long paths (plain System.IO here).
using System.IO;

namespace NationalInstruments.Core.IO
{
    public static class LongPath
    {
        public static readonly char DirectorySeparatorChar = Path.DirectorySeparatorChar;

        public static readonly char AltDirectorySeparatorChar = Path.AltDirectorySeparatorChar;

        public static string Combine(string path1, string path2) => Path.Combine(path1, path2);

        public static string GetDirectoryName(string path) => Path.GetDirectoryName(path);

        public static string GetFileName(string path) => Path.GetFileName(path);

        public static bool IsPathRooted(string path) => Path.IsPathRooted(path);

        /// <summary>The path in a form the file system accepts whatever its length.</summary>
        public static string EnsureLongPathCompatible(string path) => path;
    }
}

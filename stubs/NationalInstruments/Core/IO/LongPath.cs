// Stand-in for the host framework's LongPath: path helpers that work past the OS's short path limit.
using System.IO;

namespace NationalInstruments.Core.IO
{
    /// <summary>Path helpers for paths of any length.</summary>
    public static class LongPath
    {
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

// Stand-in for the host framework's LongPath: path operations that allow long paths.
using System.IO;

namespace NationalInstruments.Core.IO
{
    public static class LongPath
    {
        public static bool IsPathRooted(string path) => Path.IsPathRooted(path);

        public static string Combine(string first, string second) => Path.Combine(first, second);
    }
}

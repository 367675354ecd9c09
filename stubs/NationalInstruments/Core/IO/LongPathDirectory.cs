// Stand-in for the host framework's LongPathDirectory: directory operations that accept long paths (plain System.IO here).
using System.Collections.Generic;
using System.IO;

namespace NationalInstruments.Core.IO
{
    public static class LongPathDirectory
    {
        public static DirectoryInfo CreateDirectory(string path) => Directory.CreateDirectory(path);

        public static IEnumerable<string> EnumerateFiles(string path, string searchPattern, SearchOption searchOption) =>
            Directory.EnumerateFiles(path, searchPattern, searchOption);

        public static DirectoryInfo GetParent(string path) => Directory.GetParent(path);
    }
}

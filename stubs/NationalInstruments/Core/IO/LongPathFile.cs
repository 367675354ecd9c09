// Stand-in for the host framework's LongPathFile: file operations that accept long paths (plain System.IO here).
using System;
using System.IO;

namespace NationalInstruments.Core.IO
{
    public static class LongPathFile
    {
        public static bool Exists(string path) => File.Exists(path);

        public static void Copy(string sourceFileName, string destFileName) => File.Copy(sourceFileName, destFileName);

        public static void Copy(string sourceFileName, string destFileName, bool overwrite) => File.Copy(sourceFileName, destFileName, overwrite);

        public static StreamWriter CreateText(string path) => File.CreateText(path);

        public static FileStream Open(string path, FileMode mode, FileAccess access) => File.Open(path, mode, access);

        public static DateTime GetLastWriteTimeUtc(string path) => File.GetLastWriteTimeUtc(path);
    }
}

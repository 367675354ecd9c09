using System.Collections.Generic;
using NationalInstruments.Core.IO;
using NationalInstruments.MocCommon.Components.Compiler;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Static class used for creating FileBuilders that copy files from a source folder to a destination folder
    /// </summary>
    public static class DirectoryCopyFileBuilderFactory
    {
        /// <summary>
        /// Only copies non subfolder files
        /// </summary>
        public static IEnumerable<IFileBuilder> CreateFileBuildersNonRecursive(string sourceDirectory, string outputRelativeFolderPath)
        {
            return CreateFileBuilders(sourceDirectory, outputRelativeFolderPath, false);
        }

        /// <summary>
        /// Copies files from all subfolders
        /// </summary>
        public static IEnumerable<IFileBuilder> CreateFileBuildersRecursive(string sourceDirectory, string outputRelativeFolderPath)
        {
            return CreateFileBuilders(sourceDirectory, outputRelativeFolderPath, true);
        }

        private static IEnumerable<IFileBuilder> CreateFileBuilders(string sourceDirectory, string outputRelativeFolderPath, bool recurse)
        {
            // First, make sure we strip a trailing path separator, if present.
            var actualSourceDirectory = sourceDirectory.TrimEnd(LongPath.DirectorySeparatorChar, LongPath.AltDirectorySeparatorChar);

            // Find the index of the start of the "file name" in full file path. Add 1 to skip the directory separator that we removed above.
            var substringIndex = actualSourceDirectory.Length + 1;

            var searchOption = recurse ? System.IO.SearchOption.AllDirectories : System.IO.SearchOption.TopDirectoryOnly;

            // Files are enumerated lazily while the result is iterated, so the directory is read
            // at that time, not when this method is called.
            var allFileNames = LongPathDirectory.EnumerateFiles(actualSourceDirectory, "*", searchOption);
            foreach (var fileName in allFileNames)
            {
                // The substring is the path relative to the beginning of the directory we are copying.
                // So while fileName may be @"C:\Source\Directory\Bar\Foo.txt", the relative file path
                // would be @"Bar\Foo.txt". We then create a combined path with the passed-in
                // destination directory.
                var relativeFilePath = fileName.Substring(substringIndex);
                var combinedOutputRelativePath = LongPath.Combine(outputRelativeFolderPath, relativeFilePath);
                yield return new FileCopyFileBuilder(fileName, combinedOutputRelativePath);
            }
        }
    }
}

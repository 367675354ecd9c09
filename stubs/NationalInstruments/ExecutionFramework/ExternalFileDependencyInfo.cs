// Stand-in for the host framework's ExternalFileDependencyInfo: a file a built package needs beside it at run time.
using System;

namespace NationalInstruments.ExecutionFramework
{
    [Serializable]
    public sealed class ExternalFileDependencyInfo : IEquatable<ExternalFileDependencyInfo>
    {
        public ExternalFileDependencyInfo(string filePath, string relativePathToCopyTo, bool wasFileCopiedOrCreated)
        {
            FilePath = filePath;
            RelativePathToCopyTo = relativePathToCopyTo;
            WasFileCopiedOrCreated = wasFileCopiedOrCreated;
        }

        public string FilePath { get; }

        public string RelativePathToCopyTo { get; }

        public bool WasFileCopiedOrCreated { get; }

        public bool Equals(ExternalFileDependencyInfo other) =>
            other != null && FilePath == other.FilePath && RelativePathToCopyTo == other.RelativePathToCopyTo && WasFileCopiedOrCreated == other.WasFileCopiedOrCreated;

        public override bool Equals(object obj) => Equals(obj as ExternalFileDependencyInfo);

        public override int GetHashCode() => (FilePath?.GetHashCode() ?? 0) ^ (RelativePathToCopyTo?.GetHashCode() ?? 0) ^ (WasFileCopiedOrCreated ? 1 : 0);

        public static bool operator ==(ExternalFileDependencyInfo left, ExternalFileDependencyInfo right) => Equals(left, right);

        public static bool operator !=(ExternalFileDependencyInfo left, ExternalFileDependencyInfo right) => !Equals(left, right);
    }
}

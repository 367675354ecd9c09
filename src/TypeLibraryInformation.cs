/*
 * Immutable record of one registered type library version, holding its GUID, major and minor
 * version, display name and file path, as set by the constructor.
 */
using System;

namespace NationalInstruments.NativeTarget
{
    #region Supporting definitions               
    sealed class TypeLibraryInformation
    {
        internal TypeLibraryInformation(
            Guid typeLibraryGuid,
            int majorVersion,
            int minorVersion,
            string typeLibraryName,
            string filePath)
        {
            TypeLibraryGuid = typeLibraryGuid;
            MajorVersion = majorVersion;
            MinorVersion = minorVersion;
            LibraryName = typeLibraryName;
            FilePath = filePath;
        }

        public string LibraryName { get; }
        /// <summary>
        /// Can be null when InstalledLibraryInformation found no usable language or platform subkey
        /// for this version.
        /// </summary>
        public string FilePath { get; }
        public int MajorVersion { get; }
        public int MinorVersion { get; }
        public int LocaleId { get; }
        public Guid TypeLibraryGuid { get; }
    }
    #endregion
}

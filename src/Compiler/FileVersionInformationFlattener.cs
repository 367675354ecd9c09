/*
 * Builds the binary version resource block from a FileVersionInformation, a file type and a
 * language id. FlattenVsVersionInfo is the entry point. It wraps the fixed numeric structure from
 * FixedFileInfo in a root node, then appends a string-table branch built from BuildVersionStrings
 * and a translation branch, and finally patches the total length into the first two bytes. Every
 * node is made by the static FlattenData, which writes a length, value-length and type header,
 * then the UTF-16 key with a terminator and padding, then the children. PadData keeps each node on
 * a four-byte boundary, and ReplaceData back-fills lengths once the size is known.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using NationalInstruments.Core;
using NationalInstruments.Dfir.Component;
using NationalInstruments.Restricted;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Object to read and flatten FileVersionInformation per
    /// MSDN specification at http://msdn.microsoft.com/en-us/library/ms646997.aspx.
    /// </summary>
    internal sealed class FileVersionInformationFlattener
    {
        /// <summary>
        /// Names of the string-table entries written by BuildVersionStrings; each becomes the
        /// UTF-16 key of one child node.
        /// </summary>
        private static readonly string CommentsKey = LocalizationHelpers.NotLocalized("Comments");
        private static readonly string CompanyNameKey = LocalizationHelpers.NotLocalized("CompanyName");
        private static readonly string FileDescriptionKey = LocalizationHelpers.NotLocalized("FileDescription");
        private static readonly string FileVersionKey = LocalizationHelpers.NotLocalized("FileVersion");
        private static readonly string InternalNameKey = LocalizationHelpers.NotLocalized("InternalName");
        private static readonly string LegalCopyrightKey = LocalizationHelpers.NotLocalized("LegalCopyright");
        private static readonly string LegalTrademarksKey = LocalizationHelpers.NotLocalized("LegalTrademarks");
        private static readonly string OriginalFilenameKey = LocalizationHelpers.NotLocalized("OriginalFilename");
        private static readonly string PrivateBuildKey = LocalizationHelpers.NotLocalized("PrivateBuild");
        private static readonly string ProductNameKey = LocalizationHelpers.NotLocalized("ProductName");
        private static readonly string ProductVersionKey = LocalizationHelpers.NotLocalized("ProductVersion");
        private static readonly string SpecialBuildKey = LocalizationHelpers.NotLocalized("SpecialBuild");

        /// <summary>
        /// Keys of the structural nodes: the root, the string branch, the translation value and the
        /// var branch.
        /// </summary>
        private static readonly string VsVersionInfoKey = LocalizationHelpers.NotLocalized("VS_VERSION_INFO");
        private static readonly string StringFileInfoKey = LocalizationHelpers.NotLocalized("StringFileInfo");
        private static readonly string TranslationKey = LocalizationHelpers.NotLocalized("Translation");
        private static readonly string VarFileInfoKey = LocalizationHelpers.NotLocalized("VarFileInfo");

        /// <summary>
        /// Written both as the second half of the translation value and as the last four hex digits
        /// of the string-table key, so the two branches agree.
        /// </summary>
        private const ushort IBMCodePageNumber = 1200;
        /// <summary>
        /// Two zero bytes appended after every key and every non-empty string value as a UTF-16
        /// terminator; it is only read, so one shared array serves every call.
        /// </summary>
        private static readonly byte[] _nullTerminatorBytes = new byte[2];
        /// <summary>
        /// Goes into the first half of the translation value and the first four hex digits of the
        /// string-table key.
        /// </summary>
        private readonly ushort _microsoftLanguageId;
        private readonly FileVersionInformation _fileVersion;
        private readonly FileType _fileType;

        /// <summary>
        /// The numeric value is stored unchanged in the fixed structure's file-type field.
        /// </summary>
        internal enum FileType
        {
            VFT_UNKNOWN = 0x00,     // file type is unknown by the operating system
            VFT_APP = 0x01,         // file contains an application
            VFT_DLL = 0x02,         // file contains a dynamic-link library (DLL)
            VFT_DRV = 0x03,         // file contains a device driver
            VFT_FONT = 0x04,        // file contains a font
            VFT_VXD = 0x05,         // file contains a virtual device
        };

        /// <summary>
        /// Chooses the type word in a node header (0 for Binary, 1 for Text) and whether the value
        /// length counts bytes or two-byte characters.
        /// </summary>
        internal enum FlattenType
        {
            Binary,
            Text
        };

        /// <summary>
        /// Only stores its inputs; each Flatten call rebuilds its bytes from these fields, so
        /// repeated calls give the same output.
        /// </summary>
        internal FileVersionInformationFlattener(FileVersionInformation fileVersion, FileType fileType,
                                                 ushort microsoftLanguageId)
        {
            Verifier.VerifyArgumentIsNotNull(fileVersion, nameof(fileVersion));
            _fileVersion = fileVersion;
            _fileType = fileType;
            _microsoftLanguageId = microsoftLanguageId;
        }

        /// <summary>
        /// Build the complete file version information from all the containing file version information
        /// root nodes. Returns the data in raw byte format.
        /// </summary>
        internal byte[] FlattenVsVersionInfo()
        {
            // The root's value is the 52-byte fixed structure, and Binary lengths count bytes, so
            // its value length is 52. The length FlattenData writes here covers only the header
            // and fixed structure, and it is overwritten below.
            var fileVersionInfoData = FlattenData(FlattenFixedFileInfo(), true, VsVersionInfoKey, FlattenType.Binary).ToList();
            // Aligns the end of the root's own content so the first child branch starts on a
            // four-byte boundary.
            PadData(fileVersionInfoData);
            // The string branch must come before the var branch, and both are counted in the total
            // only because they are added before the length is taken.
            fileVersionInfoData.AddRange(FlattenStringFileInfo());
            fileVersionInfoData.AddRange(FlattenVarFileInfo());
            // The cast keeps only the low 16 bits, because the header's length field is two bytes
            // wide.
            ushort totalLength = (ushort)fileVersionInfoData.Count;
            // Overwrites the root's length at offset 0 with the size of the whole block, children
            // included.
            ReplaceData(fileVersionInfoData, 0, BitConverter.GetBytes(totalLength));
            return fileVersionInfoData.ToArray();
        }

        internal IEnumerable<byte> FlattenFixedFileInfo()
        {
            // The product version fields of the structure get the same numbers as the file
            // version.
            var fixedFileInfo = new FixedFileInfo(_fileVersion.FileVersion, _fileType);
            return fixedFileInfo.FlattenData();
        }

        internal IEnumerable<byte> FlattenStringFileInfo()
        {
            // The branch's value length stays 0 because setValueSize is false. Its only child is
            // the single language/code-page table, and entries with empty values are left out of
            // it.
            return FlattenData(FlattenStringTable(includeEmptyString: false), false, StringFileInfoKey, FlattenType.Text);
        }

        internal IEnumerable<byte> FlattenVarFileInfo()
        {
            // We do not include an embedded null.
            // According to MSDN (http://msdn.microsoft.com/en-us/library/ms646997.aspx), text is usually
            // correctly aligned by the Platform SDK resource compiler (RC.exe), but data is not.
            // Since Microsoft considers all numbers to be binary data, we need to have Platform align
            // the value in the first element, create a global "translation table indentifier" key and flatten it
            List<byte> varInfo = new List<byte>(BitConverter.GetBytes(_microsoftLanguageId));
            // For a language id of 0x1A2B the value is the two bytes of that id followed by the
            // two bytes of IBMCodePageNumber, each in the machine's byte order (2B 1A first on a
            // little-endian machine).
            varInfo.AddRange(BitConverter.GetBytes(IBMCodePageNumber));
            // The inner call makes the Translation node with a value length of 4 bytes (Binary);
            // the outer call wraps it as the VarFileInfo node, whose value length is 0.
            return FlattenData(
                FlattenData(varInfo, true, TranslationKey, FlattenType.Binary),
                false, VarFileInfoKey, FlattenType.Text
            );
        }

        // String Version of the Flatten Data. Not to be confused with the Var Flatten Data
        internal static IEnumerable<byte> FlattenData(IEnumerable<byte> flatChildrenData, bool setValueSize,
                                                      string keyName, FlattenType type)
        {

            // The layout is two bytes of total node length (zero here, filled in at the end), two
            // bytes of value length, two bytes of type, then the UTF-16 key with a two-byte
            // terminator. This is zero-padded to a multiple of four before the children are
            // appended.
            byte[] lengthBytes = new byte[2];
            int valueLength = 0;

            // essentially, this method just concatenates 4 blocks
            // first 2 byte length of all the following bytes (each string is 2 bytes) - could be 0 if setValueSize is false
            // next fill in the remaining "size" bytes TBD
            // next fill in the length written in characters of the key
            // last fill in the actual key

            if (setValueSize && flatChildrenData != null)
            {
                int length = flatChildrenData.ToList().Count;

                // binary representation does not need to be multiplied by two, text representation does
                valueLength = type == FlattenType.Binary ? length : length / 2;
            }

            // When setValueSize is false or there are no children, the value length is 0.
            byte[] valueLengthBytes = BitConverter.GetBytes((ushort)valueLength);
            byte[] flattenTypeBytes = new byte[2];
            if (type == FlattenType.Text)
            {
                // The bytes 01 00 mark Text; Binary leaves both bytes zero.
                flattenTypeBytes[0] = 1;
            }
            // For example, the key "Comments" becomes 16 bytes.
            byte[] keyNameBytes = Encoding.Unicode.GetBytes(keyName);

            List<byte> value = new List<byte>();
            value.AddRange(lengthBytes);
            value.AddRange(valueLengthBytes);
            value.AddRange(flattenTypeBytes);
            value.AddRange(keyNameBytes);
            value.AddRange(_nullTerminatorBytes);

            // Pads after the key so the value starts aligned; for the key "Translation" the header
            // is 6 + 22 + 2 = 30 bytes, padded to 32.
            PadData(value);
            // A null child sequence yields a node that is only a header.
            if (flatChildrenData != null)
            {
                value.AddRange(flatChildrenData);
            }

            // The node length counts the header, its padding and the children, but not any
            // trailing padding the caller adds afterwards.
            lengthBytes = BitConverter.GetBytes((ushort)value.Count);
            ReplaceData(value, 0, lengthBytes);

            return value;
        }

        /// <summary>
        /// Produces the twelve key/value pairs for the string table in a fixed order; four are
        /// always empty, and InternalName repeats OriginalFileName.
        /// </summary>
        private List<KeyValuePair<string, string>> BuildVersionStrings()
        {
            string productVersion = string.Concat(_fileVersion.FileVersion.Major, ".", _fileVersion.FileVersion.Minor,
                ".", _fileVersion.FileVersion.Build, ".", _fileVersion.FileVersion.Revision);
            return new List<KeyValuePair<string, string>>
            {
                new KeyValuePair<string, string>(CommentsKey, string.Empty),
                new KeyValuePair<string, string>(CompanyNameKey, _fileVersion.CompanyName),
                new KeyValuePair<string, string>(FileDescriptionKey, _fileVersion.FileDescription),
                new KeyValuePair<string, string>(FileVersionKey, productVersion),
                new KeyValuePair<string, string>(InternalNameKey, _fileVersion.OriginalFileName),
                new KeyValuePair<string, string>(LegalCopyrightKey, _fileVersion.LegalCopyright),
                new KeyValuePair<string, string>(LegalTrademarksKey, string.Empty),
                new KeyValuePair<string, string>(OriginalFilenameKey, _fileVersion.OriginalFileName),
                new KeyValuePair<string, string>(PrivateBuildKey, string.Empty),
                new KeyValuePair<string, string>(ProductNameKey, _fileVersion.ProductName),
                new KeyValuePair<string, string>(ProductVersionKey, productVersion),
                new KeyValuePair<string, string>(SpecialBuildKey, string.Empty)
            };
        }

        private IEnumerable<byte> FlattenStringTable(bool includeEmptyString)
        {
            IEnumerable<byte> flatChildren = FlattenStringTableChildren(BuildVersionStrings(), includeEmptyString);
            // The key is the language id and the code page, each as four lowercase hex digits; for
            // 0x1A2B and IBMCodePageNumber (0x04B0) it is "1a2b04b0".
            string key = string.Format(CultureInfo.InvariantCulture, "{0:x4}", _microsoftLanguageId) +
                         string.Format(CultureInfo.InvariantCulture, "{0:x4}", IBMCodePageNumber);
            // The table's value length stays 0; its children are the padded string entries.
            return FlattenData(flatChildren, false, key, FlattenType.Text);
        }

        private static IEnumerable<byte> FlattenStringTableChildren(
            List<KeyValuePair<string, string>> versionStrings, bool includeEmptyString)
        {
            // Each entry is flattened and padded on its own, so the joined result keeps every
            // entry on a four-byte boundary.
            List<byte> value = new List<byte>();
            foreach (KeyValuePair<string, string> item in versionStrings)
            {
                List<byte> valueBytes = new List<byte>();
                List<byte> versionFlatData = new List<byte>();
                // A non-empty value is stored as UTF-16 plus a terminator; an empty one gets no
                // value bytes.
                if (!item.Value.IsEmpty())
                {
                    valueBytes.AddRange(Encoding.Unicode.GetBytes(item.Value));
                    valueBytes.AddRange(_nullTerminatorBytes);
                }

                // With setValueSize true and Text, the value length counts characters, including
                // the terminator.
                versionFlatData.AddRange(FlattenData(valueBytes, true, item.Key, FlattenType.Text));
                // With includeEmptyString false, the entry just built is dropped whole, so no node
                // is written for that key.
                if (item.Value.IsEmpty() && !includeEmptyString)
                {
                    versionFlatData = new List<byte>();
                }

                // Pads each kept entry; a dropped entry stays empty because a count of 0 needs no
                // padding.
                PadData(versionFlatData);
                value.AddRange(versionFlatData);
            }
            return value;
        }

        /// <summary>
        /// Overwrites bytes in place starting at offset; if the list is too short it does nothing,
        /// and the existing bytes stay as they were.
        /// </summary>
        private static void ReplaceData(List<byte> sourceBytes, int offset, byte[] newBytes)
        {
            if ((sourceBytes.Count < offset + newBytes.Length))
            {
                return;
            }

            for (int i = 0; i < newBytes.Length; ++i)
            {
                sourceBytes[offset + i] = newBytes[i];
            }
        }

        private static void PadData(List<byte> data)
        {
            // import that our data is always aligned at 32bit boundaries
            int paddingIncrement = 4;
            // Adds 0 to 3 zero bytes. A count of 10 gives (4 - 2) % 4 = 2 bytes. A count of 12
            // gives (4 - 0) % 4 = 0, because the outer modulo stops a needless four bytes.
            var padding = (paddingIncrement - (data.Count % paddingIncrement)) % paddingIncrement;

            for (int i = 0; i < padding; ++i)
            {
                data.Add(0);
            }
        }

        /// <summary>
        /// Holds the thirteen 32-bit fields of the fixed version structure in the order FlattenData
        /// writes them.
        /// </summary>
        private sealed class FixedFileInfo
        {
            private readonly uint dwSignature;

            private readonly uint dwStrucVersion;

            private readonly uint dwFileVersionMS;

            private readonly uint dwFileVersionLS;

            private readonly uint dwProductVersionMS;

            private readonly uint dwProductVersionLS;

            private readonly uint dwFileFlagsMask;

            private readonly uint dwFileFlags;

            private readonly uint dwFileOS;

            private readonly uint dwFileType;

            private readonly uint dwFileSubtype;

            private readonly uint dwFileDateMS;

            private readonly uint dwFileDateLS;

            #region public FlagsType dwFileFlags

            /// <summary>
            /// The six flag bits are only combined into dwFileFlagsMask (0x3F); dwFileFlags itself
            /// stays 0.
            /// </summary>
            private const uint VS_FF_DEBUG = 0x01;
            private const uint VS_FF_PRERELEASE = 0x02;
            private const uint VS_FF_PATCHED = 0x04;
            private const uint VS_FF_PRIVATEBUILD = 0x08;
            private const uint VS_FF_INFOINFERRED = 0x10;
            private const uint VS_FF_SPECIALBUILD = 0x20;

            #endregion
            // end region

            #region public OSType dwFileOS

            private const uint VOS_WINDOWS32 = 0x00000004;

            #endregion
            // end region

            public FixedFileInfo(Version version, FileType fileType)
            {
                Verifier.VerifyArgumentIsNotNull(version, "fileVersion");

                // Fixed signature and structure-version values written at the start of the
                // structure.
                dwSignature = 0xFEEF04BD;
                dwStrucVersion = 0x00010000;
                dwFileVersionMS = (uint)((version.Major << 16) + version.Minor);
                dwFileVersionLS = (uint)((version.Build << 16) + version.Revision);
                dwProductVersionMS = dwFileVersionMS;
                dwProductVersionLS = dwFileVersionLS;
                dwFileFlagsMask = (VS_FF_DEBUG | VS_FF_PRERELEASE | VS_FF_PATCHED | VS_FF_PRIVATEBUILD
                                      | VS_FF_INFOINFERRED | VS_FF_SPECIALBUILD);
                // No flags are set, the OS is fixed to VOS_WINDOWS32, and the subtype and date
                // stay zero.
                dwFileFlags = 0;
                dwFileOS = VOS_WINDOWS32;
                dwFileType = (uint)fileType;
                dwFileSubtype = 0;
                dwFileDateMS = 0;
                dwFileDateLS = 0;
            }

            public IEnumerable<byte> FlattenData()
            {
                // Each field is written as four bytes in the machine's byte order, giving 13 × 4 =
                // 52 bytes.
                var members = BuildMemberList();
                List<byte> structureData = new List<byte>();
                foreach (uint data in members)
                {
                    structureData.AddRange(BitConverter.GetBytes(data));
                }
                return structureData;
            }

            /// <summary>
            /// The list order is the output field order; reordering it changes the layout.
            /// </summary>
            private List<uint> BuildMemberList()
            {
                return new List<uint>
                {
                    dwSignature,
                    dwStrucVersion,
                    dwFileVersionMS,
                    dwFileVersionLS,
                    dwProductVersionMS,
                    dwProductVersionLS,
                    dwFileFlagsMask,
                    dwFileFlags,
                    dwFileOS,
                    dwFileType,
                    dwFileSubtype,
                    dwFileDateMS,
                    dwFileDateLS
                };
            }
        }
    }
}

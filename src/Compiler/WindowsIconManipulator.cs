/*
 * Reads a Windows .ico file and turns it into the resources an executable needs: one group-icon
 * directory plus one icon resource per image. The constructor does all the reading through
 * FlattenGroupIconDirectoryData. IconDirectory parses and checks the file header and entries,
 * FlattenedImageData copies each image's bytes from its offset, and GroupIconDirectory rebuilds
 * the directory with resource ids in place of file offsets.
 * AddIconResourceIntoApplicationExcutableFile then writes the group under id 1 and each image
 * under ids 1 to n, matching the ids recorded in the group entries.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NationalInstruments.ComponentEditor.Compiler;
using NationalInstruments.Core.IO;

namespace NationalInstruments.NativeTarget.Compiler
{
    internal sealed class WindowsIconManipulator
    {
        /// <summary>
        /// Ids 1 to n, one per directory entry, built alongside the group directory so that the
        /// written icon resources match the ids inside it.
        /// </summary>
        private IEnumerable<ushort> _resourceIds;

        public WindowsIconManipulator(string filePath)
        {
            FlattenGroupIconDirectoryData(filePath);
        }

        /// <summary>
        /// Set only by the constructor; it holds each image's raw bytes in directory order.
        /// </summary>
        internal IEnumerable<byte[]> FlattenedImages { get; private set; }

        internal byte[] GroupIconDirectoryData { get; private set; }

        /// <summary>
        /// Writes the group directory under id 1 in the current UI culture's language, then writes
        /// each image under its own id.
        /// </summary>
        public void AddIconResourceIntoApplicationExcutableFile(ResourceEditor resourceEditor)
        {
            // https://msdn.microsoft.com/en-us/library/windows/desktop/ms648009(v=vs.85).aspx
            resourceEditor.UpdateResource(ResourceEditor.ResourceType.RTGroupIcon, new IntPtr(1),
                LanguageCodes.CurrentUiCultureLanguageIdentifier, GroupIconDirectoryData);

            // https://msdn.microsoft.com/en-us/library/windows/desktop/ms648045(v=vs.85).aspx
            foreach (var imageData in FlattenedImages.Zip(_resourceIds))
            {
                // Pairs images and ids in order, so image k gets id k, the same id its group entry
                // refers to.
                resourceEditor.UpdateResource(ResourceEditor.ResourceType.RT_ICON, new IntPtr(imageData.Value),
                    LanguageCodes.CurrentUiCultureLanguageIdentifier, imageData.Key);
            }
        }

        private void FlattenGroupIconDirectoryData(string filePath)
        {
            try
            {
                // The file is opened read-only and closed when parsing ends, so all image bytes
                // are copied out before that.
                using (FileStream file = LongPathFile.Open(filePath, FileMode.Open, FileAccess.Read))
                {
                    // Reading starts at position 0 with the header and entries; the images are
                    // then read by seeking to their offsets.
                    IconDirectory iconDirectory = new IconDirectory(file);
                    FlattenedImages = FlattenedImageData(iconDirectory, file);

                    GroupIconDirectory groupIconDirectory = new GroupIconDirectory(FlattenedImages, iconDirectory);
                    List<ushort> resourceIds = new List<ushort>();
                    for (int i = 0; i < iconDirectory.Count; ++i)
                    {
                        // Ids start at 1: with three entries they are 1, 2 and 3, the same
                        // sequence GroupIconDirectory assigns.
                        resourceIds.Add((ushort)(i + 1));
                    }
                    _resourceIds = resourceIds;
                    GroupIconDirectoryData = groupIconDirectory.FlattenData().ToArray();
                }
            }
            catch (EndOfStreamException)
            {
                // A file that ends before its header, entry table or an image is read in full is
                // reported as invalid; other I/O errors are not caught here.
                throw new ComponentTargetIconFileInvalidException("This icon file is not supported/valid.");
            }
            catch (FileNotFoundException)
            {
                // A missing file and a missing folder are reported with separate messages.
                throw new ComponentTargetIconFileInvalidException("This icon file not found.");
            }
            catch (DirectoryNotFoundException)
            {
                throw new ComponentTargetIconFileInvalidException("Directory of the icon file not found.");
            }
        }

        private List<byte[]> FlattenedImageData(IconDirectory iconDirectory, Stream file)
        {
            List<byte[]> flattenedImages = new List<byte[]>();
            BinaryReader reader = new BinaryReader(file);
            foreach (var entry in iconDirectory.IconDirectoryEntries)
            {
                // The unsigned offset and size are cast to int; values above int.MaxValue turn
                // negative and are rejected below.
                int imageOffset = (int)entry.ImageOffset;
                int bytesInResource = (int)entry.BytesInResource;
                if (imageOffset < 0 || bytesInResource < 0)
                {
                    throw new ComponentTargetIconFileInvalidException("This icon file is not supported/valid.");
                }
                file.Seek(imageOffset, SeekOrigin.Begin);
                // ReadBytes returns fewer bytes when the stream ends early, so a size past the end
                // of the file yields a shorter image rather than an error.
                byte[] imageData = reader.ReadBytes(bytesInResource);
                flattenedImages.Add(imageData);
            }
            return flattenedImages;
        }

        /// <summary>
        /// Parses the six-byte header (reserved 0, type 1, count) and then count sixteen-byte
        /// entries; the reader is left just past the entry table.
        /// </summary>
        private class IconDirectory
        {
            public IconDirectory(Stream file)
            {
                List<IconDirectoryEntry> iconDirectoryEntries = new List<IconDirectoryEntry>();
                BinaryReader reader = new BinaryReader(file);
                // Rejects any file whose first word is not 0 or whose second word is not 1;
                // because of short-circuiting, the second word is only read when the first passes.
                if (reader.ReadUInt16() != 0 || reader.ReadUInt16() != 1)
                {
                    throw new ComponentTargetIconFileInvalidException("This icon file is not supported/valid.");
                }
                ushort count = reader.ReadUInt16();
                for (int i = 0; i < count; ++i)
                {
                    var width = reader.ReadByte();
                    var height = reader.ReadByte();
                    var colorCount = reader.ReadByte();
                    var reserved = reader.ReadByte();
                    var planes = reader.ReadUInt16();
                    // Each entry must have reserved 0 and planes 1, or the whole file is rejected.
                    if (reserved != 0 || planes != 1)
                    {
                        throw new ComponentTargetIconFileInvalidException("This icon file is not supported/valid.");
                    }
                    var bitCount = reader.ReadUInt16();
                    var bytesInResource = reader.ReadUInt32();
                    var imageOffset = reader.ReadUInt32();
                    IconDirectoryEntry iconDirectoryEntry = new IconDirectoryEntry(width, height, colorCount,
                                                                                   bitCount, bytesInResource,
                                                                                   imageOffset);
                    iconDirectoryEntries.Add(iconDirectoryEntry);
                }

                IconDirectoryEntries = iconDirectoryEntries;
            }

            /// <summary>
            /// Constants equal to the values the header check requires, reused when the group
            /// directory is written.
            /// </summary>
            public ushort Reserved => 0;

            public ushort ResourceType => 1;

            /// <summary>
            /// The count comes from the parsed entries as a 16-bit value.
            /// </summary>
            public ushort Count => (ushort)IconDirectoryEntries.Count();

            public IEnumerable<IconDirectoryEntry> IconDirectoryEntries { get; }
        }

        /// <summary>
        /// Keeps the fields of one file entry; Reserved and Planes are constants because the parser
        /// accepts only those values.
        /// </summary>
        private class IconDirectoryEntry
        {
            public IconDirectoryEntry(byte width, byte height, byte colorCount, ushort bitCount, uint bytesInResource,
                                      uint imageOffset)
            {
                Width = width;
                Height = height;
                ColorCount = colorCount;
                BitCount = bitCount;
                BytesInResource = bytesInResource;
                ImageOffset = imageOffset;
            }

            public byte Width { get; }
            public byte Height { get; }
            public byte ColorCount { get; }
            public byte Reserved => 0;
            public ushort Planes => 1;
            public ushort BitCount { get; }
            public uint BytesInResource { get; }
            public uint ImageOffset { get; }
        }

        /// <summary>
        /// The group entry has the same fields as a file entry, except that a two-byte resource id
        /// replaces the four-byte image offset, giving 14 bytes in all.
        /// </summary>
        private struct GroupIconDirectoryEntry
        {
            private byte Width { get; }
            private byte Height { get; }
            private byte ColorCount { get; }
            private byte Reserved { get; }
            private ushort Planes { get; }
            private ushort BitCount { get; }
            private uint BytesInResource { get; }
            private ushort ResourceId { get; }

            public GroupIconDirectoryEntry(byte[] flattenedImage, IconDirectoryEntry entry, ushort resourceId)
            {
                // Size and bit depth come from decoding the image bytes themselves, not from the
                // file entry.
                var iconImageFrame = IconImageFrame.FromStream(flattenedImage);
                // The cast keeps the low 8 bits, so a width or height of 256 becomes 0.
                Width = (byte)iconImageFrame.Width;
                Height = (byte)iconImageFrame.Height;
                Reserved = entry.Reserved;
                Planes = entry.Planes;
                // When the frame reports -1 bits per pixel, the file entry's bit count is used
                // instead.
                if (iconImageFrame.BitsPerPixel != -1)
                {
                    BitCount = (ushort)iconImageFrame.BitsPerPixel;
                }
                else
                {
                    BitCount = entry.BitCount;
                }
                // The color count comes from the bit depth: 4 bits gives 1 << 4 = 16, 1 bit gives
                // 2, and 8 or more gives 0.
                ColorCount = (byte)(BitCount >= 8 ? 0 : (1 << BitCount));
                BytesInResource = entry.BytesInResource;
                ResourceId = resourceId;
            }

            /// <summary>
            /// Writes width, height, color count and reserved as single bytes, then planes, bit
            /// count, size and id in the machine's byte order.
            /// </summary>
            public IEnumerable<byte> FlattenData()
            {
                List<byte> flattenedData = new List<byte>
                {
                    Width,
                    Height,
                    ColorCount,
                    Reserved
                };
                flattenedData.AddRange(BitConverter.GetBytes(Planes));
                flattenedData.AddRange(BitConverter.GetBytes(BitCount));
                flattenedData.AddRange(BitConverter.GetBytes(BytesInResource));
                flattenedData.AddRange(BitConverter.GetBytes(ResourceId));
                return flattenedData;
            }
        }

        /// <summary>
        /// The group resource is reserved, type and entry count, followed by the 14-byte entries;
        /// three images give 6 + 3 × 14 = 48 bytes.
        /// </summary>
        private struct GroupIconDirectory
        {
            private readonly ushort _reserved;
            private readonly ushort _resourceType;
            private readonly List<GroupIconDirectoryEntry> _idEntries;

            public GroupIconDirectory(IEnumerable<byte[]> flattenedImages, IconDirectory iconDirectory)
            {
                _reserved = iconDirectory.Reserved;
                _resourceType = iconDirectory.ResourceType;
                _idEntries = new List<GroupIconDirectoryEntry>();
                var iconDirectoryEnumerator = iconDirectory.IconDirectoryEntries.GetEnumerator();
                var flattenedImagesEnumerator = flattenedImages.GetEnumerator();
                ushort resourceId = 1;
                // Walks the entries and images in step and stops at the shorter list; ids start at
                // 1 to match _resourceIds.
                while (iconDirectoryEnumerator.MoveNext() && flattenedImagesEnumerator.MoveNext())
                {
                    var iconDirectoryEntry = iconDirectoryEnumerator.Current;
                    GroupIconDirectoryEntry idEntry = new GroupIconDirectoryEntry(flattenedImagesEnumerator.Current,
                                                                                  iconDirectoryEntry, resourceId);
                    _idEntries.Add(idEntry);
                    resourceId++;
                }
            }

            public IEnumerable<byte> FlattenData()
            {
                var value = new List<byte>();
                value.AddRange(BitConverter.GetBytes(_reserved));
                value.AddRange(BitConverter.GetBytes(_resourceType));
                value.AddRange(BitConverter.GetBytes((ushort)_idEntries.Count));
                foreach (var idEntry in _idEntries)
                {
                    var flattenedChildData = idEntry.FlattenData();
                    value.AddRange(flattenedChildData);
                }
                return value;
            }
        }
    }
}

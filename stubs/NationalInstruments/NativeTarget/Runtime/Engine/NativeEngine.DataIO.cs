// Stand-in for the runtime engine: data files (the NCGData* exports).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using NationalInstruments.NativeTarget.Runtime.Marshaling;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>
    /// Data file exports. A data file holds groups; a group holds channels (one per data name),
    /// each a sequence of values of one element type; the file, its groups and its channels hold
    /// properties (name, type, value). Writing a 1D array adds its elements; writing any other
    /// type adds one value. Sessions of one path share the file, which is saved at that path on
    /// flush and on close (an empty path is a file in memory only), in this plain text form:
    /// <code>
    /// NTDATA 1 [streamed]          header; a streamed file refuses deletes
    /// time SECONDS FRACTION        the root time stamp of the last session that gave one, else of the file's creation
    /// property NAME TYPE VALUE     a property of the object above it (file, group or channel)
    /// group NAME
    /// channel NAME TYPE            TYPE is "-" for a channel that has no values yet
    /// value VALUE
    /// </code>
    /// Names and type texts are URI-escaped; values are Base64 of the engine's flat form.
    /// </summary>
    public sealed partial class NativeEngine
    {
        private const uint DataAppendValue = 1u;
        private const uint DataNewValue = 2u;
        private const uint DataIsNotData = 4u;
        private const string DataFileHeader = "NTDATA 1";
        private const string StringArrayTypeText = "{\"kind\":\"Array\",\"rank\":1,\"element\":{\"kind\":\"String\"}}";
        private const string VariantArrayTypeText = "{\"kind\":\"Array\",\"rank\":1,\"element\":{\"kind\":\"Variant\"}}";

        private readonly Dictionary<uint, DataSession> _dataSessions = new Dictionary<uint, DataSession>();
        private readonly Dictionary<string, DataFile> _openDataFiles = new Dictionary<string, DataFile>();
        private uint _lastDataRefNum;

        /// <summary>The open modes, numbered as the plug-in passes them.</summary>
        private enum DataOpenMode : short
        {
            Open = 0,
            OpenOrCreate = 1,
            CreateOrReplace = 2,
            Create = 3,
            Replace = 4,
            OpenReadOnly = 5,
        }

        public MgErr NCGDataOpen(string filePath, short mode, IntPtr timeStamp, out uint refNum)
        {
            refNum = 0;
            var openMode = (DataOpenMode)mode;
            if (!Enum.IsDefined(typeof(DataOpenMode), openMode))
            {
                return MgErr.MgArgErr;
            }
            lock (_lock)
            {
                DataFile file;
                if (string.IsNullOrEmpty(filePath))
                {
                    file = new DataFile(null);
                }
                else
                {
                    string path = Path.GetFullPath(filePath);
                    var error = _openDataFiles.TryGetValue(path, out file) ? ReopenDataFile(file, openMode) : OpenDataFile(path, openMode, out file);
                    if (error != MgErr.NoError)
                    {
                        return error;
                    }
                    _openDataFiles[path] = file;
                }
                if (timeStamp != IntPtr.Zero)
                {
                    file.TimeSeconds = Marshal.ReadInt64(timeStamp);
                    file.TimeFraction = unchecked((ulong)Marshal.ReadInt64(timeStamp, 8));
                }
                file.OpenCount++;
                refNum = ++_lastDataRefNum;
                _dataSessions[refNum] = new DataSession(file, openMode == DataOpenMode.OpenReadOnly);
            }
            return MgErr.NoError;
        }

        public void NCGDataClose(uint refNum)
        {
            lock (_lock)
            {
                if (!_dataSessions.TryGetValue(refNum, out var session))
                {
                    return;
                }
                _dataSessions.Remove(refNum);
                SaveDataFile(session);
                if (--session.File.OpenCount == 0 && session.File.Path != null)
                {
                    _openDataFiles.Remove(session.File.Path);
                }
            }
        }

        public void NCGDataFlush(uint refNum)
        {
            lock (_lock)
            {
                if (_dataSessions.TryGetValue(refNum, out var session))
                {
                    SaveDataFile(session);
                }
            }
        }

        public MgErr NCGDataWrite(uint refNum, string groupName, string dataName, uint flags, TdrPointer dataType, IntPtr data)
        {
            lock (_lock)
            {
                var error = FindWritableSession(refNum, out var session);
                if (error != MgErr.NoError)
                {
                    return error;
                }
                if (groupName == null || dataName == null)
                {
                    return MgErr.MgArgErr;
                }
                var type = FindType(dataType);
                var elementType = IsList(type) ? type.Element : type;
                var values = FlattenValues(type, data);
                var channel = session.File.GetOrAddGroup(groupName).GetOrAddChannel(dataName);
                if ((flags & DataAppendValue) != 0)
                {
                    if (channel.TypeText != null && !SameLayout(EngineType.Parse(channel.TypeText), elementType))
                    {
                        return MgErr.DataIOTypeMismatch;
                    }
                    channel.Values.AddRange(values);
                }
                else
                {
                    if ((flags & DataNewValue) != 0)
                    {
                        channel.Properties.Clear();
                    }
                    channel.Values = values;
                }
                channel.TypeText = elementType.Text;
                session.File.IsChanged = true;
            }
            return MgErr.NoError;
        }

        public MgErr NCGDataRead(uint refNum, string groupName, string dataName, uint flags, TdrPointer dataType, long index, long count, IntPtr data, out byte endOfFile, out TdrPointer dataTypeOut)
        {
            endOfFile = 0;
            dataTypeOut = TdrPointer.NullTdr;
            lock (_lock)
            {
                var error = FindChannel(refNum, groupName, dataName, out var channel);
                if (error != MgErr.NoError)
                {
                    return error;
                }
                if (channel.TypeText == null)
                {
                    return MgErr.DataIONotFound;
                }
                if (index < 0)
                {
                    return MgErr.MgArgErr;
                }
                var stored = EngineType.Parse(channel.TypeText);
                var type = dataType.IsNull() ? EngineType.Parse(ListTypeText(channel.TypeText)) : FindType(dataType);
                bool asList = IsList(type) && SameLayout(type.Element, stored);
                if (!asList && !SameLayout(type, stored))
                {
                    return MgErr.DataIOTypeMismatch;
                }
                int available = channel.Values.Count;
                long taken = !asList ? 1 : count < 0 ? Math.Max(0, available - index) : count;
                IntPtr buffer = DSNewPClr(new UIntPtr((ulong)type.Size));
                if (asList)
                {
                    IntPtr handle = type.NewArrayHandle(new[] { (int)taken }, this);
                    IntPtr elements = Marshal.ReadIntPtr(handle) + 4;
                    for (long i = 0; i < taken && index + i < available; i++)
                    {
                        UnflattenValue(type.Element, channel.Values[(int)(index + i)], elements + (int)i * type.Element.Size);
                    }
                    Marshal.WriteIntPtr(buffer, handle);
                }
                else if (index < available)
                {
                    UnflattenValue(type, channel.Values[(int)index], buffer);
                }
                Marshal.WriteIntPtr(data, buffer);
                endOfFile = index + taken >= available ? (byte)1 : (byte)0;
                dataTypeOut = NewType(type);
            }
            return MgErr.NoError;
        }

        public MgErr NCGDataGetDataType(uint refNum, string groupName, string dataName, uint flags, out TdrPointer dataTypeOut)
        {
            dataTypeOut = TdrPointer.NullTdr;
            lock (_lock)
            {
                var error = FindObject(refNum, groupName, dataName, out var item);
                if (error == MgErr.NoError && item is DataChannel channel && channel.TypeText != null)
                {
                    dataTypeOut = NewType(ListTypeText(channel.TypeText));
                }
                return error;
            }
        }

        public MgErr NCGDataGetFirstDimensionSize(uint refNum, string groupName, string dataName, out long count)
        {
            count = 0;
            lock (_lock)
            {
                var error = FindObject(refNum, groupName, dataName, out var item);
                if (error == MgErr.NoError)
                {
                    count = item is DataGroup group ? group.Channels.Count : item is DataChannel channel ? channel.Values.Count : 0;
                }
                return error;
            }
        }

        public MgErr NCGDataListContents(uint refNum, string groupName, string dataName, uint flags, IntPtr contentNames)
        {
            lock (_lock)
            {
                if (groupName == null && dataName != null)
                {
                    return MgErr.MgArgErr;
                }
                var error = FindObject(refNum, groupName, dataName, out var item);
                if (error != MgErr.NoError)
                {
                    return error;
                }
                var names = item is DataFile file ? file.Groups.Select(g => g.Name)
                    : item is DataGroup group ? group.Channels.Select(c => c.Name)
                    : new[] { item.Name };
                WriteStrings(contentNames, names.ToList());
            }
            return MgErr.NoError;
        }

        public MgErr NCGDataSetProperties(uint refNum, string groupName, string dataName, uint flags, IntPtr propNames, IntPtr propVals)
        {
            lock (_lock)
            {
                var error = FindWritableSession(refNum, out var session);
                if (error != MgErr.NoError)
                {
                    return error;
                }
                var names = ReadStrings(propNames);
                int valueCount = propVals == IntPtr.Zero ? 0 : Marshal.ReadInt32(Marshal.ReadIntPtr(propVals));
                if (names.Count != valueCount || (groupName == null && dataName != null))
                {
                    return MgErr.MgArgErr;
                }
                DataObject owner = session.File;
                if (groupName != null)
                {
                    var group = session.File.GetOrAddGroup(groupName);
                    owner = dataName == null ? (DataObject)group : group.GetOrAddChannel(dataName);
                }
                IntPtr values = valueCount == 0 ? IntPtr.Zero : Marshal.ReadIntPtr(propVals) + 4;
                for (int i = 0; i < names.Count; i++)
                {
                    bool full = EngineVariant.Read(values + i * IntPtr.Size, out var typeText, out var value);
                    owner.Properties.RemoveAll(p => p.Name == names[i]);
                    owner.Properties.Add(new DataProperty(names[i], full ? typeText : "{\"kind\":\"Void\"}", full ? value : new byte[0]));
                }
                session.File.IsChanged = true;
            }
            return MgErr.NoError;
        }

        public MgErr NCGDataGetProperties(uint refNum, string groupName, string dataName, uint flags, IntPtr propNames, IntPtr propVals)
        {
            lock (_lock)
            {
                var error = FindObject(refNum, groupName, dataName, out var owner);
                if (error != MgErr.NoError)
                {
                    return error;
                }
                WriteStrings(propNames, owner.Properties.Select(p => p.Name).ToList());
                var variants = EngineType.Parse(VariantArrayTypeText);
                variants.Release(propVals, this);
                IntPtr handle = variants.NewArrayHandle(new[] { owner.Properties.Count }, this);
                for (int i = 0; i < owner.Properties.Count; i++)
                {
                    var property = owner.Properties[i];
                    Marshal.WriteIntPtr(Marshal.ReadIntPtr(handle) + 4 + i * IntPtr.Size, EngineVariant.NewHandle(property.TypeText, property.Value, this));
                }
                Marshal.WriteIntPtr(propVals, handle);
            }
            return MgErr.NoError;
        }

        public MgErr NCGDataDelete(string filePath, string groupName, string dataName, uint flags)
        {
            if (string.IsNullOrEmpty(filePath) || (groupName == null && (dataName == null || (flags & DataIsNotData) == 0)))
            {
                return MgErr.MgArgErr;
            }
            lock (_lock)
            {
                string path = Path.GetFullPath(filePath);
                if (!_openDataFiles.TryGetValue(path, out var file))
                {
                    var error = OpenDataFile(path, DataOpenMode.Open, out file);
                    if (error != MgErr.NoError)
                    {
                        return error;
                    }
                }
                if (file.IsEmpty)
                {
                    return MgErr.TDMSFileEmpty;
                }
                if (file.IsStreamed)
                {
                    return MgErr.DataIONativeFileDeleteNotAllowed;
                }
                var groups = file.Groups.Where(g => groupName == null || g.Name == groupName).ToList();
                int removed = dataName == null
                    ? file.Groups.RemoveAll(g => g.Name == groupName)
                    : groups.Sum(g => g.Channels.RemoveAll(c => c.Name == dataName));
                if (removed == 0)
                {
                    return MgErr.DataIONotFound;
                }
                return file.TrySave() ? MgErr.NoError : MgErr.DataIONativeFileOpenFailed;
            }
        }

        public MgErr NCGDataRename(uint refNum, string groupName, string dataName, string newDataName, uint flags)
        {
            lock (_lock)
            {
                var error = FindWritableSession(refNum, out var session);
                if (error == MgErr.NoError)
                {
                    error = FindChannel(refNum, groupName, dataName, out var channel);
                    if (error == MgErr.NoError)
                    {
                        error = Rename(session.File, session.File.FindGroup(groupName).Channels, channel, newDataName);
                    }
                }
                return error;
            }
        }

        public MgErr NCGDataGroupRename(uint refNum, string groupName, string newGroupName, uint flags)
        {
            lock (_lock)
            {
                var error = FindWritableSession(refNum, out var session);
                if (error == MgErr.NoError)
                {
                    var group = session.File.FindGroup(groupName);
                    error = group == null ? MgErr.DataIONotFound : Rename(session.File, session.File.Groups, group, newGroupName);
                }
                return error;
            }
        }

        private static MgErr Rename<T>(DataFile file, List<T> siblings, T item, string newName) where T : DataObject
        {
            if (newName == null)
            {
                return MgErr.MgArgErr;
            }
            if (siblings.Any(s => s.Name == newName && s != item))
            {
                return MgErr.DataIONameInUse;
            }
            item.Name = newName;
            file.IsChanged = true;
            return MgErr.NoError;
        }

        private static MgErr OpenDataFile(string path, DataOpenMode mode, out DataFile file)
        {
            file = null;
            bool exists = File.Exists(path);
            if (!exists && (mode == DataOpenMode.Open || mode == DataOpenMode.OpenReadOnly || mode == DataOpenMode.Replace))
            {
                return MgErr.InvalidFile;
            }
            if (exists && mode == DataOpenMode.Create)
            {
                return MgErr.DataIOFileExists;
            }
            if (exists && (mode == DataOpenMode.Open || mode == DataOpenMode.OpenOrCreate || mode == DataOpenMode.OpenReadOnly))
            {
                file = DataFile.TryLoad(path);
                return file == null ? MgErr.DataIONativeFileOpenFailed : MgErr.NoError;
            }
            file = new DataFile(path);
            return file.TrySave() ? MgErr.NoError : MgErr.DataIONativeFileOpenFailed;
        }

        private static MgErr ReopenDataFile(DataFile file, DataOpenMode mode)
        {
            switch (mode)
            {
                case DataOpenMode.Create:
                    return MgErr.DataIOFileExists;
                case DataOpenMode.CreateOrReplace:
                case DataOpenMode.Replace:
                    file.Clear();
                    return file.TrySave() ? MgErr.NoError : MgErr.DataIONativeFileOpenFailed;
                default:
                    return MgErr.NoError;
            }
        }

        private static void SaveDataFile(DataSession session)
        {
            if (!session.IsReadOnly && session.File.IsChanged)
            {
                session.File.TrySave();
            }
        }

        private MgErr FindWritableSession(uint refNum, out DataSession session)
        {
            if (!_dataSessions.TryGetValue(refNum, out session))
            {
                return MgErr.MgArgErr;
            }
            return session.IsReadOnly ? MgErr.DataIOFileReadOnly : MgErr.NoError;
        }

        /// <summary>The file (both names null), a group (data name null) or a channel.</summary>
        private MgErr FindObject(uint refNum, string groupName, string dataName, out DataObject item)
        {
            item = null;
            if (!_dataSessions.TryGetValue(refNum, out var session))
            {
                return MgErr.MgArgErr;
            }
            if (groupName == null)
            {
                item = dataName == null ? session.File : null;
                return dataName == null ? MgErr.NoError : MgErr.MgArgErr;
            }
            var group = session.File.FindGroup(groupName);
            item = dataName == null ? (DataObject)group : group?.Channels.FirstOrDefault(c => c.Name == dataName);
            return item == null ? MgErr.DataIONotFound : MgErr.NoError;
        }

        private MgErr FindChannel(uint refNum, string groupName, string dataName, out DataChannel channel)
        {
            DataObject item = null;
            var error = dataName == null ? MgErr.MgArgErr : FindObject(refNum, groupName, dataName, out item);
            channel = item as DataChannel;
            return error;
        }

        private static bool IsList(EngineType type) => type.Kind == "Array" && type.Rank == 1;

        private static string ListTypeText(string elementTypeText) => "{\"kind\":\"Array\",\"rank\":1,\"element\":" + elementTypeText + "}";

        /// <summary>True when data of the two types is laid out alike (names aside).</summary>
        private static bool SameLayout(EngineType a, EngineType b)
        {
            if (a == null || b == null)
            {
                return a == b;
            }
            return a.Kind == b.Kind && a.Rank == b.Rank && a.Signed == b.Signed && a.WordLength == b.WordLength
                && a.IntegerWordLength == b.IntegerWordLength && a.OverflowIncluded == b.OverflowIncluded
                && a.Fields.Count == b.Fields.Count && a.Fields.Zip(b.Fields, (x, y) => SameLayout(x.Value, y.Value)).All(same => same)
                && SameLayout(a.Element, b.Element) && SameLayout(a.Underlying, b.Underlying);
        }

        /// <summary>The values data of <paramref name="type"/> adds to a channel, each flattened.</summary>
        private List<byte[]> FlattenValues(EngineType type, IntPtr data)
        {
            if (!IsList(type))
            {
                return new List<byte[]> { FlattenValue(type, data) };
            }
            IntPtr handle = Marshal.ReadIntPtr(data);
            IntPtr block = handle == IntPtr.Zero ? IntPtr.Zero : Marshal.ReadIntPtr(handle);
            int count = block == IntPtr.Zero ? 0 : type.ElementCount(block);
            return Enumerable.Range(0, count).Select(i => FlattenValue(type.Element, block + 4 + i * type.Element.Size)).ToList();
        }

        private static byte[] FlattenValue(EngineType type, IntPtr data)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream))
            {
                type.Flatten(data, writer);
            }
            return stream.ToArray();
        }

        private void UnflattenValue(EngineType type, byte[] value, IntPtr data)
        {
            using (var reader = new BinaryReader(new MemoryStream(value)))
            {
                type.Unflatten(reader, data, this);
            }
        }

        /// <summary>Replaces the string array in <paramref name="slot"/> with one holding <paramref name="strings"/>.</summary>
        private void WriteStrings(IntPtr slot, IList<string> strings)
        {
            var type = EngineType.Parse(StringArrayTypeText);
            type.Release(slot, this);
            IntPtr handle = type.NewArrayHandle(new[] { strings.Count }, this);
            for (int i = 0; i < strings.Count; i++)
            {
                Marshal.WriteIntPtr(Marshal.ReadIntPtr(handle) + 4 + i * IntPtr.Size, NewStringHandle(strings[i]));
            }
            Marshal.WriteIntPtr(slot, handle);
        }

        /// <summary>The strings of a string array handle.</summary>
        private static List<string> ReadStrings(IntPtr handle)
        {
            var strings = new List<string>();
            IntPtr block = handle == IntPtr.Zero ? IntPtr.Zero : Marshal.ReadIntPtr(handle);
            int count = block == IntPtr.Zero ? 0 : Marshal.ReadInt32(block);
            for (int i = 0; i < count; i++)
            {
                IntPtr text = Marshal.ReadIntPtr(block + 4 + i * IntPtr.Size);
                IntPtr textBlock = text == IntPtr.Zero ? IntPtr.Zero : Marshal.ReadIntPtr(text);
                var bytes = new byte[textBlock == IntPtr.Zero ? 0 : Marshal.ReadInt32(textBlock)];
                if (bytes.Length > 0)
                {
                    Marshal.Copy(textBlock + 4, bytes, 0, bytes.Length);
                }
                strings.Add(Encoding.UTF8.GetString(bytes));
            }
            return strings;
        }

        private sealed class DataSession
        {
            public DataSession(DataFile file, bool isReadOnly)
            {
                File = file;
                IsReadOnly = isReadOnly;
            }

            public DataFile File { get; }

            public bool IsReadOnly { get; }
        }

        private sealed class DataProperty
        {
            public DataProperty(string name, string typeText, byte[] value)
            {
                Name = name;
                TypeText = typeText;
                Value = value;
            }

            public string Name { get; }

            public string TypeText { get; }

            public byte[] Value { get; }
        }

        private class DataObject
        {
            public string Name { get; set; }

            public List<DataProperty> Properties { get; } = new List<DataProperty>();
        }

        private sealed class DataChannel : DataObject
        {
            /// <summary>The element type's text; null before the first write.</summary>
            public string TypeText { get; set; }

            public List<byte[]> Values { get; set; } = new List<byte[]>();
        }

        private sealed class DataGroup : DataObject
        {
            public List<DataChannel> Channels { get; } = new List<DataChannel>();

            public DataChannel GetOrAddChannel(string name)
            {
                var channel = Channels.FirstOrDefault(c => c.Name == name);
                if (channel == null)
                {
                    Channels.Add(channel = new DataChannel { Name = name });
                }
                return channel;
            }
        }

        private sealed class DataFile : DataObject
        {
            public DataFile(string path)
            {
                Path = path;
                StampNow();
            }

            /// <summary>The full path; null for a file in memory only.</summary>
            public string Path { get; }

            public List<DataGroup> Groups { get; } = new List<DataGroup>();

            public long TimeSeconds { get; set; }

            public ulong TimeFraction { get; set; }

            /// <summary>True for a file written as a stream, from which nothing may be deleted.</summary>
            public bool IsStreamed { get; private set; }

            /// <summary>True for a file of no bytes (not yet written by this engine).</summary>
            public bool IsEmpty { get; private set; }

            public bool IsChanged { get; set; }

            public int OpenCount { get; set; }

            public DataGroup FindGroup(string name) => Groups.FirstOrDefault(g => g.Name == name);

            public DataGroup GetOrAddGroup(string name)
            {
                var group = FindGroup(name);
                if (group == null)
                {
                    Groups.Add(group = new DataGroup { Name = name });
                }
                return group;
            }

            public void Clear()
            {
                Groups.Clear();
                Properties.Clear();
                IsStreamed = false;
                IsChanged = true;
                StampNow();
            }

            /// <summary>A new or replaced file has the current time until a session gives it one.</summary>
            private void StampNow()
            {
                var now = NativeMarshal.FromDateTime(DateTime.UtcNow);
                TimeSeconds = now.WholeSeconds;
                TimeFraction = now.FractionalSeconds;
            }

            /// <summary>Writes the file at its path; false when it can't be written. A file in memory only is not written.</summary>
            public bool TrySave()
            {
                if (Path == null)
                {
                    return true;
                }
                var text = new StringBuilder(DataFileHeader).Append(IsStreamed ? " streamed" : "").Append('\n');
                text.Append("time ").Append(TimeSeconds).Append(' ').Append(TimeFraction).Append('\n');
                AppendProperties(text, this);
                foreach (var group in Groups)
                {
                    text.Append("group ").Append(Escape(group.Name)).Append('\n');
                    AppendProperties(text, group);
                    foreach (var channel in group.Channels)
                    {
                        text.Append("channel ").Append(Escape(channel.Name)).Append(' ').Append(channel.TypeText == null ? "-" : Escape(channel.TypeText)).Append('\n');
                        AppendProperties(text, channel);
                        channel.Values.ForEach(v => text.Append("value ").Append(Convert.ToBase64String(v)).Append('\n'));
                    }
                }
                try
                {
                    File.WriteAllText(Path, text.ToString(), new UTF8Encoding(false));
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    return false;
                }
                IsEmpty = false;
                IsChanged = false;
                return true;
            }

            /// <summary>Reads the file at <paramref name="path"/>; null when it can't be read or is not a data file.</summary>
            public static DataFile TryLoad(string path)
            {
                var file = new DataFile(path);
                try
                {
                    var lines = File.ReadAllLines(path, Encoding.UTF8);
                    file.IsEmpty = lines.Length == 0;
                    if (file.IsEmpty)
                    {
                        return file;
                    }
                    var header = lines[0].Split(' ');
                    if (header.Length > 3 || string.Join(" ", header.Take(2)) != DataFileHeader || (header.Length == 3 && header[2] != "streamed"))
                    {
                        return null;
                    }
                    file.IsStreamed = header.Length == 3;
                    DataObject owner = file;
                    DataGroup group = null;
                    DataChannel channel = null;
                    foreach (var line in lines.Skip(1).Where(l => l.Length > 0))
                    {
                        var parts = line.Split(' ');
                        switch (parts[0])
                        {
                            case "time":
                                file.TimeSeconds = long.Parse(parts[1]);
                                file.TimeFraction = ulong.Parse(parts[2]);
                                break;
                            case "property":
                                owner.Properties.Add(new DataProperty(Unescape(parts[1]), Unescape(parts[2]), Convert.FromBase64String(parts[3])));
                                break;
                            case "group":
                                file.Groups.Add(group = new DataGroup { Name = Unescape(parts[1]) });
                                owner = group;
                                break;
                            case "channel":
                                group.Channels.Add(channel = new DataChannel { Name = Unescape(parts[1]), TypeText = parts[2] == "-" ? null : Unescape(parts[2]) });
                                owner = channel;
                                break;
                            case "value":
                                channel.Values.Add(Convert.FromBase64String(parts[1]));
                                break;
                            default:
                                return null;
                        }
                    }
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException || e is FormatException
                    || e is IndexOutOfRangeException || e is NullReferenceException || e is OverflowException)
                {
                    return null;
                }
                return file;
            }

            private static void AppendProperties(StringBuilder text, DataObject owner)
            {
                foreach (var property in owner.Properties)
                {
                    text.Append("property ").Append(Escape(property.Name)).Append(' ').Append(Escape(property.TypeText)).Append(' ')
                        .Append(Convert.ToBase64String(property.Value)).Append('\n');
                }
            }

            private static string Escape(string text) => Uri.EscapeDataString(text);

            private static string Unescape(string text) => Uri.UnescapeDataString(text);
        }
    }
}

// Stand-in for the runtime engine: its code generator's exports (compile VIs and classes, build LEIFs).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using NationalInstruments.Compiler;
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>
    /// Code generator exports. A "compiled" VI or class is what the plug-in handed over, kept as the
    /// flattened object; no machine code is made.
    /// </summary>
    public sealed partial class NativeEngine
    {
        /// <summary>The version of the code generator's API.</summary>
        public const uint CompilerApiVersion = 0x01000000;

        private static readonly IntPtr _application = (IntPtr)0x4D474150;
        private readonly List<string[]> _udrClasses = new List<string[]>();
        private readonly List<string[]> _udrEvents = new List<string[]>();
        private readonly Dictionary<uint, string> _uiEventParameters = new Dictionary<uint, string>();
        private NativeLVContext _compileContext;

        /// <summary>The application instance of the engine.</summary>
        public IntPtr MGApp() => _application;

        public uint MGGetAppAPIVersion(IntPtr application) => application == _application ? CompilerApiVersion : 0u;

        public MgErr NCGGetCompileLVContext(out IntPtr context)
        {
            lock (_lock)
            {
                if (_compileContext.Value == IntPtr.Zero)
                {
                    _compileContext = NCGAllocateLVContext("compile");
                }
                context = _compileContext.Value;
            }
            return MgErr.NoError;
        }

        private const int IndicatorConfiguration = (int)Dfir.DataItemConnectorPaneConfiguration.Indicator;
        private const int ValueCopyPassingRule = (int)DataTypes.NIParameterPassingRule.ValueCopy;

        /// <summary>The first text of a flattened VI the engine compiled.</summary>
        public const string FlattenedVIMagic = "NCGVI";

        /// <summary>
        /// Compiles a VI: keeps the serialized DFIR and every value the DFIR refers to (each "v" index of a
        /// constant or data item, fetched once through <paramref name="marshalValue"/> into data of the type
        /// its object names under "T") as the flattened VI. Its form (BinaryWriter, UTF-8): the text
        /// <see cref="FlattenedVIMagic"/>, the serialized DFIR, the declaring class name ("" for none), the
        /// number of values, then per value its index, its type text and its data flattened by the type
        /// (int32 length first). The checksum is taken over that form. The connector pane settings are
        /// computed from <paramref name="info"/> (0x100 async wires, 0x200 not reentrant, 0x400 subroutine), the
        /// settings of each connector pane index from the VI's data items (0x100 an indicator, 0x8000 passed by
        /// value copy). <typeparamref name="TInfo"/> is the plug-in's compile information struct.
        /// </summary>
        public MgErr NCGCompile<TInfo>(object serializedDfir, Delegate marshalValue, CodeId codeID, ref TInfo info,
            object classLinkIdentityName, out NativeFlattenedObjectBuffer flattenedVI, out uint cptmSettings, out int checksum,
            uint[] parameterSettings)
        {
            flattenedVI = default(NativeFlattenedObjectBuffer);
            cptmSettings = 0;
            checksum = 0;
            string json = serializedDfir?.ToString() ?? string.Empty;
            Dictionary<string, object> vi;
            try
            {
                vi = EngineJson.Parse(json) as Dictionary<string, object>;
            }
            catch (FormatException)
            {
                return MgErr.MgArgErr;
            }
            if (vi == null)
            {
                return MgErr.MgArgErr;
            }
            var values = new SortedDictionary<int, string>();
            CollectValueTypes(vi, values);

            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                writer.Write(FlattenedVIMagic);
                writer.Write(json);
                writer.Write(classLinkIdentityName?.ToString() ?? string.Empty);
                writer.Write(values.Count);
                foreach (var value in values)
                {
                    writer.Write(value.Key);
                    writer.Write(value.Value);
                    byte[] data = MarshalOneValue(value.Key, value.Value, marshalValue);
                    writer.Write(data.Length);
                    writer.Write(data);
                }
            }
            byte[] bytes = stream.ToArray();
            checksum = Checksum(bytes);
            cptmSettings = ConnectorPaneSettingsOf(info);
            FillParameterSettings(vi, parameterSettings);
            flattenedVI = new NativeFlattenedObjectBuffer(NewHandle(bytes));
            return MgErr.NoError;
        }

        /// <summary>Finds each object with a value index "v" and the type text of its value: its own "T", else its output terminal's.</summary>
        private static void CollectValueTypes(object json, SortedDictionary<int, string> values)
        {
            if (json is List<object> list)
            {
                list.ForEach(item => CollectValueTypes(item, values));
                return;
            }
            if (!(json is Dictionary<string, object> item))
            {
                return;
            }
            if (item.TryGetValue("v", out var index) && index is long)
            {
                object type = item.TryGetValue("T", out var own) ? own
                    : (item.TryGetValue("o", out var outputs) && outputs is List<object> terminals && terminals.Count > 0
                        ? ((Dictionary<string, object>)terminals[0])["T"] : null);
                values[(int)(long)index] = type as string ?? throw new FormatException("The value " + index + " has no type.");
            }
            foreach (var child in item.Values)
            {
                CollectValueTypes(child, values);
            }
        }

        /// <summary>Asks the plug-in for value <paramref name="id"/> into default data of its type and flattens what it wrote.</summary>
        private byte[] MarshalOneValue(int id, string typeText, Delegate marshalValue)
        {
            TdrPointer tdr = NewType(typeText);
            EngineType type = FindType(tdr);
            IntPtr data = DSNewPtr(type.Size);
            try
            {
                NCGInflateDefaultData(tdr, data);
                marshalValue.DynamicInvoke(id, data, tdr);
                var stream = new MemoryStream();
                using (var writer = new BinaryWriter(stream))
                {
                    type.Flatten(data, writer);
                }
                return stream.ToArray();
            }
            finally
            {
                type.Release(data, this);
                DSDisposePointer(data);
                DisposeType(tdr);
            }
        }

        private static uint ConnectorPaneSettingsOf<TInfo>(TInfo info)
        {
            bool Flag(string name) => typeof(TInfo).GetField(name)?.GetValue(info) is bool set && set;
            uint settings = 0;
            if (Flag("DfirContainsAsyncWires"))
            {
                settings |= 0x100;
            }
            if (!Flag("IsReentrantVI"))
            {
                settings |= 0x200;
            }
            if (Flag("IsSubroutine"))
            {
                settings |= 0x400;
            }
            return settings;
        }

        /// <summary>The settings of each connector pane index of the VI's data items ("I": "i" index, "c" 1 control / 2 indicator, "p" passing rule).</summary>
        private static void FillParameterSettings(Dictionary<string, object> vi, uint[] parameterSettings)
        {
            if (parameterSettings == null || !vi.TryGetValue("I", out var items) || !(items is List<object> list))
            {
                return;
            }
            foreach (var item in list.OfType<Dictionary<string, object>>())
            {
                int index = item.TryGetValue("i", out var i) ? Convert.ToInt32(i) : -1;
                if (index < 0 || index >= parameterSettings.Length)
                {
                    continue;
                }
                uint settings = item.TryGetValue("c", out var c) && Convert.ToInt32(c) == IndicatorConfiguration ? 0x100u : 0u;
                if (item.TryGetValue("p", out var p) && Convert.ToInt32(p) == ValueCopyPassingRule)
                {
                    settings |= 0x8000;
                }
                parameterSettings[index] = settings;
            }
        }

        /// <summary>
        /// Compiles a class: keeps its private data type text as the flattened class, and, when the plug-in gives a
        /// <paramref name="marshalValue"/>, the default data it writes (value 0) flattened, in Base64 on a line "default: ...".
        /// </summary>
        public MgErr NCGCompileClass(object classXml, int classXmlLength, object linkIdentityName, Delegate marshalValue, CodeId codeId,
            out NativeFlattenedObjectBuffer classBuffer, out int classBufferLength)
        {
            string privateData = classXml?.ToString() ?? string.Empty;
            if (marshalValue != null)
            {
                privateData += "\ndefault: " + Convert.ToBase64String(MarshalOneValue(0, privateData, marshalValue));
            }
            byte[] bytes = Encoding.UTF8.GetBytes(privateData);
            classBuffer = new NativeFlattenedObjectBuffer(NewHandle(bytes));
            classBufferLength = bytes.Length;
            return MgErr.NoError;
        }

        /// <summary>
        /// Builds a LEIF: a pointer (freed by the caller with DSDisposePointer) holding each list of
        /// names and objects, in the order given.
        /// </summary>
        public MgErr NCGBuildLEIF(int itemCount, IntPtr[] viQualifiedNamesArray, IntPtr[] viObjArray,
            int typeCount, IntPtr[] typeQualifiedNamesArray, IntPtr[] typeObjArray, string jsonifiedBuildSpec,
            int componentDependencyCount, IntPtr[] componentDependencyNamesArray,
            int sharedLibraryDependecyCount, IntPtr[] sharedLibraryDependencyRelativePathsArray,
            int topLevelCount, IntPtr[] topLevelVINamesArray, int exportedCount, IntPtr[] exportedVINamesArray,
            out int length, out IntPtr data)
        {
            var stream = new MemoryStream();
            using (var writer = new BinaryWriter(stream, Encoding.UTF8))
            {
                writer.Write("LEIF");
                writer.Write(jsonifiedBuildSpec ?? string.Empty);
                WriteObjects(writer, itemCount, viQualifiedNamesArray, viObjArray);
                WriteObjects(writer, typeCount, typeQualifiedNamesArray, typeObjArray);
                WriteNames(writer, componentDependencyCount, componentDependencyNamesArray);
                WriteNames(writer, sharedLibraryDependecyCount, sharedLibraryDependencyRelativePathsArray);
                WriteNames(writer, topLevelCount, topLevelVINamesArray);
                WriteNames(writer, exportedCount, exportedVINamesArray);
            }
            byte[] bytes = stream.ToArray();
            data = DSNewPtr(bytes.Length);
            Marshal.Copy(bytes, 0, data, bytes.Length);
            length = bytes.Length;
            return MgErr.NoError;
        }

        private void WriteObjects(BinaryWriter writer, int count, IntPtr[] names, IntPtr[] objects)
        {
            writer.Write(count);
            for (int i = 0; i < count; i++)
            {
                writer.Write(Utf8Marshaler.NativeToString(names[i]));
                byte[] bytes = ReadHandle(objects[i]);
                writer.Write(bytes.Length);
                writer.Write(bytes);
            }
        }

        private static void WriteNames(BinaryWriter writer, int count, IntPtr[] names)
        {
            writer.Write(count);
            for (int i = 0; i < count; i++)
            {
                writer.Write(Utf8Marshaler.NativeToString(names[i]));
            }
        }

        /// <summary>Adds (or replaces) a named resource in a resource file, creating the file when missing.</summary>
        public MgErr NCGAddELFResource(string elfFilePath, string resourceName, byte[] resourcePtr, uint resourceLength)
        {
            try
            {
                var resources = ReadResources(elfFilePath);
                resources[resourceName] = resourcePtr.Take((int)resourceLength).ToArray();
                using (var writer = new BinaryWriter(File.Create(elfFilePath), Encoding.UTF8))
                {
                    writer.Write(resources.Count);
                    foreach (var resource in resources)
                    {
                        writer.Write(resource.Key);
                        writer.Write(resource.Value.Length);
                        writer.Write(resource.Value);
                    }
                }
                return MgErr.NoError;
            }
            catch (IOException)
            {
                return MgErr.InvalidFile;
            }
        }

        /// <summary>Reads a named resource into an engine pointer (freed by the caller with DSDisposePointer).</summary>
        public MgErr NCGGetELFResource(string elfFilePath, string resourceName, out IntPtr outputResourcePtr, out uint outputResourceLength)
        {
            outputResourcePtr = IntPtr.Zero;
            outputResourceLength = 0;
            if (!File.Exists(elfFilePath))
            {
                return MgErr.FileNotFound;
            }
            try
            {
                if (!ReadResources(elfFilePath).TryGetValue(resourceName, out var bytes))
                {
                    return MgErr.MgArgErr;
                }
                outputResourcePtr = DSNewPtr(bytes.Length);
                Marshal.Copy(bytes, 0, outputResourcePtr, bytes.Length);
                outputResourceLength = (uint)bytes.Length;
                return MgErr.NoError;
            }
            catch (IOException)
            {
                return MgErr.InvalidFile;
            }
        }

        private static Dictionary<string, byte[]> ReadResources(string path)
        {
            var resources = new Dictionary<string, byte[]>();
            if (File.Exists(path))
            {
                using (var reader = new BinaryReader(File.OpenRead(path), Encoding.UTF8))
                {
                    int count = reader.ReadInt32();
                    for (int i = 0; i < count; i++)
                    {
                        string name = reader.ReadString();
                        resources[name] = reader.ReadBytes(reader.ReadInt32());
                    }
                }
            }
            return resources;
        }

        public MgErr NCGUdrRegisterClass(int udrKind, string udrNamespace, string udrClass, string udrParentClass, string libraryPathName,
            string openFunction, string openWithContextFunction, string closeFunction, string flattenFunction, string unflattenFunction,
            string flattenDuplicateFunction, string eventRegistrationFunction, string eventRegistrationCompleteFunction,
            string eventFreeFunction, string nameToCompiledNameFunction, int cleanUpProcCleanUpStyle, bool caseSensitive, bool scopeToProject)
        {
            if (string.IsNullOrEmpty(udrClass))
            {
                return MgErr.MgArgErr;
            }
            lock (_lock)
            {
                _udrClasses.Add(new[] { udrKind.ToString(), udrNamespace, udrClass, udrParentClass, libraryPathName });
            }
            return MgErr.NoError;
        }

        public MgErr NCGUdrRegisterEventWithClass(int udrKind, string udrNamespace, string udrClass, int eventCode, string parametersFlags, string parametersType)
        {
            lock (_lock)
            {
                if (!_udrClasses.Any(c => c[1] == udrNamespace && c[2] == udrClass))
                {
                    return MgErr.MgArgErr;
                }
                _udrEvents.Add(new[] { udrNamespace, udrClass, eventCode.ToString(), parametersFlags, parametersType });
            }
            return MgErr.NoError;
        }

        public MgErr NCGRegisterUIEventParameters(uint eventId, int sourceId, int dynamicEventIndex, string jsonStringEncodedTDR)
        {
            lock (_lock)
            {
                _uiEventParameters[eventId] = jsonStringEncodedTDR;
            }
            return MgErr.NoError;
        }

        private static int Checksum(byte[] bytes)
        {
            unchecked
            {
                int hash = (int)2166136261;
                foreach (byte b in bytes)
                {
                    hash = (hash ^ b) * 16777619;
                }
                return hash;
            }
        }
    }
}

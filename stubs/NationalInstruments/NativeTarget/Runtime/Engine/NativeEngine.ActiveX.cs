// Stand-in for the runtime engine: the ActiveX (automation) exports, answered from type library description files.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using Microsoft.Win32;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>
    /// ActiveX exports. A type library is found through the registry (HKEY_CLASSES_ROOT\TypeLib\{GUID}\
    /// major.minor in hex, a language subkey, its win64 or win32 key naming the file) and read from
    /// that file (see <see cref="AutomationTypeLibrary"/>). The answers are the structures the plug-in
    /// reads, laid out as below; their strings and arrays are COM task memory, which the plug-in frees,
    /// and each type in them is a new type reference, which the plug-in releases. Enum values and
    /// class identities (omids) stay the engine's.
    /// </summary>
    public sealed partial class NativeEngine
    {
        private const int ParameterIn = 0x1, ParameterOut = 0x2, ParameterIsEnum = 0x800, PropertyIsEnum = 0x800;

        private readonly Dictionary<string, AutomationTypeLibrary> _typeLibraries = new Dictionary<string, AutomationTypeLibrary>();
        private readonly Dictionary<IntPtr, Omid> _omids = new Dictionary<IntPtr, Omid>();
        private readonly Dictionary<string, IntPtr> _enumValues = new Dictionary<string, IntPtr>();

        public MgErr NCGGetAutomationTypeLibrariesInfo(IntPtr typeLibraryInformation)
        {
            var found = new List<(AutomationTypeLibrary Library, string Path)>();
            using (RegistryKey typeLibs = Registry.ClassesRoot.OpenSubKey("TypeLib"))
            {
                foreach (string guidName in typeLibs?.GetSubKeyNames() ?? new string[0])
                {
                    using (RegistryKey versions = typeLibs.OpenSubKey(guidName))
                    {
                        foreach (string version in versions.GetSubKeyNames())
                        {
                            string[] numbers = version.Split('.');
                            if (Guid.TryParse(guidName, out Guid guid) && numbers.Length == 2)
                            {
                                int major = Convert.ToInt32(numbers[0], 16), minor = Convert.ToInt32(numbers[1], 16);
                                var library = LoadTypeLibrary(guid, major, minor, out string path);
                                if (library != null)
                                {
                                    found.Add((library, path));
                                }
                            }
                        }
                    }
                }
            }
            var entries = found.Select(f => new NativeTypeLibrary
            {
                LibraryName = Marshal.StringToCoTaskMemAnsi(f.Library.Name),
                FilePath = Marshal.StringToCoTaskMemAnsi(f.Path),
                MajorVersion = f.Library.MajorVersion,
                MinorVersion = f.Library.MinorVersion,
                NumberOfClasses = (uint)(f.Library.Interfaces.Count + f.Library.Classes.Count),
                TypeLibraryGuid = f.Library.Guid,
            }).ToList();
            Marshal.StructureToPtr(new NativeCountedArray { Count = entries.Count, Array = NewCoTaskMemArray(entries) }, typeLibraryInformation, false);
            return MgErr.NoError;
        }

        public MgErr NCGLoadAutomationLibraryInfo<TLibraryInfo>(ref TLibraryInfo typeLibraryInformation, ref Guid typeLibGuid, int majorVersion, int minorVersion)
        {
            var library = LoadTypeLibrary(typeLibGuid, majorVersion, minorVersion, out _);
            if (library == null)
            {
                return MgErr.FileNotFound;
            }
            var entries = library.Interfaces.Select(i => NewOmidInformation(library, i.Name, i.Guid, Guid.Empty, new List<Guid>()))
                .Concat(library.Classes.Select(c => NewOmidInformation(library, c.Name, DefaultInterface(library, c).Guid, c.Guid,
                    c.Interfaces.Select(name => InterfaceNamed(library, name).Guid).ToList())))
                .ToList();
            typeLibraryInformation = Relayout<NativeCountedArray, TLibraryInfo>(new NativeCountedArray { Count = entries.Count, Array = NewCoTaskMemArray(entries) });
            return MgErr.NoError;
        }

        public MgErr NCGLoadAutomationTypeInfo(IntPtr typePointer, Guid typeLibGuid, int majorVersion, int minorVersion, Guid interfaceGuid, Guid coClassGuid)
        {
            var library = LoadTypeLibrary(typeLibGuid, majorVersion, minorVersion, out _);
            var iface = library == null ? null : FindInterface(library, interfaceGuid, coClassGuid);
            if (iface == null)
            {
                return library == null ? MgErr.FileNotFound : MgErr.MgArgErr;
            }
            var properties = iface.Properties.Select(p => new NativeProperty
            {
                HelpDescription = NewCoTaskMemStringOrNull(p.Help),
                DataName = Marshal.StringToCoTaskMemAnsi(p.Name),
                ShortName = Marshal.StringToCoTaskMemAnsi(p.Name),
                LongName = Marshal.StringToCoTaskMemAnsi(p.Name),
                ReadWritePolicy = (ushort)(p.Access == "read" ? 1 : p.Access == "write" ? 2 : 0),
                Flags = library.FindEnum(p.Type) != null ? PropertyIsEnum : 0,
                PropertyTdr = NewAutomationType(library, p.Type),
            }).ToList();
            var methods = iface.Methods.Select(m =>
            {
                // Parameter 0 is the return value.
                var parameters = new[] { new AutomationTypeLibrary.Parameter("out", m.Type, "return value", true) }.Concat(m.Parameters).ToList();
                return new NativeMethod
                {
                    HelpDescription = NewCoTaskMemStringOrNull(m.Help),
                    DataName = Marshal.StringToCoTaskMemAnsi(m.Name),
                    ShortName = Marshal.StringToCoTaskMemAnsi(m.Name),
                    LongName = Marshal.StringToCoTaskMemAnsi(m.Name),
                    NumberOfParameters = parameters.Count,
                    Parameters = NewCoTaskMemArray(parameters.Select(p => NewParameter(library, p)).ToList()),
                };
            }).ToList();
            var events = iface.Events.Select(e =>
            {
                // Every event's data starts with its source, type, time and the control it belongs to.
                var parameters = new[]
                {
                    new AutomationTypeLibrary.Parameter("in", "Int32", "Source", true),
                    new AutomationTypeLibrary.Parameter("in", "UInt32", "Type", true),
                    new AutomationTypeLibrary.Parameter("in", "UInt32", "Time", true),
                    new AutomationTypeLibrary.Parameter("in", iface.Name, "CtlRef", true),
                }.Concat(e.Parameters).ToList();
                return new NativeEvent
                {
                    HelpDescription = NewCoTaskMemStringOrNull(e.Help),
                    DataName = Marshal.StringToCoTaskMemAnsi(e.Name),
                    ShortName = Marshal.StringToCoTaskMemAnsi(e.Name),
                    LongName = Marshal.StringToCoTaskMemAnsi(e.Name),
                    EventCode = e.EventCode,
                    IsFilterEvent = e.IsFilter ? 1 : 0,
                    NumberOfParameters = parameters.Count,
                    Parameters = NewCoTaskMemArray(parameters.Select(p => NewParameter(library, p)).ToList()),
                };
            }).ToList();
            Marshal.StructureToPtr(new NativeTypeInfo
            {
                NumberOfProperties = properties.Count,
                Properties = NewCoTaskMemArray(properties),
                NumberOfMethods = methods.Count,
                Methods = NewCoTaskMemArray(methods),
                NumberOfEvents = events.Count,
                Events = NewCoTaskMemArray(events),
            }, typePointer, false);
            return MgErr.NoError;
        }

        /// <summary>The class identity (omid) of an ActiveX refnum type; false for any other type.</summary>
        public bool NCGGetAutoOMIdFromTDR(TdrPointer typePointer, out IntPtr omidPointer)
        {
            omidPointer = IntPtr.Zero;
            var type = (Dictionary<string, object>)EngineJson.Parse(FindType(typePointer).Text);
            if (!type.TryGetValue("refnumKind", out object kind) || (string)kind != "ActiveX" || !type.TryGetValue("refnumInfo", out object information))
            {
                return false;
            }
            // "{library}":major.minor:"{coclass}":"{interface}", each GUID quoted with escaped quotes.
            string[] parts = ((string)information).Replace("\\\"", string.Empty).Split(':');
            string[] version = parts[1].Split('.');
            var omid = new Omid(Guid.Parse(parts[0]), int.Parse(version[0]), int.Parse(version[1]), Guid.Parse(parts[3]), Guid.Parse(parts[2]));
            lock (_lock)
            {
                omidPointer = _omids.FirstOrDefault(o => o.Value.Equals(omid)).Key;
                if (omidPointer == IntPtr.Zero)
                {
                    omidPointer = (IntPtr)NextHandle();
                    _omids[omidPointer] = omid;
                }
            }
            return true;
        }

        public MgErr NCGGetActiveXClassInfo<TOmidInformation>(IntPtr omidPointer, ref TOmidInformation axClassInfo)
        {
            Omid omid;
            lock (_lock)
            {
                if (!_omids.TryGetValue(omidPointer, out omid))
                {
                    return MgErr.MgArgErr;
                }
            }
            var library = LoadTypeLibrary(omid.Library, omid.MajorVersion, omid.MinorVersion, out _);
            if (library == null)
            {
                return MgErr.FileNotFound;
            }
            var coClass = library.FindClass(omid.CoClass);
            var iface = FindInterface(library, omid.Interface, omid.CoClass);
            if (coClass == null && iface == null)
            {
                return MgErr.MgArgErr;
            }
            axClassInfo = Relayout<NativeOmidInformation, TOmidInformation>(coClass != null
                ? NewOmidInformation(library, coClass.Name, omid.Interface, coClass.Guid, coClass.Interfaces.Select(name => InterfaceNamed(library, name).Guid).ToList())
                : NewOmidInformation(library, iface.Name, iface.Guid, Guid.Empty, new List<Guid>()));
            return MgErr.NoError;
        }

        public MgErr NCGGetInterfaceInfo<TOmidInformation>(Guid typeLibClsid, int majorVersion, int minorVersion, Guid interfaceClsid, ref TOmidInformation interfaceInfo)
        {
            var library = LoadTypeLibrary(typeLibClsid, majorVersion, minorVersion, out _);
            var iface = library?.FindInterface(interfaceClsid);
            if (iface == null)
            {
                return library == null ? MgErr.FileNotFound : MgErr.MgArgErr;
            }
            interfaceInfo = Relayout<NativeOmidInformation, TOmidInformation>(NewOmidInformation(library, iface.Name, iface.Guid, Guid.Empty, new List<Guid>()));
            return MgErr.NoError;
        }

        public MgErr NCGGetEnumConstInfoForParam<TOmidInformation, TEnumInformation>(TOmidInformation activeXOmidInfo, string methodName, string parameterName, ref TEnumInformation enumInformation)
        {
            var member = FindMember(activeXOmidInfo, i => i.Methods, methodName, out var library);
            // An empty parameter name asks for the return value.
            string type = string.IsNullOrEmpty(parameterName) ? member?.Type : member?.Parameters.FirstOrDefault(p => p.Name == parameterName)?.Type;
            return GetEnumInformation(library, type, ref enumInformation);
        }

        public MgErr NCGGetEnumConstInfoForProp<TOmidInformation, TEnumInformation>(TOmidInformation activeXOmidInfo, string propertyName, ref TEnumInformation enumInformation)
        {
            var member = FindMember(activeXOmidInfo, i => i.Properties, propertyName, out var library);
            return GetEnumInformation(library, member?.Type, ref enumInformation);
        }

        private AutomationTypeLibrary.Member FindMember<TOmidInformation>(TOmidInformation omidInformation, Func<AutomationTypeLibrary.Interface, List<AutomationTypeLibrary.Member>> members, string name, out AutomationTypeLibrary library)
        {
            var omid = Relayout<TOmidInformation, NativeOmidInformation>(omidInformation);
            library = LoadTypeLibrary(omid.TypeLibraryGuid, omid.MajorVersion, omid.MinorVersion, out _);
            var iface = library == null ? null : FindInterface(library, omid.InterfaceGuid, omid.CoClassGuid);
            return iface == null ? null : members(iface).FirstOrDefault(m => m.Name == name);
        }

        private MgErr GetEnumInformation<TEnumInformation>(AutomationTypeLibrary library, string type, ref TEnumInformation enumInformation)
        {
            var enumeration = type == null ? null : library.FindEnum(type);
            if (enumeration == null)
            {
                return MgErr.MgArgErr;
            }
            IntPtr values;
            lock (_lock)
            {
                string key = $"{library.Guid}/{library.MajorVersion}.{library.MinorVersion}/{enumeration.Name}";
                if (!_enumValues.TryGetValue(key, out values))
                {
                    values = _enumValues[key] = NewEnumValues(enumeration);
                }
            }
            var names = enumeration.Members.Select(m => Marshal.StringToCoTaskMemAnsi(m.Key)).ToArray();
            IntPtr nameArray = Marshal.AllocCoTaskMem(Math.Max(1, names.Length) * IntPtr.Size);
            Marshal.Copy(names, 0, nameArray, names.Length);
            enumInformation = Relayout<NativeEnumInformation, TEnumInformation>(new NativeEnumInformation
            {
                NumberOfEnumMembers = names.Length,
                EnumTypeCode = (short)(NativeTypeCode)Enum.Parse(typeof(NativeTypeCode), enumeration.ValueKind),
                EnumMemberNames = nameArray,
                EnumMemberValues = values,
            });
            return MgErr.NoError;
        }

        private static IntPtr NewEnumValues(AutomationTypeLibrary.Enumeration enumeration)
        {
            var values = enumeration.Members.Select(m => m.Value).ToArray();
            switch (enumeration.ValueKind)
            {
                case "Int32":
                case "UInt32":
                    return Pin(values.Select(v => unchecked((int)(long)v)).ToArray(), 4, (a, p) => Marshal.Copy(a, 0, p, a.Length));
                case "Single":
                    return Pin(values.Select(v => (float)v).ToArray(), 4, (a, p) => Marshal.Copy(a, 0, p, a.Length));
                case "Double":
                    return Pin(values, 8, (a, p) => Marshal.Copy(a, 0, p, a.Length));
                default:
                    throw new InvalidDataException($"enum {enumeration.Name}: values are Int32, UInt32, Single or Double, not {enumeration.ValueKind}");
            }
        }

        private static IntPtr Pin<T>(T[] values, int size, Action<T[], IntPtr> copy)
        {
            IntPtr native = Marshal.AllocHGlobal(Math.Max(1, values.Length) * size);
            copy(values, native);
            return native;
        }

        /// <summary>
        /// The type library registered under this GUID and version, with the path of its file; null
        /// when it is not registered or its file is missing.
        /// </summary>
        private AutomationTypeLibrary LoadTypeLibrary(Guid guid, int majorVersion, int minorVersion, out string path)
        {
            path = null;
            using (RegistryKey versionKey = Registry.ClassesRoot.OpenSubKey($@"TypeLib\{{{guid}}}\{majorVersion:x}.{minorVersion:x}"))
            {
                if (versionKey == null)
                {
                    return null;
                }
                foreach (string language in versionKey.GetSubKeyNames().Where(n => n != "FLAGS" && n != "HELPDIR"))
                {
                    using (RegistryKey platform = versionKey.OpenSubKey(language + @"\win64") ?? versionKey.OpenSubKey(language + @"\win32"))
                    {
                        path = platform?.GetValue(null) as string;
                    }
                    if (path != null)
                    {
                        break;
                    }
                }
                if (path == null || !File.Exists(path))
                {
                    return null;
                }
                string key = $"{guid}/{majorVersion}.{minorVersion}/{path}/{File.GetLastWriteTimeUtc(path).Ticks}";
                lock (_lock)
                {
                    if (!_typeLibraries.TryGetValue(key, out var library))
                    {
                        library = _typeLibraries[key] = AutomationTypeLibrary.Read(path, guid, majorVersion, minorVersion, versionKey.GetValue(null) as string ?? string.Empty);
                    }
                    return library;
                }
            }
        }

        /// <summary>The interface asked for, or the default interface of the class when none is.</summary>
        private static AutomationTypeLibrary.Interface FindInterface(AutomationTypeLibrary library, Guid interfaceGuid, Guid coClassGuid)
        {
            var coClass = library.FindClass(coClassGuid);
            return interfaceGuid != Guid.Empty ? library.FindInterface(interfaceGuid) : coClass == null ? null : DefaultInterface(library, coClass);
        }

        private static AutomationTypeLibrary.Interface DefaultInterface(AutomationTypeLibrary library, AutomationTypeLibrary.CoClass coClass) =>
            InterfaceNamed(library, coClass.Interfaces.First());

        private static AutomationTypeLibrary.Interface InterfaceNamed(AutomationTypeLibrary library, string name) =>
            library.FindInterface(name) ?? throw new InvalidDataException($"type library {library.Name}: no interface {name}");

        /// <summary>A new reference to the engine type a description file names.</summary>
        private TdrPointer NewAutomationType(AutomationTypeLibrary library, string type)
        {
            var enumeration = library.FindEnum(type);
            if (enumeration != null)
            {
                return NewType($"{{\"kind\":\"{enumeration.ValueKind}\"}}");
            }
            var coClass = library.Classes.FirstOrDefault(c => c.Name == type);
            var iface = library.FindInterface(type);
            if (coClass != null || iface != null)
            {
                Guid interfaceGuid = coClass != null ? DefaultInterface(library, coClass).Guid : iface.Guid;
                Guid coClassGuid = coClass?.Guid ?? Guid.Empty;
                string information = $"\\\"{{{library.Guid}}}\\\":{library.MajorVersion}.{library.MinorVersion}:\\\"{{{coClassGuid}}}\\\":\\\"{{{interfaceGuid}}}\\\"";
                return NewType("{\"kind\":\"Refnum\",\"name\":\"ActiveX\",\"refnumKind\":\"ActiveX\",\"refnumInfo\":" + JsonTypeSerialization.Quote(information) + "}");
            }
            if (!Enum.IsDefined(typeof(NativeTypeCode), type))
            {
                throw new InvalidDataException($"type library {library.Name}: no type {type}");
            }
            return NewType($"{{\"kind\":\"{type}\"}}");
        }

        private NativeParameter NewParameter(AutomationTypeLibrary library, AutomationTypeLibrary.Parameter parameter) => new NativeParameter
        {
            DataName = Marshal.StringToCoTaskMemAnsi(parameter.Name),
            ShortName = Marshal.StringToCoTaskMemAnsi(parameter.Name),
            LongName = Marshal.StringToCoTaskMemAnsi(parameter.Name),
            ParameterFlags = (parameter.Direction == "out" ? 0 : ParameterIn) | (parameter.Direction == "in" ? 0 : ParameterOut)
                | (library.FindEnum(parameter.Type) != null ? ParameterIsEnum : 0),
            Required = parameter.Required ? 1 : 0,
            ParameterTdr = NewAutomationType(library, parameter.Type),
        };

        private static NativeOmidInformation NewOmidInformation(AutomationTypeLibrary library, string className, Guid interfaceGuid, Guid coClassGuid, List<Guid> interfaces) =>
            new NativeOmidInformation
            {
                ClassNamePointer = Marshal.StringToCoTaskMemAnsi(className),
                LibraryNamePointer = Marshal.StringToCoTaskMemAnsi(library.Name),
                TypeLibraryGuid = library.Guid,
                MajorVersion = library.MajorVersion,
                MinorVersion = library.MinorVersion,
                InterfaceGuid = interfaceGuid,
                CoClassGuid = coClassGuid,
                NumberOfInterfaces = interfaces.Count,
                InterfaceGuidArrayPointer = NewCoTaskMemArray(interfaces),
            };

        private static IntPtr NewCoTaskMemStringOrNull(string text) => text == null ? IntPtr.Zero : Marshal.StringToCoTaskMemAnsi(text);

        /// <summary>The structures back to back in COM task memory; zero for none.</summary>
        private static IntPtr NewCoTaskMemArray<T>(IList<T> items) where T : struct
        {
            if (items.Count == 0)
            {
                return IntPtr.Zero;
            }
            int size = Marshal.SizeOf(typeof(T));
            IntPtr native = Marshal.AllocCoTaskMem(size * items.Count);
            for (int i = 0; i < items.Count; i++)
            {
                Marshal.StructureToPtr(items[i], native + i * size, false);
            }
            return native;
        }

        /// <summary>Reads a structure as another of the same layout (the plug-in's and the engine's own).</summary>
        private static TTo Relayout<TFrom, TTo>(TFrom value)
        {
            int size = Marshal.SizeOf(typeof(TFrom));
            if (Marshal.SizeOf(typeof(TTo)) != size)
            {
                throw new ArgumentException($"{typeof(TTo).Name} is not laid out as the engine's {typeof(TFrom).Name}.");
            }
            IntPtr native = Marshal.AllocHGlobal(size);
            try
            {
                Marshal.StructureToPtr(value, native, false);
                return (TTo)Marshal.PtrToStructure(native, typeof(TTo));
            }
            finally
            {
                Marshal.FreeHGlobal(native);
            }
        }

        /// <summary>A class identity: library, version, interface and class.</summary>
        private struct Omid : IEquatable<Omid>
        {
            public Omid(Guid library, int majorVersion, int minorVersion, Guid iface, Guid coClass)
            {
                Library = library;
                MajorVersion = majorVersion;
                MinorVersion = minorVersion;
                Interface = iface;
                CoClass = coClass;
            }

            public Guid Library { get; }
            public int MajorVersion { get; }
            public int MinorVersion { get; }
            public Guid Interface { get; }
            public Guid CoClass { get; }

            public bool Equals(Omid other) => Library == other.Library && MajorVersion == other.MajorVersion
                && MinorVersion == other.MinorVersion && Interface == other.Interface && CoClass == other.CoClass;
        }

        // The engine's own layouts of the structures it hands the plug-in.
        private struct NativeCountedArray { public int Count; public IntPtr Array; }

        private struct NativeTypeLibrary
        {
            public IntPtr LibraryName, FilePath;
            public int MajorVersion, MinorVersion, LocaleId;
            public uint NumberOfClasses;
            public Guid TypeLibraryGuid;
        }

        private struct NativeOmidInformation
        {
            public IntPtr ClassNamePointer, LibraryNamePointer;
            public Guid TypeLibraryGuid;
            public int MajorVersion, MinorVersion;
            public Guid InterfaceGuid, CoClassGuid;
            public int NumberOfInterfaces;
            public IntPtr InterfaceGuidArrayPointer;
        }

        private struct NativeTypeInfo
        {
            public int NumberOfProperties;
            public IntPtr Properties;
            public int NumberOfMethods;
            public IntPtr Methods;
            public int NumberOfEvents;
            public IntPtr Events;
        }

        private struct NativeProperty
        {
            public IntPtr HelpDescription, DataName, ShortName, LongName;
            public ushort ReadWritePolicy;
            public int Flags;
            public TdrPointer PropertyTdr;
        }

        private struct NativeMethod
        {
            public IntPtr HelpDescription, DataName, ShortName, LongName;
            public int NumberOfParameters;
            public IntPtr Parameters;
        }

        private struct NativeEvent
        {
            public IntPtr HelpDescription, DataName, ShortName, LongName;
            public int EventCode, IsFilterEvent, NumberOfParameters;
            public IntPtr Parameters;
        }

        private struct NativeParameter
        {
            public IntPtr DataName, ShortName, LongName;
            public int ParameterFlags, Required;
            public TdrPointer ParameterTdr;
        }

        private struct NativeEnumInformation
        {
            public int NumberOfEnumMembers;
            public short EnumTypeCode;
            public IntPtr EnumMemberNames, EnumMemberValues;
        }
    }
}

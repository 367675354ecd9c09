using System;
using System.Runtime.InteropServices;
using NationalInstruments.Core;
using NationalInstruments.Linking;
using NationalInstruments.Linking.CodeGeneration;
using NationalInstruments.Restricted.NativeTarget.Runtime;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.DataTypes;
using System.Xml.Linq;
using NationalInstruments.LiveUI;
using NationalInstruments.LiveUI.PanelRuntime;
using NationalInstruments.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// Information about the type of "object", virtual instrument, class, component, etc.
    /// </summary>
    public enum ObjectTypeInExecutionSystem
    {
        /// <summary>
        /// A virtual instrument
        /// </summary>
        VirtualInstrument = 0,
        /// <summary>
        /// A class
        /// </summary>
        Class,
        /// <summary>
        /// A component
        /// </summary>
        Component,
        /// <summary>
        /// A shared library
        /// </summary>
        SharedLibrary
    }

    /// <summary>
    /// Flags used to enumerate information about controls and indicators.
    /// </summary>
    [Flags]
    public enum ParameterFlags : uint
    {
        /// <summary>
        /// In terminal is present on the block diagram.
        /// </summary>
        ParameterIn = 0x01,

        /// <summary>
        /// Out terminal is present on the block diagram.
        /// </summary>
        ParameterOut = 0x02,

        /// <summary>
        /// Both In and Out terminals are present on the block diagram.
        /// </summary>
        ParameterInOut = ParameterIn | ParameterOut,

        /// <summary>
        /// Enum control inside of the UDE cluster
        /// </summary>
        ParameterIsEnumType = 0x0800
    }

    /// <summary>
    /// The count and pointer pairs describe native arrays; each count gives the number of elements
    /// behind the pointer that follows it.
    /// </summary>
    internal struct ActiveXTypeInfoStruct
    {
        internal int NumberOfProperties;
        internal IntPtr PropertyStruct;
        internal int NumberOfMethods;
        internal IntPtr MethodStruct;
        internal int NumberOfEvents;
        internal IntPtr EventStruct;
    }
    /// <summary>
    /// Active X type info structure
    /// </summary>
    public struct ActiveXLibraryInfoStruct
    {
        internal int NumberOfClasses; // number of activeX classes inside this library
        internal IntPtr ActiveXClassInfoPtr;
    }
    /// <summary>
    /// The layout must match the native definition field for field, because the runtime fills or
    /// reads these structures through the pointers.
    /// </summary>
    internal struct PropertyStruct
    {
        internal IntPtr HelpDescription;
        internal IntPtr DataName;
        internal IntPtr ShortName;
        internal IntPtr LongName;
        internal PropertyAccessPolicy ReadWritePolicy;
        internal int Flags;
        internal TdrPointer PropertyTdr;
    }

    /// <summary>
    /// This is stored as ushort to match the native field width; reordering the members would
    /// change the values seen on the native side.
    /// </summary>
    internal enum PropertyAccessPolicy : ushort
    {
        ReadWrite = 0,
        Read,
        Write,
    }

    internal struct MethodStruct
    {
        internal IntPtr HelpDescription;
        internal IntPtr DataName;
        internal IntPtr ShortName;
        internal IntPtr LongName;
        internal int NumberOfParameters;
        internal IntPtr ParameterStructArrayPointer;
    }

    internal struct EventStruct
    {
        internal IntPtr HelpDescription;
        internal IntPtr DataName;
        internal IntPtr ShortName;
        internal IntPtr LongName;
        internal int EventCode;
        /// <summary>
        /// Without a MarshalAs attribute, bool marshals as a 4-byte Win32 BOOL, which the native
        /// layout has to match.
        /// </summary>
        internal bool IsFilterEvent;
        internal int NumberOfParameters;
        internal IntPtr ParameterStructArrayPointer;
    }

    /// <summary>
    /// The Ansi charset affects only string or char fields; the names here are raw IntPtrs that
    /// point at ANSI strings.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi)]
    internal struct ParameterStruct
    {
        internal IntPtr DataName;  // ansistring
        internal IntPtr ShortName;
        internal IntPtr LongName;
        internal ParameterFlags ParameterFlags;
        internal bool Required;
        internal TdrPointer ParameterTdr;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct TypeLibrariesInfo
    {
        /// <summary>
        /// This counts the entries behind TypeLibraryStructArrayPointer.
        /// </summary>
        internal int NumberOfLibraries;    // Number of ActiveX and Typelib libraries
        internal IntPtr TypeLibraryStructArrayPointer;
    }

    [StructLayout(LayoutKind.Sequential)]
    internal struct TypeLibraryStruct
    {
        internal IntPtr LibraryName;
        internal IntPtr FilePath;
        internal int MajorVersion;
        internal int MinorVersion;
        internal int LocaleId;
        internal uint NumberOfClasses;
        /// <summary>
        /// A Guid is laid out inline as 16 bytes, not as a pointer.
        /// </summary>
        internal Guid TypeLibraryGuid;
    }

    internal struct MarshalableEnumInformation
    {
        internal int NumberOfEnumMembers;
        internal short EnumTypeCode;
        internal IntPtr EnumMemberNames;
        internal IntPtr EnumMemberValues;
    }

    /// <summary>
    /// Delegate used for accessing the source of the .lvclass corresponding to the passed in qualified name
    /// </summary>
    public delegate MgErr DeployFromSourceForOpenVIReference(string viName, string componentName, bool isComponentRefThisComponentRef, bool restrictToVISourceMoc, out VIReference viReference);

    /// <summary>
    /// Cdecl must match the native caller; a mismatch would corrupt the stack on x86.
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate bool IsInByReferenceComponentCallback(MarshallableExecutableId nativeExecutableId);

    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void ShouldBePurgedWhenWindowClosedCallback(MarshallableExecutableId nativeExecutableId);

    /// <summary>
    /// Strings cross as UTF-8 through the custom marshaler, and the bool is passed as a single byte
    /// (U1).
    /// </summary>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    internal delegate void LogOutputMessageCallback([MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string source, [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))] string message, int severity, [MarshalAs(UnmanagedType.U1)] bool highlightSource);

    internal static class NativeMethods
    {
        /// <summary>
        /// This returns the system default locale ID from the Windows API.
        /// </summary>
        [DllImport("kernel32.dll")]
        public static extern int GetSystemDefaultLCID();
    }

    /// <summary>
    /// Delegate for returning qualified name for inline subVIs
    /// </summary>
    public delegate string GetComponentPath(ExtendedQualifiedName itemExtendedQualifiedName);
    /// <summary>
    /// Delegate for returning whether the component is a by reference component or not
    /// </summary>
    public delegate bool IsInByReferenceComponent(QualifiedName itemName);
}

/*
 * Wraps the ActiveX Automation entry points of the native compiler library behind internal methods
 * that return managed objects. A lazily created singleton binds one delegate per native export
 * when it is constructed, taken from NativeCompilerLibrary.Instance.NativeInstance. A typical
 * lookup goes from a native data type's TDR pointer to an OMID pointer, and then to an
 * ActiveXOmidInfo that feeds type and enum queries. MgErr results are turned into exceptions.
 * Unexpected exceptions are logged and rethrown, and several calls serialize on one static lock.
 */
using System;
using System.Collections.Generic;
using NationalInstruments;
using NationalInstruments.Core;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// A managed wrapper for all calls into the library.
    /// </summary>
    public class NativeActiveXLibrary
    {
        #region Instance
        /// <summary>
        /// Lazy&lt;T&gt; in its default thread-safety mode runs the constructor at most once, even
        /// when several threads read Instance at the same time.
        /// </summary>
        private static readonly Lazy<NativeActiveXLibrary> _instance = new Lazy<NativeActiveXLibrary>(() =>
        {
            return new NativeActiveXLibrary();
        });

        /// <summary>
        /// The instance of the compiler library. It will be loaded as soon as the property is called.
        /// </summary>
        public static NativeActiveXLibrary Instance
        {
            get { return _instance.Value; }
        }
        #endregion

        #region Constructor
        /// <summary>
        /// Private, so Instance is the only way to reach the wrapper, and the delegates are bound
        /// exactly once.
        /// </summary>
        private NativeActiveXLibrary()
        {
            InitializeEntryPointDelegates();
        }

        /// <summary>
        /// Each delegate is obtained by its native export name. Marshaling follows the delegate
        /// declaration, so each signature must match its export.
        /// </summary>
        private void InitializeEntryPointDelegates()
        {
            var nativeLibrary = NativeCompilerLibrary.Instance.NativeInstance;

            _getActiveXTypeLibraries = nativeLibrary.LoadFunction<GetActiveXTypeLibrariesDelegate>("NCGGetAutomationTypeLibrariesInfo");
            _loadActiveXTypeLibraryInfo = nativeLibrary.LoadFunction<LoadActiveXTypeLibraryInfoDelegate>("NCGLoadAutomationLibraryInfo");
            _loadActiveXTypeClassInfo = nativeLibrary.LoadFunction<LoadActiveXTypeClassInfo>("NCGLoadAutomationTypeInfo");
            _getActiveXOmidFromTdrPointer = nativeLibrary.LoadFunction<GetActiveXOmidFromTdrPointer>("NCGGetAutoOMIdFromTDR");
            _getActiveXClassInfo = nativeLibrary.LoadFunction<GetActiveXClassInfoDelegate>("NCGGetActiveXClassInfo");
            _getInterfaceInfo = nativeLibrary.LoadFunction<GetInterfaceInfo>("NCGGetInterfaceInfo");
            _getActiveXEnumInformationForParameterDelegate = nativeLibrary.LoadFunction<GetActiveXEnumInformationForParameterDelegate>("NCGGetEnumConstInfoForParam");
            _getActiveXEnumInformationForPropertyDelegate = nativeLibrary.LoadFunction<GetActiveXEnumInformationForPropertyDelegate>("NCGGetEnumConstInfoForProp");
        }
        #endregion

        #region Functionality
        internal InstalledLibraryInformation ActiveXTypeLibrariesInfo
        {
            get
            {
                return new InstalledLibraryInformation();
            }
        }

        /// <summary>
        /// Loads the description of the type library identified by GUID and version. A missing
        /// library surfaces as ActiveXTypeLibraryLoadException, which callers can catch; any other
        /// native error becomes the exception from ThrowIfError.
        /// </summary>
        internal ActiveXLibraryInformation LoadActiveXTypeLibraryInfo(Guid typeLibraryIdentifier, int majorVersion, int minorVersion)
        {
            try
            {
                var activeXLibraryInformationStruct = new ActiveXLibraryInfoStruct();

                // The struct and the GUID are both passed by ref, and the native side fills the
                // struct in place.
                var err = _loadActiveXTypeLibraryInfo(ref activeXLibraryInformationStruct, ref typeLibraryIdentifier, majorVersion, minorVersion);

                // FileNotFound is checked before ThrowIfError so it gets its own exception type
                // instead of the generic error.
                if (err == MgErr.FileNotFound)
                {
                    throw new ActiveXTypeLibraryLoadException();
                }

                err.ThrowIfError("Error calling NCGLoadActiveXLibraryInfo");

                return new ActiveXLibraryInformation(activeXLibraryInformationStruct);
            }
            catch (Exception ex) when (ShouldCatchException(ex))
            {
                // Logs the exception, then rethrows it with throw;, which keeps the original stack
                // trace.
                Log.ReportError(469715801, ex, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        /// <summary>
        /// Excludes ActiveXTypeLibraryLoadException so the missing-library case reaches the caller
        /// without being logged as an error. All other exceptions defer to
        /// ExceptionHelper.ShouldExceptionBeCaught.
        /// </summary>
        private bool ShouldCatchException(Exception e)
        {
            return !(e is ActiveXTypeLibraryLoadException) && ExceptionHelper.ShouldExceptionBeCaught(e);
        }

        /// <summary>
        /// Asks the native library for the OMID pointer of a type descriptor. The returned raw
        /// pointer is what GetActiveXOmidInfo decodes.
        /// </summary>
        internal IntPtr GetActiveXOmidPointerFromTdrPointer(TdrPointer tdrPointer)
        {
            try
            {
                IntPtr omidPointer;
                _getActiveXOmidFromTdrPointer(tdrPointer, out omidPointer);
                return omidPointer;
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                Log.ReportError(3383501504, ex, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        /// <summary>
        /// Allocates unmanaged memory the size of ActiveXTypeInfoStruct. The native call then fills
        /// it for the given library, interface and coclass, and the pointer is handed to the new
        /// ActiveXTypeInformation.
        /// </summary>
        internal ActiveXTypeInformation GetActiveXTypeInformation(ActiveXOmidInfo omidInfo)
        {
            try
            {
                // Because the lock is static, calls that take it run one at a time across all
                // threads. LoadActiveXTypeLibraryInfo, GetActiveXOmidPointerFromTdrPointer and
                // GetActiveXOmidInfoFromInterfaceGuid do not take it.
                lock(_libraryLock)
                {
                    // AllocHGlobal memory is not garbage collected. After a successful call, this
                    // pointer lives on inside the returned ActiveXTypeInformation.
                    var axClassInfoPointer =
                        System.Runtime.InteropServices.Marshal.AllocHGlobal(System.Runtime.InteropServices.Marshal.SizeOf(typeof(ActiveXTypeInfoStruct)));
                    _loadActiveXTypeClassInfo(
                        axClassInfoPointer,
                        omidInfo.TypeLibraryGuid,
                        omidInfo.MajorVersion,
                        omidInfo.MinorVersion,
                        omidInfo.InterfaceGuid,
                        omidInfo.CoClassGuid).ThrowIfError("NCGLoadAutomationTypeInfo");
                    return new ActiveXTypeInformation(axClassInfoPointer);
                }
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                Log.ReportError(1312871665, ex, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        /// <summary>
        /// Chains the two lookups: TDR pointer to OMID pointer, then OMID pointer to the decoded
        /// OMID information.
        /// </summary>
        internal ActiveXOmidInfo GetActiveXOmidInfoFromNativeDataType(NativeDataType nativeDataType)
        {
            IntPtr omidPointerFromTdrPointer = GetActiveXOmidPointerFromTdrPointer(nativeDataType.TdrPointer);
            return GetActiveXOmidInfo(omidPointerFromTdrPointer);
        }

        internal ActiveXOmidInfo GetActiveXOmidInfo(IntPtr omidPointer)
        {
            try
            {
                lock(_libraryLock)
                {
                    MarshaledActiveXOmidInformation marshaledOmidInfo = new MarshaledActiveXOmidInformation();
                    // The native side fills the struct by ref, including string and GUID-array
                    // pointers. The helper on the next step reads those pointers and then frees
                    // them.
                    MgErr err = _getActiveXClassInfo(omidPointer, ref marshaledOmidInfo);
                    err.ThrowIfError("NCGGetActiveXClassInfo");

                    return GetOmidInfoFromMarshaledStructAndFreeAllocations(marshaledOmidInfo);
                }
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                Log.ReportError(2908881026, ex, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        /// <summary>
        /// Works like GetActiveXOmidInfo, but identifies the interface by type library GUID,
        /// version and interface GUID instead of by an OMID pointer. It does not take _libraryLock.
        /// </summary>
        internal ActiveXOmidInfo GetActiveXOmidInfoFromInterfaceGuid(Guid typeLibraryGuid, int majorVersion, int minorVersion, Guid interfaceGuid)
        {
            try
            {
                MarshaledActiveXOmidInformation marshaledOmidInfo = new MarshaledActiveXOmidInformation();
                MgErr err = _getInterfaceInfo(typeLibraryGuid, majorVersion, minorVersion, interfaceGuid, ref marshaledOmidInfo);

                err.ThrowIfError("NCGGetInterfaceInfo");

                return GetOmidInfoFromMarshaledStructAndFreeAllocations(marshaledOmidInfo);
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                Log.ReportError(3008584337, ex, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        /// <summary>
        /// Asks the native library for the enum constants of one method parameter, identified by
        /// the GUIDs and version in activeXOmidInfo.
        /// </summary>
        internal MarshalableEnumInformation GetActiveXEnumInformationForParameter(ActiveXOmidInfo activeXOmidInfo, string methodName, string parameterName)
        {
            try
            {
                lock (_libraryLock)
                {
                    MarshalableEnumInformation marshalableEnumInformation = new MarshalableEnumInformation();
                    // The name and interface-array fields are left empty as zero pointers with a
                    // count of 0; only the GUIDs and version are copied. This struct is passed by
                    // value and never reaches GetOmidInfoFromMarshaledStructAndFreeAllocations, so
                    // nothing is freed here.
                    var marshaledOmidInfo = new MarshaledActiveXOmidInformation()
                    {
                        ClassNamePointer = IntPtr.Zero,
                        CoClassGuid = activeXOmidInfo.CoClassGuid,
                        InterfaceGuid = activeXOmidInfo.InterfaceGuid,
                        InterfaceGuidArrayPointer = IntPtr.Zero,
                        LibraryNamePointer = IntPtr.Zero,
                        MajorVersion = activeXOmidInfo.MajorVersion,
                        MinorVersion = activeXOmidInfo.MinorVersion,
                        NumberOfInterfaces = 0,
                        TypeLibraryGuid = activeXOmidInfo.TypeLibraryGuid
                    };
                    _getActiveXEnumInformationForParameterDelegate(
                        marshaledOmidInfo,
                        methodName,
                        parameterName,
                        ref marshalableEnumInformation).ThrowIfError("NCGGetEnumConstInfoForParam");
                    return marshalableEnumInformation;
                }
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                Log.ReportError(2607752270, ex, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        /// <summary>
        /// Property counterpart of GetActiveXEnumInformationForParameter: it builds the same
        /// partial struct but passes only a property name.
        /// </summary>
        internal MarshalableEnumInformation GetActiveXEnumInformationForProperty(ActiveXOmidInfo activeXOmidInfo, string propertyName)
        {
            try
            {
                lock (_libraryLock)
                {
                    MarshalableEnumInformation marshalableEnumInformation = new MarshalableEnumInformation();
                    var marshaledOmidInfo = new MarshaledActiveXOmidInformation()
                    {
                        ClassNamePointer = IntPtr.Zero,
                        CoClassGuid = activeXOmidInfo.CoClassGuid,
                        InterfaceGuid = activeXOmidInfo.InterfaceGuid,
                        InterfaceGuidArrayPointer = IntPtr.Zero,
                        LibraryNamePointer = IntPtr.Zero,
                        MajorVersion = activeXOmidInfo.MajorVersion,
                        MinorVersion = activeXOmidInfo.MinorVersion,
                        NumberOfInterfaces = 0,
                        TypeLibraryGuid = activeXOmidInfo.TypeLibraryGuid
                    };
                    _getActiveXEnumInformationForPropertyDelegate(
                        marshaledOmidInfo,
                        propertyName,
                        ref marshalableEnumInformation).ThrowIfError("NCGGetEnumConstInfoForProp");
                    return marshalableEnumInformation;
                }
            }
            catch (Exception ex) when (ExceptionHelper.ShouldExceptionBeCaught(ex))
            {
                Log.ReportError(3324087872, ex, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        /// <summary>
        /// Reads the element at index offset in a native array of MarshaledActiveXOmidInformation;
        /// offset counts elements, not bytes. For example, offset 2 starts reading at
        /// omidInfoStructBuffer plus twice the struct size. That element's name and GUID-array
        /// memory is freed after copying.
        /// </summary>
        internal ActiveXOmidInfo MarshalActiveXOmidInfoFromPointer(IntPtr omidInfoStructBuffer, int offset)
        {
            var interfaceInformation = MarshalingHelper.GetMarshaledStruct<MarshaledActiveXOmidInformation>(omidInfoStructBuffer + System.Runtime.InteropServices.Marshal.SizeOf(typeof(MarshaledActiveXOmidInformation)) * offset);
            return GetOmidInfoFromMarshaledStructAndFreeAllocations(interfaceInformation);
        }

        /// <summary>
        /// WARNING! This method frees memory allocated on assumption the <paramref name="omidInformation"/> came from managed code.
        /// </summary>
        private static ActiveXOmidInfo GetOmidInfoFromMarshaledStructAndFreeAllocations(MarshaledActiveXOmidInformation omidInformation)
        {
            // PtrToStringAnsi returns null for a zero pointer, so a missing name leaves ClassName
            // or LibraryName null.
            var activeXOmidInfo = new ActiveXOmidInfo
            {
                TypeLibraryGuid = omidInformation.TypeLibraryGuid,
                MajorVersion = omidInformation.MajorVersion,
                MinorVersion = omidInformation.MinorVersion,
                CoClassGuid = omidInformation.CoClassGuid,
                InterfaceGuid = omidInformation.InterfaceGuid,
                ClassName = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(omidInformation.ClassNamePointer),
                LibraryName = System.Runtime.InteropServices.Marshal.PtrToStringAnsi(omidInformation.LibraryNamePointer),
                ImplementedInterfaces = new List<Guid>(),
            };

            var interfaceGuids = new List<Guid>();
            // The array holds NumberOfInterfaces contiguous 16-byte GUIDs, so for i = 3 the
            // element sits 48 bytes past InterfaceGuidArrayPointer. A count of 0 leaves
            // ImplementedInterfaces empty.
            for (int i = 0; i < omidInformation.NumberOfInterfaces; i++)
            {
                var interfaceGuidPointer = omidInformation.InterfaceGuidArrayPointer + (i * System.Runtime.InteropServices.Marshal.SizeOf(typeof(Guid)));
                interfaceGuids.Add(MarshalingHelper.GetMarshaledStruct<Guid>(interfaceGuidPointer));
            }
            activeXOmidInfo.ImplementedInterfaces = interfaceGuids;

            // Memory is freed only after every value has been copied into managed objects.
            // FreeCoTaskMem ignores zero pointers, and these blocks must come from the COM task
            // allocator. Afterwards the struct's pointers dangle, so the same struct must not be
            // decoded twice.
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(omidInformation.InterfaceGuidArrayPointer);
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(omidInformation.ClassNamePointer);
            System.Runtime.InteropServices.Marshal.FreeCoTaskMem(omidInformation.LibraryNamePointer);

            return activeXOmidInfo;
        }

        #endregion

        #region Delegate and Method Signatures

        /// <summary>
        /// Every delegate here uses Cdecl. Its parameter types and ref/out modifiers decide how
        /// arguments are marshaled, so they must match the native signature.
        /// </summary>
        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate MgErr GetActiveXTypeLibrariesDelegate(IntPtr typeLibraryInformation);

        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate MgErr LoadActiveXTypeLibraryInfoDelegate(ref ActiveXLibraryInfoStruct typeLibraryInformation, ref Guid typeLibGuid, int majorVersion, int minorVersion);

        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate MgErr LoadActiveXTypeClassInfo(IntPtr typePointer, Guid typeLibGuid, int majorVersion, int minorVersion, Guid interfaceGuid, Guid coClassGuid);

        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate bool GetActiveXOmidFromTdrPointer(TdrPointer typePointer, out IntPtr omidPointer);

        /// <summary>
        /// Sequential layout makes the field order and field sizes the binary contract with the
        /// native struct. Reordering, adding or resizing a field shifts every later offset.
        /// </summary>
        [System.Runtime.InteropServices.StructLayout(System.Runtime.InteropServices.LayoutKind.Sequential, CharSet = System.Runtime.InteropServices.CharSet.Ansi)]
        private struct MarshaledActiveXOmidInformation
        {
            internal IntPtr ClassNamePointer;
            internal IntPtr LibraryNamePointer;

            internal Guid TypeLibraryGuid;
            internal int MajorVersion;
            internal int MinorVersion;
            internal Guid InterfaceGuid;
            internal Guid CoClassGuid;
            internal int NumberOfInterfaces;
            internal IntPtr InterfaceGuidArrayPointer;
        }
        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate MgErr GetActiveXClassInfoDelegate(IntPtr omidPtr, ref MarshaledActiveXOmidInformation axClassInfo);

        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate MgErr GetInterfaceInfo(Guid typeLibClsid, int majorVersion, int minorVersion, Guid interfaceClsid, ref MarshaledActiveXOmidInformation interfaceInfo);

        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate MgErr GetActiveXEnumInformationForParameterDelegate(MarshaledActiveXOmidInformation activeXOmidInfo, string methodName, string parameterName, ref MarshalableEnumInformation marshalableEnumInformation);

        [System.Runtime.InteropServices.UnmanagedFunctionPointer(System.Runtime.InteropServices.CallingConvention.Cdecl)]
        private delegate MgErr GetActiveXEnumInformationForPropertyDelegate(MarshaledActiveXOmidInformation activeXOmidInfo, string propertyName, ref MarshalableEnumInformation marshalableEnumInformation);
        #endregion

        #region Private Fields
        /// <summary>
        /// Each delegate field is assigned only in InitializeEntryPointDelegates and never
        /// reassigned afterwards.
        /// </summary>
        GetActiveXTypeLibrariesDelegate _getActiveXTypeLibraries;
        LoadActiveXTypeLibraryInfoDelegate _loadActiveXTypeLibraryInfo;
        LoadActiveXTypeClassInfo _loadActiveXTypeClassInfo;
        GetActiveXOmidFromTdrPointer _getActiveXOmidFromTdrPointer;
        GetActiveXClassInfoDelegate _getActiveXClassInfo;
        GetInterfaceInfo _getInterfaceInfo;
        GetActiveXEnumInformationForParameterDelegate _getActiveXEnumInformationForParameterDelegate;
        GetActiveXEnumInformationForPropertyDelegate _getActiveXEnumInformationForPropertyDelegate;
        /// <summary>
        /// Static, so it serializes the locked calls for the whole process rather than per
        /// instance.
        /// </summary>
        private static readonly object _libraryLock = new object();
        #endregion
    }
}

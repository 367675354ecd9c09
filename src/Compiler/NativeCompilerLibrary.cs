/*
 * Wraps a native code-generation library behind one shared instance. The constructor resolves each
 * native entry point into a delegate field, reads the API version and defers creation of the
 * compile context. Public methods marshal managed arguments, call a delegate and turn its error
 * code into an exception through MgErrExtensions.ThrowIfError or NIErrorException. VI compilation,
 * LEIF building, UI event registration and compile-context retrieval are routed to the main native
 * thread through MainNativeThreadDispatcher; the other calls run on the caller's thread. Native
 * buffers the library hands back are either released in finally blocks or wrapped in owning
 * objects tied to this library.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading.Tasks;

using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.Restricted.NativeTarget;
using NationalInstruments.Restricted.NativeTarget.Runtime;

using NativeBackend = NationalInstruments.LabVIEW.NativeBackend;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// .NET wrapper for the native code generation and compiler API at
    /// CompileVIAPI.h
    /// </summary>
    // Disable "Expected external method to be static."
    #pragma warning disable CA1822
    public class NativeCompilerLibrary : NativeDataLibrary
    {
        /// <summary>
        /// Get the singleton instance
        /// </summary>
        public static readonly NativeCompilerLibrary Instance = new NativeCompilerLibrary();

        #region native function imports

        #region Delegate

        // Prototype for function pointer to MGApp
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private delegate IntPtr MgAppDelegate();

        // Prototype for function pointer to MGGetAppAPIVersion
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private delegate uint MgGetAppApiVersionDelegate(IntPtr mgAppInterfacePointer);

        /// <summary>
        /// Marshals the DFIR and class-name arguments as objects through the UTF-8 custom
        /// marshaler. The parameter-settings array is sent with a fixed size of
        /// MaxConnecterPaneTerminals (512), so callers must pass an array of at least that length.
        /// The VI compile info is passed by reference so the native side can read it in place.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private delegate MgErr CompileDelegate(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            object serializedDfir,
            MarshalValueCallback marshalValue,
            CodeId codeID,
            ref VICompileInfo info,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            object classLinkIdentityName,
            out NativeFlattenedObjectBuffer flattenedVI,
            out uint cptmSettings,
            out int checksum,
            [MarshalAs(UnmanagedType.LPArray, SizeConst = MaxConnecterPaneTerminals)]
            uint[] parameterSettings);

        /// <summary>
        /// The class XML goes through the UTF-8 marshaler, and its length is passed separately in
        /// classXmlLength. The result comes back as a native flattened buffer plus a length that
        /// CompileClass ignores.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr CompileClassDelegate(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            object classXml,
            int classXmlLength,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            object linkIdentityName,
            MarshalValueCallback marshalValue,
            CodeId codeId,
            out NativeFlattenedObjectBuffer classBuffer,
            out int classBufferLength);

        /// <summary>
        /// Each name list arrives as an array of UTF-8 string pointers that the caller allocates
        /// beforehand, each paired with an explicit count. The VI and type objects are parallel
        /// pointer arrays whose order must match their qualified-name arrays. The built output
        /// comes back as a raw pointer with a length.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private delegate MgErr BuildLeifDelegate(
            int itemCount,
            [MarshalAs(UnmanagedType.LPArray)]
            IntPtr[] viQualifiedNamesArray,
            [MarshalAs(UnmanagedType.LPArray)]
            IntPtr[] viObjArray,
            int typeCount,
            [MarshalAs(UnmanagedType.LPArray)]
            IntPtr[] typeQualifiedNamesArray,
            [MarshalAs(UnmanagedType.LPArray)]
            IntPtr[] typeObjArray,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string jsonifiedBuildSpec,
            int componentDependencyCount,
            [MarshalAs(UnmanagedType.LPArray)]
            IntPtr[] componentDependencyNamesArray,
            int sharedLibraryDependecyCount,
            [MarshalAs(UnmanagedType.LPArray)]
            IntPtr[] sharedLibraryDependencyRelativePathsArray,
            int topLevelCount,
            [MarshalAs(UnmanagedType.LPArray)]
            IntPtr[] topLevelVINamesArray,
            int exportedCount,
            [MarshalAs(UnmanagedType.LPArray)]
            IntPtr[] exportedVINamesArray,
            out int length,
            out IntPtr data);

        /// <summary>
        /// SizeParamIndex = 3 points at numberOfExports, so the marshaler sizes both returned
        /// string arrays from that count. This is why ReadSharedLibraryExports can discard the
        /// count itself.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr ReadSharedLibraryExportsDelegate(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string path,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 3)]
            out string[] undecoratedNames,
            [MarshalAs(UnmanagedType.LPArray, ArraySubType = UnmanagedType.LPStr, SizeParamIndex = 3)]
            out string[] decoratedNames,
            out int numberOfExports);

        /// <summary>
        /// The ELF path uses the UTF-8 marshaler, while the resource name is sent as an ANSI
        /// string. SizeParamIndex = 3 makes resourceLength the byte count the marshaler uses for
        /// the resource array.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private delegate MgErr AddElfResourceDelegate(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string elfFilePath,
            [MarshalAs(UnmanagedType.LPStr)]
            string resourceName,
            [MarshalAs(UnmanagedType.LPArray, SizeParamIndex = 3)]
            byte[] resourcePtr,
            uint resourceLength);

        /// <summary>
        /// Returns the resource as a native pointer and byte length. The caller owns the pointer
        /// afterwards; GetElfResource releases it with DSDisposePointer.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Unicode, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private delegate MgErr GetElfResourceDelegate(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string elfFilePath,
            [MarshalAs(UnmanagedType.LPStr)]
            string resourceName,
            out IntPtr outputResourcePtr,
            out uint outputResourceLength);

        /// <summary>
        /// Every function name is passed as a UTF-8 string. The two flags are marshaled as single
        /// bytes (U1) rather than the default four-byte Win32 BOOL.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr RegisterObjectManagerUdrClassDelegate(
            int udrKind,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string udrNamespace,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string udrClass,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string udrParentClass,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string libraryPathName,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string openFunction,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string openWithContextFunction,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string closeFunction,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string flattenFunction,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string unflattenFunction,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string flattenDuplicateFunction,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string eventRegistrationFunction,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string eventRegistrationCompleteFunction,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string eventFreeFunction,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string nameToCompiledNameFunction,
            int cleanUpProcCleanUpStyle,
            [MarshalAs(UnmanagedType.U1)]
            bool caseSensitive,
            [MarshalAs(UnmanagedType.U1)]
            bool scopeToProject);

        /// <summary>
        /// Adds one event, identified by eventCode, to a class previously registered under the same
        /// kind, namespace and class name.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr RegisterObjectManagerUdrClassEventDelegate(
            int udrKind,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string udrNamespace,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string udrClass,
            int eventCode,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string parametersFlags,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string parametersType);

        /// <summary>
        /// Both out pointers refer to arrays of ptabNumElts entries: one of type pointers, one of
        /// int connector-pane flags. The reader frees them with Free after use. is64Bit is
        /// marshaled as a single byte.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate MgErr GetConnectorPaneAndVersionInfoFromVIPathDelegate(
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string viPath,
            out IntPtr paramTdrPtr,
            out IntPtr ptabEltsPtr,
            out int flags,
            out int pattern,
            out int ptabNumElts,
            out uint majorVersion,
            out uint minorVersion,
            [MarshalAs(UnmanagedType.U1)]
            out bool is64Bit);

        /// <summary>
        /// May return a null TdrPointer; GetContainerRefnumSubTD checks IsNull before wrapping the
        /// result.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        private delegate TdrPointer GetContainerRefnumSubTDDelegate(
            TdrPointer nativeType);

        /// <summary>
        /// The parameter description is sent as a UTF-8 JSON string alongside the numeric event
        /// identifiers.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl, CharSet = CharSet.Ansi, BestFitMapping = false, ThrowOnUnmappableChar = true)]
        private delegate MgErr RegisterUIEventParametersDelegate(
            uint eventId,
            int sourceId,
            int dynamicEventIndex,
            [MarshalAs(UnmanagedType.CustomMarshaler, MarshalTypeRef = typeof(Utf8Marshaler))]
            string jsonStringEncodedTDR);

        /// <summary>
        /// Returns the context through an out pointer that GetCompileLVContext wraps in a
        /// NativeLVContext.
        /// </summary>
        [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
        [SuppressMessage("Maintainability", "CA1502:AvoidExcessiveComplexity", Justification = "Complexity is due to interop functions")]
        private delegate MgErr GetCompileLVContextDelegate(out IntPtr variantPointer);

        #endregion

        /// <summary>
        /// Runs once, when Instance is first initialized. If any LoadFunction call throws here, the
        /// exception surfaces from the static initializer as a TypeInitializationException on first
        /// use of the class.
        /// </summary>
        private NativeCompilerLibrary() : base(NCGLibraryKind.NotHardcoded) // Force LV to load the actual version of the compiler, not the hard-coded version
        {            
            // Runs before any entry point is loaded, so the execution library is verified ahead of
            // the compiler imports.
            NativeExecutionLibrary.VerifyLoaded();

            // Load native function imports
            _compile = NativeInstance.LoadFunction<CompileDelegate>("NCGCompile");
            // Each LoadFunction call binds one exported symbol name to its delegate prototype. A
            // name that differs from the native export makes construction fail.
            _compileClass = NativeInstance.LoadFunction<CompileClassDelegate>("NCGCompileClass");
            _buildLeif = NativeInstance.LoadFunction<BuildLeifDelegate>("NCGBuildLEIF");            
            _addElfResource = NativeInstance.LoadFunction<AddElfResourceDelegate>("NCGAddELFResource");
            _getElfResource = NativeInstance.LoadFunction<GetElfResourceDelegate>("NCGGetELFResource");

            // MGApp and MGGetAppAPIVersion are loaded before the version is read below, because
            // that read calls both of them.
            _getMgApp = NativeInstance.LoadFunction<MgAppDelegate>("MGApp");
            _getMgGetAppApiVersion = NativeInstance.LoadFunction<MgGetAppApiVersionDelegate>("MGGetAppAPIVersion");
            _readSharedLibraryExports = NativeInstance.LoadFunction<ReadSharedLibraryExportsDelegate>("NCGReadWinLibExports");
            _registerObjectManagerUdrClass = NativeInstance.LoadFunction<RegisterObjectManagerUdrClassDelegate>("NCGUdrRegisterClass");
            _registerObjectManagerUdrClassEvent = NativeInstance.LoadFunction<RegisterObjectManagerUdrClassEventDelegate>("NCGUdrRegisterEventWithClass");
            _getConnectorPaneAndVersionInfoFromVIPath = NativeInstance.LoadFunction<GetConnectorPaneAndVersionInfoFromVIPathDelegate>("NCGGetConnectorPaneAndVersionInfoFromVIPath");
            _getContainerRefnumSubTd = NativeInstance.LoadFunction<GetContainerRefnumSubTDDelegate>("NCGGetContainerRefnumSubTD");
            _registerUIEventParameters = NativeInstance.LoadFunction<RegisterUIEventParametersDelegate>("NCGRegisterUIEventParameters");
            _getCompileLVContext = NativeInstance.LoadFunction<GetCompileLVContextDelegate>("NCGGetCompileLVContext");

            // Passes the pointer from MGApp straight into MGGetAppAPIVersion and caches the
            // result, so CompilerApiVersion never calls into native code again.
            _version = _getMgGetAppApiVersion(_getMgApp());
            // The compile context is not fetched here; Lazy runs GetCompileLVContext on the first
            // CompileLVContext access. Its default thread-safe mode runs that fetch only once, and
            // if the fetch fails, the same exception is rethrown on later accesses.
            _compileContext = new Lazy<NativeLVContext>(GetCompileLVContext);
        }

        /// <summary>
        /// Get the compile API version of the vcLVGenerateCode library. If not
        /// loaded, returns 0.
        /// </summary>
        public uint CompilerApiVersion => _version;

        /// <summary>
        /// Method to invoke native compilation of a VI.
        /// </summary>
        public void Compile(
            Utf8StringBuilder serializedDfir,
            MarshalValueCallback marshalValue,
            NationalInstruments.Dfir.Reentrancy reentrancy,
            string declaringClassRuntimeName,
            out ManagedFlattenedObjectBuffer flatCompiledVI,
            out uint connectorPaneSettings,
            out int checksum,
            out uint[] parameterSettings)
        {
            // Every VI compiled through this overload is marked debuggable; reentrancy is the only
            // caller-controlled setting in the compile info.
            var vciInfo = new VICompileInfo(reentrancy)
            {
                IsDebuggable = true
            };

            // Allocated at the full 512 entries because the native prototype marshals this array
            // with a fixed SizeConst of that length.
            parameterSettings = new uint[MaxConnecterPaneTerminals];

            // Uses DefaultCodeId, which picks Amd64 in a 64-bit process and Win32Pentium
            // otherwise. Any non-success code becomes an exception labelled NCGCompile, so the out
            // values are only seen by the caller on success.
            MgErrExtensions.ThrowIfError(
                Compile(
                    serializedDfir, marshalValue,
                    DefaultCodeId, vciInfo, declaringClassRuntimeName,
                    out flatCompiledVI, out connectorPaneSettings, out checksum, parameterSettings),
                "NCGCompile");
        }

        /// <summary>
        /// Method to invoke native compilation of a VI.
        /// </summary>
        public void Compile(
            CodeId codeId,
            Utf8StringBuilder serializedDfir,
            MarshalValueCallback marshalValue,
            NationalInstruments.Dfir.Reentrancy reentrancy,
            string declaringClassRuntimeName,
            out ManagedFlattenedObjectBuffer flatCompiledVI,
            out uint connectorPaneSettings,
            out int checksum,
            out uint[] parameterSettings)
        {
            // Same setup as the overload above, except that the target code id comes from the
            // caller instead of the process bitness.
            var vciInfo = new VICompileInfo(reentrancy)
            {
                IsDebuggable = true
            };

            // Sized to the fixed marshaling length, as in the other overload.
            parameterSettings = new uint[MaxConnecterPaneTerminals];

            // The error code returned by the shared private Compile is turned into an exception
            // labelled NCGCompile.
            MgErrExtensions.ThrowIfError(
                Compile(
                    serializedDfir, marshalValue,
                    codeId, vciInfo, declaringClassRuntimeName,
                    out flatCompiledVI, out connectorPaneSettings, out checksum, parameterSettings),
                "NCGCompile");
        }
        /// <summary>
        /// Performs the actual native call on the main native thread and converts the returned
        /// buffer into a managed object. It returns the raw MgErr so the public overloads decide
        /// how errors are raised.
        /// </summary>
        private MgErr Compile(
            object serializedDfir,
            MarshalValueCallback valueMarshalerCallback,
            CodeId codeID,
            VICompileInfo info,
            string declaringClassRuntimeName,
            [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification = "Forwarding exception from native code")]
            out ManagedFlattenedObjectBuffer flattenedVI,
            out uint cptmSettings,
            out int checksum,
            uint[] parameterSettings)
        {
            // The out parameters get defaults first, so they are definitely assigned on every
            // path, including the dispatched one where the lambda cannot write them.
            cptmSettings = 0;
            checksum = 0;
            flattenedVI = null;
            // Needs an initial value because its real assignment happens inside a lambda, which C#
            // definite-assignment analysis does not count.
            MgErr compileError = MgErr.Paraphrase;

            // Starts as the default (null) buffer, so the finally block can call DisposeHandle
            // even when the native call never ran.
            NativeFlattenedObjectBuffer viBuffer = default(NativeFlattenedObjectBuffer); // Null

            try
            {
                // Guarantee loading of the compile DLL and running of the callback function on the main UI thread.
                if (MainNativeThreadDispatcher.CheckAccess())
                {
                    // Already on the main native thread, so the delegate is called directly and
                    // can write to the out parameters.
                    compileError = _compile(
                            serializedDfir,
                            valueMarshalerCallback,
                            codeID,
                            ref info,
                            declaringClassRuntimeName,
                            out viBuffer,
                            out cptmSettings,
                            out checksum,
                            parameterSettings);

                    // The managed buffer is built from viBuffer before the finally block releases
                    // the native handle.
                    flattenedVI = new ManagedFlattenedObjectBuffer(viBuffer, this);
                }
                else
                {
                    // Out parameters cannot be captured by a lambda, so the dispatched call writes
                    // into these locals, which are copied out after Invoke returns.
                    uint cptmSettingsOut = 0;
                    int checksumOut = 0;
                    // Invoke blocks until the lambda has run on the main native thread. viBuffer
                    // and compileError are therefore set by the time the next lines read them.
                    MainNativeThreadDispatcher.Invoke(PlatformDispatcher.AsyncOperationAlwaysValid, (Action)(() =>
                    {
                        compileError = _compile(
                            serializedDfir,
                            valueMarshalerCallback,
                            codeID,
                            ref info,
                            declaringClassRuntimeName,
                            out viBuffer,
                            out cptmSettingsOut,
                            out checksumOut,
                            parameterSettings);
                    }));

                    // Same conversion as the direct path, now using the buffer the dispatched call
                    // produced.
                    flattenedVI = new ManagedFlattenedObjectBuffer(viBuffer, this);
                    cptmSettings = cptmSettingsOut;
                    checksum = checksumOut;
                }
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                // The exception is logged with its own identifier and then rethrown unchanged, so
                // callers still see the original failure.
                Log.ReportError(1738252801, e, "Caught an error while calling in to native code. This is bad, because it means we possibly did not unwind the native stack correctly, and lvffrt.dll is probably at least somewhat corrupted.");
                throw;
            }
            finally
            {
                // Respect lifetime of buffer as indicated by consumer of the native code generator.
                // Note that we must call this function on the main thread.
                viBuffer.DisposeHandle(this);
            }

            // Reaches the caller only when no exception escaped. A failing native code is returned
            // here rather than thrown.
            return compileError;
        }

        /// <summary>
        /// Method to invoke native compilation of an LVClass.
        /// </summary>
        public void CompileClass(
            string className,
            Utf8StringBuilder privateDataBuilder,
            MarshalValueCallback defaultValueMarshaler,
            CodeId codeId,
            out ManagedFlattenedObjectBuffer compiledClass)
        {
            // Get the compiled class object.
            NativeFlattenedObjectBuffer classBuffer = default(NativeFlattenedObjectBuffer); // Null

            // Set to null first, so the out parameter is assigned even if the native call throws.
            compiledClass = null;

            MgErr compileError;

            try
            {
                int length;

                // The builder is passed both as the marshaled XML object and, cast to int, as its
                // explicit length. The length of the returned buffer is ignored. Unlike Compile,
                // this call runs on the current thread without dispatching.
                compileError = _compileClass(privateDataBuilder, (int)privateDataBuilder.Length, className, defaultValueMarshaler, codeId, out classBuffer, out length);

                // Wraps the returned buffer before the finally block disposes the native handle.
                compiledClass = new ManagedFlattenedObjectBuffer(classBuffer, this);
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                Log.ReportError(1281680799, e, "Caught an error while calling in to native code. This is bad, because it means we possibly did not unwind the native stack correctly, and lvffrt.dll is probably at least somewhat corrupted.");
                throw;
            }
            finally
            {
                // Respect lifetime of buffer as indicated by consumer of the native code generator.
                // Note that we must call this function on the main thread.
                classBuffer.DisposeHandle(this);
            }

            // The error code is checked only after cleanup, so the native buffer handle is
            // released whether or not compilation succeeded.
            if (compileError != MgErr.NoError)
            {
                // Raises NIErrorException with the raw MgErr value as its code, rather than going
                // through ThrowIfError as the other methods do.
                throw new NIErrorException((int)compileError, "NCGCompileClass");
            }
        }

        /// <summary>
        /// Method to invoke building of a LabVIEW execution infomation file (.leif)
        /// </summary>
        [SuppressMessage("Microsoft.Usage", "CA2208:InstantiateArgumentExceptionsCorrectly", Justification = "Forwarding exception from native code")]
        public NativeDataPointer BuildLeif(
            IEnumerable<string> topLevelVIQualifiedNames,
            IEnumerable<string> exportedMemberQualifiedNames,
            IEnumerable<string> viQualifiedNames,
            ManagedFlattenedObjectBuffer[] viObjArray,
            IEnumerable<string> typeQualifiedNames,
            ManagedFlattenedObjectBuffer[] typeObjArray,
            string jsonifiedBuildSpec,
            IEnumerable<string> componentDependencies,
            IEnumerable<string> sharedLibraryDependencyRelativePaths,
            out int length)
        {
            // Initialized because its only assignment is inside the lambda passed to Invoke, which
            // definite assignment does not see.
            MgErr buildLeifError = MgErr.Paraphrase;
            IntPtr data = IntPtr.Zero;

            // Every pointer list starts empty, so the finally block always has a valid sequence to
            // free, even for lists not yet marshaled when an exception occurs.
            IEnumerable<IntPtr> viQualifiedNamesPtr = new List<IntPtr>();
            IEnumerable<IntPtr> typeQualifiedNamesPtr = new List<IntPtr>();
            IEnumerable<IntPtr> componentDependenciesPtr = new List<IntPtr>();
            IEnumerable<IntPtr> sharedLibraryDependenciesPtr = new List<IntPtr>();
            IEnumerable<IntPtr> topLevelVIQualifiedNamesPtr = new List<IntPtr>();
            IEnumerable<IntPtr> exportedMemberQualifiedNamesPtr = new List<IntPtr>();
            try
            {
                // Each flattened VI and type object is turned into a native buffer pointer. The
                // resulting arrays keep the order of viObjArray and typeObjArray, which must line
                // up with the matching name sequences.
                var viObjPtrs = viObjArray.Select(viObj => AllocateNativeFlattenedObjectBuffer(viObj).Value).ToArray();
                var typeObjPtrs = typeObjArray.Select(typeObj => AllocateNativeFlattenedObjectBuffer(typeObj).Value).ToArray();

                // Each name becomes a separately allocated native UTF-8 string. The resulting
                // pointer lists are freed in the finally block below.
                viQualifiedNamesPtr = MarshalToUtf8ByteArrays(viQualifiedNames);
                typeQualifiedNamesPtr = MarshalToUtf8ByteArrays(typeQualifiedNames);
                componentDependenciesPtr = MarshalToUtf8ByteArrays(componentDependencies);
                sharedLibraryDependenciesPtr = MarshalToUtf8ByteArrays(sharedLibraryDependencyRelativePaths);
                topLevelVIQualifiedNamesPtr = MarshalToUtf8ByteArrays(topLevelVIQualifiedNames);
                exportedMemberQualifiedNamesPtr = MarshalToUtf8ByteArrays(exportedMemberQualifiedNames);

                // Out parameter length cannot be written inside the lambda, so the native call
                // fills lengthOut, which is copied to length afterwards.
                var lengthOut = 0;

                // Runs the build on the main native thread and blocks until it finishes. Each
                // count comes from re-enumerating the source sequence, so every sequence must
                // yield the same items each time. For example, three component dependencies give a
                // count of 3 and a three-pointer array.
                Invoke(() => buildLeifError = _buildLeif(viQualifiedNames.Count(), viQualifiedNamesPtr.ToArray(), viObjPtrs,
                    typeQualifiedNames.Count(), typeQualifiedNamesPtr.ToArray(), typeObjPtrs, jsonifiedBuildSpec,
                    componentDependencies.Count(), componentDependenciesPtr.ToArray(),
                    sharedLibraryDependencyRelativePaths.Count(), sharedLibraryDependenciesPtr.ToArray(),
                    topLevelVIQualifiedNames.Count(), topLevelVIQualifiedNamesPtr.ToArray(),
                    exportedMemberQualifiedNames.Count(), exportedMemberQualifiedNamesPtr.ToArray(),
                    out lengthOut, out data));
                // Only reached when Invoke returned normally. On an exception, the rethrow below
                // exits before length would be needed.
                length = lengthOut;
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                Log.ReportError(498955379, e, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
            finally
            {
                // Releases every UTF-8 string allocated above, on both the success and the
                // exception path.
                FreeUtf8ByteArrays(viQualifiedNamesPtr);
                FreeUtf8ByteArrays(typeQualifiedNamesPtr);
                FreeUtf8ByteArrays(componentDependenciesPtr);
                FreeUtf8ByteArrays(sharedLibraryDependenciesPtr);
                FreeUtf8ByteArrays(topLevelVIQualifiedNamesPtr);
                FreeUtf8ByteArrays(exportedMemberQualifiedNamesPtr);
            }

            // Checked after the string buffers are freed. A failure is labelled NCGBuildComponent.
            MgErrExtensions.ThrowIfError(buildLeifError, "NCGBuildComponent");
            // Pairs the returned native pointer with this library, which owns its lifetime; the
            // byte count is reported through length.
            return new NativeDataPointer(data, this);
        }

        /// <summary>
        /// Builds the list eagerly, so each string is marshaled exactly once and the pointers keep
        /// the input order. An empty sequence yields an empty list, giving a zero count and an
        /// empty array to the native call.
        /// </summary>
        private static IEnumerable<IntPtr> MarshalToUtf8ByteArrays(IEnumerable<string> managedStrings)
        {
            var pointers = new List<IntPtr>();
            foreach (var str in managedStrings)
            {
                // MarshalManagedToNative allocates a native UTF-8 copy of the string; each such
                // pointer must later be passed to CleanUpNativeData.
                pointers.Add(Utf8Marshaler.GetInstance(string.Empty).MarshalManagedToNative(str));
            }
            return pointers;
        }

        /// <summary>
        /// The counterpart of MarshalToUtf8ByteArrays: it frees each pointer through the same
        /// marshaler that allocated it.
        /// </summary>
        private static void FreeUtf8ByteArrays(IEnumerable<IntPtr> utf8ByteArrays)
        {
            foreach (var ptr in utf8ByteArrays)
            {
                Utf8Marshaler.GetInstance(string.Empty).CleanUpNativeData(ptr);
            }
        }

        /// <summary>
        /// Method to add a resource named <paramref name="resourceName"/>
        /// to an ELF file located at <paramref name="elfFilePath"/>. The
        /// ELF file will be created if it doesn't already exist.
        /// </summary>
        public void AddElfResource(string elfFilePath, string resourceName, byte[] resource)
        {
            MgErr addError;
            try
            {
                // The byte array and its length are passed together; the marshaler sizes the array
                // from that length argument. A null resource throws at .Length before any native
                // call is made.
                addError = _addElfResource(elfFilePath, resourceName, resource, (uint)resource.Length);
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                Log.ReportError(1376374206, e, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }

            // A non-success code from the native add becomes an exception labelled
            // NCGAddELFResource.
            MgErrExtensions.ThrowIfError(addError, "NCGAddELFResource");
        }

        /// <summary>
        /// Method to get the resource named <paramref name="resourceName"/> from
        /// an ELF file located at <paramref name="elfFilePath"/>.
        /// </summary>
        public byte[] GetElfResource(string elfFilePath, string resourceName)
        {
            // Starts at zero, so the finally block frees the buffer only when the native call
            // actually handed one back.
            var pPtr = IntPtr.Zero;

            try
            {
                MgErr getError;
                uint resourceLength;
                byte[] resourceBuffer;

                try
                {
                    getError = _getElfResource(elfFilePath, resourceName, out pPtr, out resourceLength);
                }
                catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
                {
                    Log.ReportError(2444924341, e, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                    throw;
                }


                // Throws before the copy, so a failed lookup never reads from pPtr; the finally
                // block still releases any pointer that was set.
                MgErrExtensions.ThrowIfError(getError, "NCGGetELFResource");

                // Copies the native bytes into a managed array of resourceLength bytes; a length
                // of 0 gives an empty array. The length is cast to int for Marshal.Copy.
                resourceBuffer = new byte[resourceLength];
                Marshal.Copy(pPtr, resourceBuffer, 0, (int)resourceLength);

                return resourceBuffer;
            }
            finally
            {
                if (pPtr != IntPtr.Zero)
                {
                    // Releases the buffer returned by NCGGetELFResource on every path, including
                    // the one where ThrowIfError raised.
                    DSDisposePointer(pPtr);
                }
            }
        }

        /// <summary>
        /// Method to retrieve the names of the exports of a Shared Library otherwise not exposed in LabVIEW
        /// </summary>
        public void ReadSharedLibraryExports(
            string libraryPath,
            out string[] undecoratedNames,
            out string[] decoratedNames)
        {
            MgErr readExportsError;
            try
            {
                int _;
                // The export count is discarded because the marshaler already used it to size both
                // output arrays.
                readExportsError = _readSharedLibraryExports(libraryPath, out undecoratedNames, out decoratedNames, out _);
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                Log.ReportError(2867730180, e, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
            // Raised after the catch block, so a native error code is reported as an exception
            // labelled NCGReadWinLibExports.
            MgErrExtensions.ThrowIfError(readExportsError, "NCGReadWinLibExports");
        }

        /// <summary>
        /// Guarantee loading of the compiler DLL and running of the callback function on the main UI thread
        /// and block until complete.
        /// </summary>
        public void Invoke(Action action)
        {
            // InvokeIfNecessary runs the action immediately when the caller is already on the main
            // native thread, and dispatches it there otherwise.
            MainNativeThreadDispatcher.InvokeIfNecessary(PlatformDispatcher.AsyncOperationAlwaysValid, action, nameof(Invoke));
        }

        /// <summary>
        /// Guarantee loading of the compiler DLL and running of the callback function on the main UI thread.
        /// </summary>
        public Task InvokeAsync(Action action)
        {
            // The task completes only when realAction reaches SetResult or SetException.
            var completionSource = new TaskCompletionSource<bool>();
            Action realAction = () =>
            {
                try
                {
                    action();
                    // SetResult runs only if the action returns normally. If the action throws, the
                    // task is faulted with that exception.
                    completionSource.SetResult(true);
                }
                catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
                {
                    completionSource.SetException(e);
                }
            };

            // When already on the main thread, the action runs synchronously, so the returned task
            // is already finished. Otherwise it is queued with BeginInvoke and the task completes
            // later.
            if (MainNativeThreadDispatcher.CheckAccess())
            {
                realAction();
            }
            else
            {
                MainNativeThreadDispatcher.BeginInvoke(PlatformDispatcher.AsyncOperationAlwaysValid, realAction, nameof(InvokeAsync));
            }

            return completionSource.Task;
        }

        /// <summary>
        /// Returns the container refnum subtype of <paramref name="nativeType"/> as NIType.
        /// If the refnum does not have a type, then <see cref="NIType.Unset"/> is returned.
        /// </summary>
        public NIType GetContainerRefnumSubTD(NativeDataType nativeType, IJsonTypeSerialization serializer)
        {
            try
            {
                // The native call returns the container's element type pointer, or null when the
                // refnum has no type; a null result falls through to NIType.Unset.
                TdrPointer refnumType = _getContainerRefnumSubTd(nativeType.TdrPointer);
                if (!refnumType.IsNull())
                {
                    // The wrapper is owned by NativeExecutionLibrary.Instance rather than this
                    // library and is disposed once the conversion finishes.
                    using (var type = new NativeDataType(refnumType, NativeExecutionLibrary.Instance))
                    {
                        // The serializer is cast with as, so a serializer that is not a
                        // NativeJsonTypeSerialization reaches the visitor as null.
                        var visitor = new NativeDataTypeToNITypeVisitor(serializer as NativeJsonTypeSerialization);
                        visitor.Visit(type);
                        return visitor.NIType;
                    }
                }
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                Log.ReportError(4034883283, e, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
            return NIType.Unset;
        }

        /// <summary>
        /// Registers UI Event Parameters with RTExecFW.
        /// </summary>
        public void RegisterUIEventParameters(uint eventId, int sourceId, int dynamicEventIndex, string jsonStringEncodedParameters)
        {
            MgErr registerUIEventParametersError = MgErr.Paraphrase;
            Action action = () =>
            {
                // Both the native call and the error check run inside the action, on the main
                // native thread. A failure is raised there and reaches the catch below through
                // Invoke.
                registerUIEventParametersError = _registerUIEventParameters(eventId, sourceId, dynamicEventIndex, jsonStringEncodedParameters);
                MgErrExtensions.ThrowIfError(registerUIEventParametersError, "NCGRegisterUIEventParameters");
            };

            try
            {
                Invoke(action);
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                Log.ReportError(3207292738, e, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
        }

        /// <summary>
        /// Requests the return type of a CompiledCode file.  Used with the REF_EXTERNAL_CALLNODE item and return type of SA.
        /// </summary>
        public unsafe NIType ReadConnectorPaneAndVersionFromCGFile(string viPath, IJsonTypeSerialization serializer, out uint majorVersion, out uint minorVersion, out bool is64Bit)
        {
            IntPtr tdr;
            IntPtr ptabElts;
            int execFlags, pattern, ptab;
            MgErr err;

            try
            {
                // Runs on the caller's thread. The native call returns two arrays of ptab entries
                // plus the connector-pane flags, pattern and version information.
                err = _getConnectorPaneAndVersionInfoFromVIPath(viPath, out tdr, out ptabElts, out execFlags, out pattern, out ptab, out majorVersion, out minorVersion, out is64Bit);
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                Log.ReportError(3010476731, e, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
            MgErrExtensions.ThrowIfError(err, "NCGGetConnectorPaneInfoFromVIPath");

            // Takes the text after the last backslash and replaces dots with underscores, turning
            // a path ending in \My.vi into My_vi. Without a backslash, LastIndexOf gives -1, so
            // the whole path is used.
            var viSignature = viPath.Substring(viPath.LastIndexOf('\\') + 1).Replace('.', '_');

            var functionBuilder = PFTypes.Factory.DefineFunction(viSignature);
            // The entry count, pattern and flags are stored as attributes on the function type, so
            // the raw connector-pane values travel with the resulting NIType.
            functionBuilder.AddAttribute(NativeDataLibrary.NumberOfElementsName, ptab, true);
            functionBuilder.AddAttribute(NativeDataLibrary.PatternAttributeName, pattern, true);
            functionBuilder.AddAttribute(NativeDataLibrary.FlagsAttributeName, execFlags, true);

            // Both arrays are sized by ptab, the element count the native call reported.
            var vitdsToParameterize = new int[ptab];
            var parameterTdrPointers = new TdrPointer[ptab];

            // Copies ptab int flag values, one per connector-pane entry, from the native table.
            Marshal.Copy(ptabElts, vitdsToParameterize, 0, ptab);
            for (var i = 0; i < ptab; i++)
            {
                // Reads the i-th type pointer by stepping sizeof(TdrPointer) bytes per entry; with
                // an 8-byte TdrPointer, entry 2 is read at offset 16.
                parameterTdrPointers[i] = (TdrPointer)Marshal.PtrToStructure((IntPtr)((byte*)tdr + (i * sizeof(TdrPointer))), typeof(TdrPointer));
            }

            // A single visitor is reused for every parameter; its NIType is read right after each
            // Visit.
            var nitypeVisitor = new NativeDataTypeToNITypeVisitor(serializer as NativeJsonTypeSerialization);

            for (var idx = 0; idx < ptab; ++idx)
            {
                // Each parameter's native type wrapper is disposed after conversion.
                using (var paramVit = new NativeDataType(parameterTdrPointers[idx], this))
                {
                    try
                    {
                        nitypeVisitor.Visit(paramVit);
                        var convertedParamType = nitypeVisitor.NIType;
                        // Parameters that convert to Void are skipped, so they get no parameter in
                        // the function type.
                        if (convertedParamType != PFTypes.Void)
                        {
                            // Reference types, or types that contain them, are replaced with Void
                            // but still get a parameter, unlike types that were Void from the
                            // start.
                            if (convertedParamType.IsOrContainsReferenceType())
                            {
                                convertedParamType = PFTypes.Void;
                            }

                            // Error types are kept as they are. Other types have their
                            // non-encapsulated type definitions removed.
                            convertedParamType = convertedParamType.ReplaceTypeDefinitionType(t =>
                                t.IsError() ? t : NationalInstruments.DataManagement.SourceModel.TypeDefinitionDataHelpers.RemoveNonEncapsulatedTypeDefinition(t));

                            CreateParameterForNativeConnectorPane(convertedParamType, idx, vitdsToParameterize[idx], functionBuilder, paramVit.Name);
                        }
                    }
                    catch (System.NotImplementedException)
                    {
                        // A type the visitor cannot convert is recorded as a Void parameter, so
                        // its connector-pane index and flags are still kept.
                        CreateParameterForNativeConnectorPane(PFTypes.Void, idx, vitdsToParameterize[idx], functionBuilder, paramVit.Name);
                        continue;
                    }
                }
            }
            // Frees both native arrays once every entry has been converted.
            Free(tdr);
            Free(ptabElts);           

            // Dynamic-dispatch methods are marked as instance methods; every other VI becomes a
            // static function.
            if (functionBuilder.IsDynamicDispatchMethod())
            {
                functionBuilder.IsStatic = false;
            }
            else
            {
                functionBuilder.IsStatic = true;
            }

            // The function type carries the VI name, the connector-pane attributes and one
            // parameter for each entry kept above.
            return functionBuilder.CreateType();
        }

        /// <summary>
        /// Turns one connector-pane flag value into passing rules. With PtabEltIsTerminalIndex
        /// (0x100) set, the breakout bit decides the flavor; otherwise it decides the data flow.
        /// For example, 0x900 gives an optional-by-default flavor, 0x100 a must-be-specified
        /// flavor, 0x800 an optional-by-default flow, and 0 a must-be-specified flow.
        /// </summary>
        private void CreateParameterForNativeConnectorPane(NIType paramNIType, int connectorPaneIndex, int ptab, NIFunctionBuilder functionBuilder, string paramName)
        {
            var dataFlow = NIParameterPassingRule.FunctionSpecified;        // Always an input parameter (indicated by Flow Type.Data)
            var dataFlavor = NIParameterPassingRule.FunctionSpecified;      // Control or Indicator flavor

            if ((ptab & PtabEltIsTerminalIndex) != 0)
            {
                dataFlavor = ((ptab & PtabEltBreakoutValue) != 0) ? NIParameterPassingRule.OptionalByDefault : NIParameterPassingRule.MustBeSpecified;
            }
            else
            {
                dataFlow = ((ptab & PtabEltBreakoutValue) != 0) ? NIParameterPassingRule.OptionalByDefault : NIParameterPassingRule.MustBeSpecified;
            }

            var paramBuilder = functionBuilder.DefineParameter(paramNIType, paramName, dataFlow, dataFlavor);
            // The raw flag value and the connector-pane index are attached, so the native layout
            // can be recovered from the parameter.
            paramBuilder.AddAttribute(NativeDataLibrary.PtabAttributeName, ptab, true);
            paramBuilder.AddAttribute(NativeDataLibrary.IndexAttributeName, connectorPaneIndex, true);
        }

        /// <summary>
        /// COM variant representing the compile LabVIEW context.
        /// </summary>
        public NativeLVContext CompileLVContext => _compileContext.Value;
        private NativeLVContext GetCompileLVContext()
        {
            // Assigned inside the dispatched lambda, so it needs an initial value for definite
            // assignment.
            MgErr error = MgErr.NoError;
            var contextPointer = IntPtr.Zero;

            try
            {
                // Fetches the context on the main native thread at Normal priority and blocks
                // until it is done.
                MainNativeThreadDispatcher.Invoke(PlatformDispatcherPriority.Normal, () =>
                {
                    error = _getCompileLVContext(out contextPointer);
                }, "Getting compile Context from NCG");
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                Log.ReportError(0, e, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }

            // Checked after the dispatch, so a native failure surfaces as an exception here.
            // Through Lazy, the same exception is rethrown on later accesses.
            MgErrExtensions.ThrowIfError(error, nameof(_getCompileLVContext));
            // Wraps the pointer returned by the native call.
            return new NativeLVContext(contextPointer);
        }

        /// <summary>
        /// Registers a native object type into the ObjectManager
        /// </summary>
        public void RegisterObjectManagerUdrClass(
            RefnumKind udrKind,
            string udrNamespace,
            string udrClass,
            string udrParentClass,
            string libraryPathName,
            string openFunction,
            string openWithContextFunction,
            string closeFunction,
            string flattenFunction,
            string unflattenFunction,
            string flattenDuplicateFunction,
            string eventRegisterFunction,
            string eventRegisterCompleteFunction,
            string eventUnregisterFunction,
            string nameToCompiledNameFunction,
            RefnumCleanupMode cleanupMode,
            bool caseSensitive,
            bool scopeToProject)
        {
            MgErr registerError;
            try
            {
                // The enum arguments are cast to int to match the native prototype; all names pass
                // through the UTF-8 marshaler.
                registerError = _registerObjectManagerUdrClass(
                    (int)udrKind,
                    udrNamespace,
                    udrClass,
                    udrParentClass,
                    libraryPathName,
                    openFunction,
                    openWithContextFunction,
                    closeFunction,
                    flattenFunction,
                    unflattenFunction,
                    flattenDuplicateFunction,
                    eventRegisterFunction,
                    eventRegisterCompleteFunction,
                    eventUnregisterFunction,
                    nameToCompiledNameFunction,
                    (int)cleanupMode,
                    caseSensitive,
                    scopeToProject);
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                Log.ReportError(1526047333, e, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
            // A native registration error becomes an exception labelled with the delegate field's
            // name.
            MgErrExtensions.ThrowIfError(registerError, nameof(_registerObjectManagerUdrClass));
        }

        /// <summary>
        /// Registers an LVClass into the ObjectManager
        /// </summary>
        public void RegisterObjectManagerUdrClass(RefnumKind udrKind, string udrNamespace, string udrClass)
        {
            // Delegates to the full overload with an empty string for the parent class, library
            // path and every callback function name. It uses NativeRefnum cleanup,
            // case-insensitive names and project scoping.
            RegisterObjectManagerUdrClass(
                udrKind,
                udrNamespace,
                udrClass,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                string.Empty,
                RefnumCleanupMode.NativeRefnum,
                false,
                true);
        }

        /// <summary>
        /// Registers an event into the ObjectManager.
        /// </summary>
        public void RegisterObjectManagerUdrClassEvent(
            RefnumKind udrKind,
            string udrNamespace,
            string udrClass,
            int eventCode,
            string parametersFlags,
            string parametersType)
        {
            MgErr registerError;
            try
            {
                // The kind is cast to int and the event code and parameter descriptions are passed
                // through unchanged.
                registerError = _registerObjectManagerUdrClassEvent(
                    (int)udrKind,
                    udrNamespace,
                    udrClass,
                    eventCode,
                    parametersFlags,
                    parametersType);
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                Log.ReportError(989648448, e, NCGLibrary.ExceptionAcrossBoundariesErrorMessage);
                throw;
            }
            // A native failure becomes an exception labelled with the delegate field's name.
            MgErrExtensions.ThrowIfError(registerError, nameof(_registerObjectManagerUdrClassEvent));
        }

        #endregion

        #region Private Data

        // Function pointer to MGApp
        private MgAppDelegate _getMgApp;
        /// <summary>
        /// Each delegate field is assigned once in the constructor and read by the wrappers
        /// afterwards.
        /// </summary>
        private MgGetAppApiVersionDelegate _getMgGetAppApiVersion;
        private CompileDelegate _compile;
        private CompileClassDelegate _compileClass;
        private BuildLeifDelegate _buildLeif;
        private ReadSharedLibraryExportsDelegate _readSharedLibraryExports;
        private AddElfResourceDelegate _addElfResource;
        private GetElfResourceDelegate _getElfResource;
        private RegisterObjectManagerUdrClassDelegate _registerObjectManagerUdrClass;
        private RegisterObjectManagerUdrClassEventDelegate _registerObjectManagerUdrClassEvent;
        private GetConnectorPaneAndVersionInfoFromVIPathDelegate _getConnectorPaneAndVersionInfoFromVIPath;
        private GetContainerRefnumSubTDDelegate _getContainerRefnumSubTd;
        private RegisterUIEventParametersDelegate _registerUIEventParameters;
        private GetCompileLVContextDelegate _getCompileLVContext;
        /// <summary>
        /// Cached API version, read once in the constructor through MGApp and MGGetAppAPIVersion.
        /// </summary>
        private uint _version;
        /// <summary>
        /// Created in the constructor; it calls GetCompileLVContext on the first access to
        /// CompileLVContext.
        /// </summary>
        private Lazy<NativeLVContext> _compileContext;
        #endregion

        #region constants
        /// <summary>
        /// Maximum number of connector pane terminals
        /// </summary>
        public const int MaxConnecterPaneTerminals = 512;

        // Connector pane table element flags
        private const long PtabEltIsTerminalIndex = 0x100;
        /// <summary>
        /// Marks a connector-pane entry as optional by default.
        /// CreateParameterForNativeConnectorPane applies it to the flavor when
        /// PtabEltIsTerminalIndex is also set, and to the data flow otherwise.
        /// </summary>
        private const long PtabEltBreakoutValue = 0x800;

        /// <summary>
        /// Gets the default code identifier.
        /// </summary>
        /// <value>The default code identifier.</value>
        public static CodeId DefaultCodeId =>
            Environment.Is64BitProcess ? NativeBackend.CodeId.Amd64 : NativeBackend.CodeId.Win32Pentium;
        #endregion
    }
}

// Stand-in for the runtime engine's managed wrapper: the base of the plug-in's engine libraries.
using System;
using NationalInstruments.Core;
using NationalInstruments.NativeTarget.Runtime.Engine;
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>
    /// Base of every managed library that talks to the runtime engine: the loaded engine, the
    /// engine's main thread, logging, and the engine's memory manager (the DS* functions).
    /// Memory that the engine hands out is freed through these functions and no other way.
    /// </summary>
    public class NativeDataLibrary
    {
        /// <summary>Attribute names that connector pane types read back from the engine carry.</summary>
        public const string NumberOfElementsName = "NumberOfElements";
        public const string PatternAttributeName = "Pattern";
        public const string FlagsAttributeName = "Flags";
        public const string PtabAttributeName = "Ptab";
        public const string IndexAttributeName = "Index";

        /// <summary>The flavors of refnum an engine type description can be.</summary>
        public enum RefnumFlavor
        {
            GenericRefnum,
            EventQueue,
            Notifier,
            DvrRef,
            VIRef,
            UserEvent,
            Class,
            ActiveX,
            DotNetRefnum,
        }

        private static readonly PlatformDispatcher _mainNativeThreadDispatcher = new PlatformDispatcher("Runtime engine main thread");

        protected NativeDataLibrary()
            : this(NCGLibraryKind.NotHardcoded)
        {
        }

        protected NativeDataLibrary(NCGLibraryKind kind)
        {
            NativeInstance = new NativeInstance(NativeEngine.Instance);
            Log = new NativeLibraryLog();
        }

        /// <summary>The loaded runtime engine; its exports are bound through LoadFunction.</summary>
        public NativeInstance NativeInstance { get; }

        /// <summary>The engine's main thread, shared by every library.</summary>
        public PlatformDispatcher MainNativeThreadDispatcher => _mainNativeThreadDispatcher;

        /// <summary>The log this library reports through.</summary>
        public NativeLibraryLog Log { get; }

        private NativeEngine Engine => NativeInstance.Engine;

        /// <summary>Allocates an engine pointer of <paramref name="size"/> bytes.</summary>
        public IntPtr DSNewPtr(int size) => Engine.DSNewPtr(size);

        /// <summary>Allocates a zeroed engine pointer.</summary>
        public IntPtr DSNewPClr(UIntPtr size) => Engine.DSNewPClr(size);

        /// <summary>Frees an engine pointer.</summary>
        public MgErr DSDisposePointer(IntPtr pointer) => Engine.DSDisposePointer(pointer);

        /// <summary>Allocates an engine handle (a pointer to a pointer to a block).</summary>
        public IntPtr DSNewHandle(int size) => Engine.DSNewHandle(size);

        /// <summary>Frees an engine handle and its block.</summary>
        public MgErr DSDisposeHandle(IntPtr handle) => Engine.DSDisposeHandle(handle);

        /// <summary>Resizes the block of an engine handle.</summary>
        public MgErr DSSetHandleSize(IntPtr handle, UIntPtr size) => Engine.DSSetHandleSize(handle, size);

        /// <summary>Frees memory that the engine allocated as a pointer.</summary>
        public void Free(IntPtr pointer) => Engine.DSDisposePointer(pointer);

        /// <summary>Copies a managed flattened object into an engine handle the engine can load.</summary>
        public NativeFlattenedObjectBuffer AllocateNativeFlattenedObjectBuffer(ManagedFlattenedObjectBuffer buffer)
        {
            return buffer.AllocateNativeFlattenedObjectBuffer(this);
        }
    }
}

// Stand-in for the runtime engine's managed side: the execution library the host itself loads.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.DataTypes;
using NationalInstruments.ExecutionFramework;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>
    /// The host's own library over the runtime engine's execution exports; the plug-in's
    /// NativeExecutionLibrary derives from it.
    /// </summary>
    public class NativeRuntimeExecutionLibrary : NativeDataLibrary
    {
        private static readonly Lazy<NativeRuntimeExecutionLibrary> _instance =
            new Lazy<NativeRuntimeExecutionLibrary>(() => new NativeRuntimeExecutionLibrary());

        protected NativeRuntimeExecutionLibrary()
        {
        }

        /// <summary>The host's instance.</summary>
        public static NativeRuntimeExecutionLibrary Instance => _instance.Value;

        /// <summary>The clones of the VI loaded under <paramref name="runtimeName"/> in <paramref name="context"/>.</summary>
        public IEnumerable<CloneVIInfo> GetAllClones(string runtimeName, NativeLVContext context)
        {
            return NativeInstance.Engine.GetClones(runtimeName, context).Select(c => new CloneVIInfo(c.Key, c.Value)).ToList();
        }

        /// <summary>The engine type description of <paramref name="type"/>.</summary>
        public NativeDataType CreateNativeDataTypeFromNIType(NIType type, IJsonTypeSerialization serializer) =>
            NativeDataType.FromNIType(type, serializer, this);

        /// <summary>A type description read back from its flat form.</summary>
        public NativeDataType UnflattenNativeDataType(NativeLVContext context, byte[] flattenedType) =>
            NativeExecutionLibraryRestricted.UnflattenNativeDataType(context, flattenedType);

        /// <summary>A new data buffer of the type holding its default value.</summary>
        public IntPtr AllocateTdrDataBuffer(NativeDataType type, bool initializeToDefault) =>
            NativeExecutionLibraryRestricted.AllocateTdrDataBuffer(type, initializeToDefault);

        /// <summary>Reads flat data (from <paramref name="offset"/>) into a data buffer of the type.</summary>
        public void UnflattenDataToTdrDataPointer(byte[] data, int length, int offset, NativeDataType type, IntPtr buffer) =>
            NativeExecutionLibraryRestricted.UnflattenDataToTdrDataPointer(data, length, offset, type, buffer);

        /// <summary>Releases a type description the engine handed out.</summary>
        public void DeleteNativeType(TdrPointer type)
        {
            NativeInstance.Engine.DisposeType(type);
        }

        /// <summary>Bytes data of the type takes in place.</summary>
        public int GetNativeDataSize(NativeDataType type) => NativeInstance.Engine.FindType(type.TdrPointer).Size;

        /// <summary>Frees what data of the type holds and sets it back to the type's default value.</summary>
        public void ResetToNativeDefaultData(NativeDataType type, IntPtr data)
        {
            NativeInstance.Engine.NCGDeflateData(type.TdrPointer, data);
            NativeInstance.Engine.NCGInflateDefaultData(type.TdrPointer, data);
        }

        /// <summary>The state of a loaded VI or clone.</summary>
        public ExecutionState GetExecutionState(VIReference viReference) => (ExecutionState)NativeInstance.Engine.NCGGetExecutionState(viReference);

        /// <summary>Lets running VIs call the shared libraries named.</summary>
        public void AddWhitelistedDlls(IEnumerable<string> libraryNames)
        {
            var names = libraryNames.ToArray();
            NativeInstance.Engine.NCGAddWhitelistedDlls(names, names.Length);
        }

        /// <summary>Empties the list of shared libraries running VIs may call.</summary>
        public void ResetWhitelistedDlls() => NativeInstance.Engine.NCGResetWhitelistedDlls();

        /// <summary>Stops the engine's lifetime callbacks to the runtime for the context.</summary>
        public void UnregisterLifetimeCallbacks(NativeLVContext context) => NativeInstance.Engine.NCGUnregisterLifetimeCallbacks(context);

        /// <summary>The reference external code uses for the application instance of the context.</summary>
        public ApplicationReference GetApplicationReferenceFromContext(NativeLVContext context) =>
            new ApplicationReference(NativeInstance.Engine.NCGGetApplicationReference(context));
    }
}

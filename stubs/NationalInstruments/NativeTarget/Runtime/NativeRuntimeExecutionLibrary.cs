// Stand-in for the runtime engine's managed side: the execution library the host itself loads.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;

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

        /// <summary>
        /// A type description read back from its flattened form (the UTF-8 type text); throws
        /// <see cref="NIErrorException"/> for bytes that are no type.
        /// </summary>
        public NativeDataType UnflattenNativeDataType(NativeLVContext context, byte[] flattenedType)
        {
            try
            {
                return new NativeDataType(NativeInstance.Engine.NewType(Encoding.UTF8.GetString(flattenedType)), this);
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is KeyNotFoundException
                || e is ArgumentException || e is IndexOutOfRangeException)
            {
                throw new NIErrorException((int)MgErr.InvalidFile, "Not a flattened type.");
            }
        }

        /// <summary>The flattened form of a type description (its UTF-8 type text).</summary>
        public byte[] FlattenNativeDataType(NativeLVContext context, NativeDataType type) =>
            Encoding.UTF8.GetBytes(NativeInstance.Engine.FindType(type.TdrPointer).Text);

        /// <summary>
        /// A data buffer for the type (freed with DSDisposePointer after its contents are deflated);
        /// set to the type's default value when <paramref name="initializeToDefault"/>.
        /// </summary>
        public IntPtr AllocateTdrDataBuffer(NativeDataType type, bool initializeToDefault)
        {
            int size = GetNativeDataSize(type);
            return initializeToDefault ? DSNewPClr((UIntPtr)(uint)size) : DSNewPtr(size);
        }

        /// <summary>Reads flattened data (from <paramref name="offset"/>) into a data buffer of the type.</summary>
        public void UnflattenDataToTdrDataPointer(byte[] data, int length, int offset, NativeDataType type, IntPtr buffer)
        {
            using (var reader = new BinaryReader(new MemoryStream(data, offset, length - offset)))
            {
                NativeInstance.Engine.FindType(type.TdrPointer).Unflatten(reader, buffer, NativeInstance.Engine);
            }
        }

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
    }
}

// Stand-in for the runtime engine's managed side: a managed copy-holder of a value in engine data.
using System;
using NationalInstruments.DataTypes;
using NationalInstruments.NativeTarget.Runtime.Marshaling;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>
    /// Holds its own copy of a value of engine data (so it stays readable after the engine reuses
    /// the original) and reads it as a managed value. Disposing frees the copy.
    /// </summary>
    public sealed class NativeDataBuffer : IDisposable
    {
        private readonly NativeMarshal _marshal;
        private readonly NativeDataType _type;
        private IntPtr _data;

        private NativeDataBuffer(NativeMarshal marshal, IntPtr data, NativeDataType type)
        {
            _marshal = marshal;
            _type = type;
            _data = data;
        }

        /// <summary>A buffer holding a copy of the data of type <paramref name="type"/> at <paramref name="data"/>.</summary>
        public static NativeDataBuffer CreateNativeDataBuffer(NativeMarshal marshal, IntPtr data, NativeDataType type)
        {
            byte[] flat = NativeExecutionLibraryRestricted.FlattenTdrData(type, data);
            IntPtr copy = marshal.InteropLibrary.DSNewPClr((UIntPtr)(uint)marshal.InteropLibrary.NativeInstance.Engine.FindType(type.TdrPointer).Size);
            NativeRuntimeExecutionLibrary.Instance.UnflattenDataToTdrDataPointer(flat, flat.Length, 0, type, copy);
            return new NativeDataBuffer(marshal, copy, type);
        }

        /// <summary>The kind of the held value's type.</summary>
        public NativeTypeCode DataTypeCode => _type.NativeTypeCode;

        /// <summary>The held value as a managed object.</summary>
        public object GetManagedValue() => _marshal.Read(_data, _type);

        /// <summary>The NIType of an engine type description.</summary>
        public NIType GetNITypeFromNativeDataType(NativeDataType type) => _marshal.GetNIType(type);

        /// <summary>Reads the held value with a reader of the caller's; false when the reader gave none.</summary>
        public bool TryGetManagedValueUsingCustomReader(BufferToRawDataCopier customDataReader, out object value) =>
            customDataReader(_data, _type, out value);

        public void Dispose()
        {
            if (_data != IntPtr.Zero)
            {
                _marshal.InteropLibrary.NativeInstance.Engine.NCGFreeTdrDataBuffer(_type.TdrPointer, _data);
                _data = IntPtr.Zero;
            }
        }
    }
}

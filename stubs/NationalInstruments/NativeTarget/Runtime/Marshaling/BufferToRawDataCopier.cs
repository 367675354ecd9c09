// Stand-in for the runtime engine's managed side: a reader of engine data chosen by the caller.
using System;

namespace NationalInstruments.NativeTarget.Runtime.Marshaling
{
    /// <summary>Reads the data of type <paramref name="type"/> at <paramref name="data"/>; false when it cannot.</summary>
    public delegate bool BufferToRawDataCopier(IntPtr data, NativeDataType type, out object value);
}

using System.Runtime.InteropServices;
using NationalInstruments.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// The delegate signature for the callback used by MarshalingUtilities.CallMarshalingCallback.
    /// </summary>
    /// <param name="id">An ID identifying the method that requested marshaling.</param>
    /// <param name="buffer">A reference to the buffer that requested marshaling.</param>
    /// <param name="tdr">A reference to the TDR that requested marshaling.</param>
    [UnmanagedFunctionPointer(CallingConvention.Cdecl)]
    public delegate void MarshalValueCallback(int id, System.IntPtr buffer, TdrPointer tdr);
}

// Stand-in for the runtime engine's managed wrapper: a signal's value as the engine hands it out.
using System;
using NationalInstruments.NativeTarget.Runtime;

namespace NationalInstruments.Restricted.NativeTarget.Runtime
{
    /// <summary>A signal of a running VI: its identifier (engine UTF-8), its type and its data, all engine memory.</summary>
    public struct SignalDataInfo
    {
        public SignalDataInfo(IntPtr signalIdPointer, TdrPointer dataTdr, IntPtr dataPointer)
        {
            SignalIdPointer = signalIdPointer;
            DataTdr = dataTdr;
            DataPointer = dataPointer;
        }

        /// <summary>The signal's identifier, zero-terminated UTF-8 owned by the engine.</summary>
        public IntPtr SignalIdPointer { get; }

        /// <summary>The type of the signal's data.</summary>
        public TdrPointer DataTdr { get; }

        /// <summary>The signal's data.</summary>
        public IntPtr DataPointer { get; }

        /// <summary>Reads the signal's identifier.</summary>
        public string MarshalSignalId() => Utf8Marshaler.NativeToString(SignalIdPointer);
    }
}

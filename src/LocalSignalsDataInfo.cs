using System.Collections.Generic;
using System.Linq;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Runtime.Marshaling;
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// The wire values of a node the engine is highlighting, as it hands them to the StartHighlighting
    /// callback. The engine keeps the data until highlighting of the node is finished, so values are
    /// read from it when asked for.
    /// </summary>
    public sealed class LocalSignalsDataInfo : ISignalsDataInfo
    {
        private readonly Dictionary<string, SignalDataInfo> _signals = new Dictionary<string, SignalDataInfo>();
        private readonly NativeMarshal _marshaler;

        /// <summary>
        /// Creates the wire values of a highlighted node.
        /// </summary>
        /// <param name="signalDataInfoArray">The engine's signals of the node.</param>
        /// <param name="marshaler">Reads the engine's data of the target's context.</param>
        public LocalSignalsDataInfo(SignalDataInfo[] signalDataInfoArray, NativeMarshal marshaler)
        {
            _marshaler = marshaler;
            foreach (var signal in signalDataInfoArray)
            {
                _signals[signal.MarshalSignalId()] = signal;
            }
        }

        /// <summary>
        /// The identifiers of the wires whose values are given.
        /// </summary>
        public IEnumerable<string> WireIdentifiers => _signals.Keys.ToList();

        /// <summary>
        /// The value the wire carries, read from the engine's data; null for a wire that is not given.
        /// </summary>
        public object GetNewWireValue(string wireIdentifier)
        {
            return _signals.TryGetValue(wireIdentifier, out SignalDataInfo signal)
                ? _marshaler.Read(signal.DataPointer, signal.DataTdr)
                : null;
        }
    }
}

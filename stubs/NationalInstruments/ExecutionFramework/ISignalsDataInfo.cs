// Stand-in for the host framework's execution framework: the wire values of a node being highlighted.
using System.Collections.Generic;

namespace NationalInstruments.ExecutionFramework
{
    public interface ISignalsDataInfo
    {
        /// <summary>The wires whose values are given.</summary>
        IEnumerable<string> WireIdentifiers { get; }

        /// <summary>The value of a wire.</summary>
        object GetNewWireValue(string wireIdentifier);
    }
}

// Stand-in for the host framework's execution framework: the chain of calls that leads to a clone.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.ExecutionFramework
{
    public sealed class ClonePath
    {
        public ClonePath(IEnumerable<CallStackEntry> entries)
        {
            Entries = entries.ToList();
        }

        /// <summary>The VIs of the chain, outermost first.</summary>
        public IReadOnlyList<CallStackEntry> Entries { get; }
    }
}

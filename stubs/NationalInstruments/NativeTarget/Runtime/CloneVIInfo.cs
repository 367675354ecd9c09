// Stand-in for the runtime engine's managed side: one clone of a reentrant VI loaded in the engine.
using NationalInstruments.ExecutionFramework;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>A clone of a reentrant VI: its number and its own reference.</summary>
    public struct CloneVIInfo
    {
        public CloneVIInfo(int cloneNumber, VIReference viReference)
        {
            CloneNumber = cloneNumber;
            VIReference = viReference;
        }

        public int CloneNumber { get; }

        public VIReference VIReference { get; }
    }
}

// Stand-in for the runtime engine's managed side: the data of one loaded VI (or clone).
using NationalInstruments.ExecutionFramework;
using NationalInstruments.LabVIEW.Compiler.Interfaces;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>The data a loaded VI or one of its clones runs with.</summary>
    public abstract class NativeDataspace : IDataspace
    {
        protected NativeDataspace(VIReference viReference)
        {
            VIReference = viReference;
        }

        /// <summary>The VI or clone whose data this is.</summary>
        public VIReference VIReference { get; }

        /// <summary>The data of the clone <paramref name="cloneReference"/>, made from this one.</summary>
        public abstract NativeDataspace Clone(VIReference cloneReference);
    }
}

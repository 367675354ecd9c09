// Stand-in for the host framework's definition (NationalInstruments.SourceModel.Definition).
using NationalInstruments.Composition;

namespace NationalInstruments.SourceModel
{
    /// <summary>The root element of a model (a target, a VI, ...), with the host that composed it.</summary>
    public abstract class Definition : Element
    {
        public virtual ICompositionHost Host { get; set; }

        /// <summary>The envoy of the file that holds the definition.</summary>
        public Envoys.Envoy ReferencingEnvoy { get; set; }
    }
}

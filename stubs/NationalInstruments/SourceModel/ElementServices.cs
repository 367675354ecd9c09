// Stand-in for the host framework's ElementServices: what a model element reaches its project item through.
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.SourceModel
{
    public sealed class ElementServices
    {
        /// <summary>The envoy of the project item whose definition holds the element.</summary>
        public Envoy ReferencingEnvoy { get; }
    }
}

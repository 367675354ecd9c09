// Stand-in for the host framework's OwningComponentInformationRetriever: finds the component that owns a member,
// within the scope it was made for.
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.Compiler
{
    public class OwningComponentInformationRetriever
    {
        public OwningComponentInformationRetriever(Envoy scope)
        {
            Scope = scope;
        }

        public Envoy Scope { get; }
    }
}

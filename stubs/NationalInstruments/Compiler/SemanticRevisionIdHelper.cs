// Stand-in for the host framework's SemanticRevisionIdHelper: the semantic revision of a root.
using NationalInstruments.Dfir;

namespace NationalInstruments.Compiler
{
    public static class SemanticRevisionIdHelper
    {
        public static SemanticRevisionId GetSemanticRevisionId(this DfirRoot dfirRoot) => new SemanticRevisionId(dfirRoot.SemanticRevision);
    }
}

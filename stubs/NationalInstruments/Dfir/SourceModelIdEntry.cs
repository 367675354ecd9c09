// Stand-in for the host framework's SourceModelIdEntry: one element named in a flattened SourceModelIdCollection.
using NationalInstruments.Linking;

namespace NationalInstruments.Dfir
{
    /// <summary>One element named in a flattened collection.</summary>
    public sealed class SourceModelIdEntry
    {
        public SourceModelIdEntry(string documentName, ContentId sourceModelId, string subpartId)
        {
            DocumentName = documentName;
            SourceModelId = sourceModelId;
            SubpartId = subpartId;
        }

        /// <summary>The runtime name of the element's document.</summary>
        public string DocumentName { get; }

        public ContentId SourceModelId { get; }

        public string SubpartId { get; }
    }
}

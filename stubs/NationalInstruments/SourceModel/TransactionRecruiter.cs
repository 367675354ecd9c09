// Stand-in for the host framework's TransactionRecruiter: a definition's bookkeeping, here its elements by identifier.
using System.Collections.Generic;
using NationalInstruments.Linking;

namespace NationalInstruments.SourceModel
{
    public sealed class TransactionRecruiter
    {
        /// <summary>The definition's elements by identifier.</summary>
        public IDictionary<ContentId, Content> IdentifierDictionary { get; } = new Dictionary<ContentId, Content>();
    }
}

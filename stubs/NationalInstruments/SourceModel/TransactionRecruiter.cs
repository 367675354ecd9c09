// Stand-in for the host framework's TransactionRecruiter: a definition's bookkeeping, here its elements by identifier.
using System.Collections.Generic;
using NationalInstruments.Linking;

namespace NationalInstruments.SourceModel
{
    public sealed class TransactionRecruiter
    {
        /// <summary>The definition's elements by identifier.</summary>
        public IDictionary<ContentId, Content> IdentifierDictionary { get; } = new Dictionary<ContentId, Content>();

        /// <summary>Registers <paramref name="content"/> and what it holds.</summary>
        internal void Register(Content content)
        {
            IdentifierDictionary[content.Identifier] = content;
            foreach (var contained in content.ContainedContent)
            {
                Register(contained);
            }
        }
    }
}

// Stand-in for the host framework's SourceModelIdCollectionWrapper: reads back the runtime's text of
// a SourceModelIdCollection (see SourceModelIdCollection.ConvertToFlattenedString).
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Linking;

namespace NationalInstruments.Dfir
{
    public sealed class SourceModelIdCollectionWrapper
    {
        public const char IdSeparator = ';';
        public const char DocumentSeparator = '@';
        public const char SubpartSeparator = '#';

        private SourceModelIdCollectionWrapper(IReadOnlyList<SourceModelIdEntry> ids)
        {
            Ids = ids;
        }

        /// <summary>Every element named, in order.</summary>
        public IReadOnlyList<SourceModelIdEntry> Ids { get; }

        /// <summary>The elements of the first document named (the one the others were inlined into).</summary>
        public IEnumerable<SourceModelIdEntry> IdsForTopmostSourceFile =>
            Ids.Where(id => Ids.Count == 0 || id.DocumentName == Ids[0].DocumentName);

        public static SourceModelIdCollectionWrapper ConvertFromFlattenedString(string flattened)
        {
            var ids = new List<SourceModelIdEntry>();
            foreach (var text in (flattened ?? string.Empty).Split(IdSeparator).Where(t => t.Length > 0))
            {
                int at = text.LastIndexOf(DocumentSeparator);
                string document = at < 0 ? string.Empty : text.Substring(0, at);
                string rest = text.Substring(at + 1);
                int hash = rest.IndexOf(SubpartSeparator);
                ids.Add(new SourceModelIdEntry(document, new ContentId(hash < 0 ? rest : rest.Substring(0, hash)), hash < 0 ? string.Empty : rest.Substring(hash + 1)));
            }
            return new SourceModelIdCollectionWrapper(ids);
        }
    }
}

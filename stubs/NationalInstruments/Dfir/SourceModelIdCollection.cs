// Stand-in for the host framework's SourceModelIdCollection: the source model elements a DFIR element came from.
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.Linking;

namespace NationalInstruments.Dfir
{
    public class SourceModelIdCollection : IEnumerable<object>
    {
        private readonly List<object> _ids = new List<object>();

        public SourceModelIdCollection()
        {
        }

        public SourceModelIdCollection(IEnumerable<object> ids)
        {
            if (ids != null)
            {
                _ids.AddRange(ids);
            }
        }

        /// <summary>The collection of the one element <paramref name="id"/>.</summary>
        public SourceModelIdCollection(ExtendedQualifiedName id)
        {
            _ids.Add(id);
        }

        public static SourceModelIdCollection Empty => new SourceModelIdCollection();

        public void Add(object id)
        {
            if (!_ids.Contains(id))
            {
                _ids.Add(id);
            }
        }

        /// <summary>Adds the ids of <paramref name="other"/> that are not here yet, after the ones here.</summary>
        public void MergeWithInsertingAfter(IEnumerable<object> other)
        {
            foreach (var id in other ?? Enumerable.Empty<object>())
            {
                Add(id);
            }
        }

        /// <summary>
        /// The runtime's text of the element names in the collection: "document@id" or
        /// "document@id#subpart" each (the document as its runtime name), joined by ';'.
        /// </summary>
        public string ConvertToFlattenedString() =>
            string.Join(SourceModelIdCollectionWrapper.IdSeparator.ToString(), _ids.OfType<ExtendedQualifiedName>().Select(Flatten));

        private static string Flatten(ExtendedQualifiedName name) =>
            name.StripExtraInfo().DfirRootNameToRuntimeString() + SourceModelIdCollectionWrapper.DocumentSeparator + name.ContentId
            + (string.IsNullOrEmpty(name.SubpartId) ? string.Empty : SourceModelIdCollectionWrapper.SubpartSeparator + name.SubpartId);

        public IEnumerator<object> GetEnumerator() => _ids.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        public override string ToString() => string.Join(",", _ids);
    }
}

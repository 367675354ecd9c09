// Stand-in for the host framework's keyword binding of parts (NationalInstruments.Core.BindsToKeywordAttribute).
using System;
using System.ComponentModel.Composition;

namespace NationalInstruments.Core
{
    /// <summary>Binds an exported part to the model items of one keyword (metadata "Keyword").</summary>
    [MetadataAttribute]
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = false)]
    public sealed class BindsToKeywordAttribute : Attribute
    {
        public BindsToKeywordAttribute(string keyword)
        {
            Keyword = keyword;
        }

        /// <summary>Binds to the keyword of the schema <paramref name="namespaceName"/>.</summary>
        public BindsToKeywordAttribute(string keyword, string namespaceName)
            : this(keyword)
        {
            Namespace = namespaceName;
        }

        public string Keyword { get; }

        /// <summary>The schema the keyword belongs to (null: any).</summary>
        public string Namespace { get; }
    }
}

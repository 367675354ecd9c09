// Stand-in for the host framework's binding keywords of a definition factory (NationalInstruments.SourceModel).
using System;

namespace NationalInstruments.SourceModel
{
    /// <summary>The keywords a definition factory's definitions bind to besides their own name.</summary>
    [AttributeUsage(AttributeTargets.Method | AttributeTargets.Class, AllowMultiple = false)]
    public sealed class StaticBindingKeywordsAttribute : Attribute
    {
        public StaticBindingKeywordsAttribute(params string[] keywords)
        {
            Keywords = keywords;
        }

        public string[] Keywords { get; }
    }
}

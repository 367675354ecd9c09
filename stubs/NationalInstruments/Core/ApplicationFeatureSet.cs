// Stand-in for the host framework's application feature set: its services are the composition's exports.
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using NationalInstruments.Composition;

namespace NationalInstruments.Core
{
    /// <summary>The application's feature set: a service of type T is any export of T in the composition.</summary>
    [Export(typeof(IApplicationFeatureSet))]
    public sealed class ApplicationFeatureSet : IApplicationFeatureSet
    {
        [Import]
        public ICompositionHost Host { get; set; }

        public IEnumerable<T> QueryService<T>() => Host.GetExports<T>().Select(e => e.Value).ToList();
    }
}

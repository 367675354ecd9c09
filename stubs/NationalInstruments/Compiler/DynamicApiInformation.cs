// Stand-in for the host framework's DynamicApiInformation: a class's parent and its dynamically dispatched members.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.Compiler
{
    [Serializable]
    public sealed class DynamicApiInformation : IEquatable<DynamicApiInformation>
    {
        public static readonly DynamicApiInformation None = new DynamicApiInformation(null, Enumerable.Empty<SpecAndQName>());

        public DynamicApiInformation(SpecAndQName parent, IEnumerable<SpecAndQName> dynamicApis)
        {
            Parent = parent;
            DynamicApis = dynamicApis.ToList();
        }

        public SpecAndQName Parent { get; }

        public IReadOnlyList<SpecAndQName> DynamicApis { get; }

        public bool Equals(DynamicApiInformation other) =>
            other != null && Equals(Parent, other.Parent) && DynamicApis.SequenceEqual(other.DynamicApis);

        public override bool Equals(object obj) => Equals(obj as DynamicApiInformation);

        public override int GetHashCode() => DynamicApis.Aggregate(Parent?.GetHashCode() ?? 0, (h, d) => unchecked(h * 31 + d.GetHashCode()));
    }
}

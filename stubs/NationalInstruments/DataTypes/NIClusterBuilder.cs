// Stand-in for the host framework's NIClusterBuilder: defines a cluster field by field.
using System.Collections.Generic;

namespace NationalInstruments.DataTypes
{
    public class NIClusterBuilder : NITypeBuilder
    {
        private readonly List<NIType> _fields = new List<NIType>();

        /// <summary>Adds a field of the given type and name, in order.</summary>
        public NIClusterBuilder DefineField(NIType type, string name)
        {
            _fields.Add(NITypeExtensions.MakeField(type, name));
            return this;
        }

        public override NIType CreateType() =>
            new NIType(new NITypeData { Kind = NITypeKind.Cluster, Children = _fields.ToArray() });
    }
}

// Stand-in for the host framework's NIClusterBuilder: defines a cluster field by field.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.DataTypes
{
    public class NIClusterBuilder : NITypeBuilder
    {
        /// <summary>The fields, in order; changing one changes the type made.</summary>
        public List<NIFieldBuilder> FieldBuilders { get; } = new List<NIFieldBuilder>();

        /// <summary>Adds a field of the given type and name, in order.</summary>
        public NIClusterBuilder DefineField(NIType type, string name)
        {
            FieldBuilders.Add(new NIFieldBuilder(type, name));
            return this;
        }

        public override NIType CreateType() =>
            new NIType(new NITypeData { Kind = NITypeKind.Cluster, Children = FieldBuilders.Select(f => NITypeExtensions.MakeField(f.DataType, f.Name)).ToArray() });
    }
}

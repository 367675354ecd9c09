// Stand-in for the host framework's NIFieldBuilder: a field of a cluster or class being built.
namespace NationalInstruments.DataTypes
{
    public class NIFieldBuilder : NIAttributedBaseBuilder
    {
        /// <summary>The attribute that holds a class field's access (read, write or both).</summary>
        public const string AccessPolicyAttributeName = "NI.FieldAccessPolicy";

        private readonly NITypeBuilder _dataTypeBuilder;

        public NIFieldBuilder(NIType dataType, string name)
        {
            DataType = dataType;
            Name = name;
        }

        /// <summary>A field whose type is made by <paramref name="dataTypeBuilder"/> when the field is made.</summary>
        public NIFieldBuilder(NITypeBuilder dataTypeBuilder, string name, NIFieldAccessPolicies accessPolicy)
        {
            _dataTypeBuilder = dataTypeBuilder;
            Name = name;
            AddAttribute(AccessPolicyAttributeName, accessPolicy, true);
        }

        public NIType DataType { get; set; }

        public string Name { get; set; }

        public override NIType CreateType() => WithAttributes(NITypeExtensions.MakeField(_dataTypeBuilder?.CreateType() ?? DataType, Name));
    }
}

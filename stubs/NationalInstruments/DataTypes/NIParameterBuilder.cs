// Stand-in for the host framework's NIParameterBuilder: defines one parameter of a function.
namespace NationalInstruments.DataTypes
{
    public class NIParameterBuilder : NITypeBuilder
    {
        public NIParameterBuilder(NIType dataType, string name)
        {
            DataType = dataType;
            Name = name;
        }

        /// <summary>A parameter whose type is made by <paramref name="dataTypeBuilder"/> when the parameter is made.</summary>
        public NIParameterBuilder(NITypeBuilder dataTypeBuilder, string name)
        {
            DataTypeBuilder = dataTypeBuilder;
            Name = name;
        }

        public NIType DataType { get; set; }

        /// <summary>The builder of the parameter's type, or null when <see cref="DataType"/> is given.</summary>
        public NITypeBuilder DataTypeBuilder { get; }

        public string Name { get; set; }

        public NIParameterPassingRule InputParameterPassingRule { get; set; }

        public NIParameterPassingRule OutputParameterPassingRule { get; set; }

        public override NIType CreateType() => WithAttributes(new NIType(new NITypeData
        {
            Kind = NITypeKind.Parameter,
            Name = Name,
            Inner = DataTypeBuilder?.CreateType() ?? DataType,
            InputRule = InputParameterPassingRule,
            OutputRule = OutputParameterPassingRule,
        }));
    }
}

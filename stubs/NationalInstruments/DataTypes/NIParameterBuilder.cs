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

        public NIType DataType { get; set; }

        public string Name { get; set; }

        public NIParameterPassingRule InputParameterPassingRule { get; set; }

        public NIParameterPassingRule OutputParameterPassingRule { get; set; }

        public override NIType CreateType() => WithAttributes(new NIType(new NITypeData
        {
            Kind = NITypeKind.Parameter,
            Name = Name,
            Inner = DataType,
            InputRule = InputParameterPassingRule,
            OutputRule = OutputParameterPassingRule,
        }));
    }
}

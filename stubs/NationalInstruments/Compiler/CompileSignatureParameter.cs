// Stand-in for the host framework's CompileSignatureParameter: one parameter of a compiled signature.
using NationalInstruments.DataTypes;

namespace NationalInstruments.Compiler
{
    public class CompileSignatureParameter
    {
        public CompileSignatureParameter(string positionalName, string userVisibleName, NIType parameterType,
            NIParameterPassingRule inputPassingRule, NIParameterPassingRule outputPassingRule, int callIndex)
        {
            PositionalName = positionalName;
            UserVisibleName = userVisibleName;
            ParameterType = parameterType;
            InputPassingRule = inputPassingRule;
            OutputPassingRule = outputPassingRule;
            CallIndex = callIndex;
        }

        public string PositionalName { get; }

        public string UserVisibleName { get; }

        public NIType ParameterType { get; }

        public NIParameterPassingRule InputPassingRule { get; }

        public NIParameterPassingRule OutputPassingRule { get; }

        public int CallIndex { get; }
    }
}

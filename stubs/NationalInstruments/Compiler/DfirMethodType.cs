// Stand-in for the host framework's DfirMethodType: makes the method type of a callable item from its parameters.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.DataTypes;
using NationalInstruments.Linking;

namespace NationalInstruments.Compiler
{
    public static class DfirMethodType
    {
        /// <summary>A function type named after <paramref name="name"/> with one parameter per entry, in call index order.</summary>
        public static NIType CreateDfirMethodType(ExtendedQualifiedName name, IEnumerable<CompileSignatureParameter> parameters)
        {
            var builder = PFTypes.Factory.DefineFunction(name?.ToString());
            foreach (var p in parameters.OrderBy(p => p.CallIndex))
            {
                builder.DefineParameter(p.ParameterType, p.PositionalName, p.InputPassingRule, p.OutputPassingRule);
            }
            return builder.CreateType();
        }
    }
}

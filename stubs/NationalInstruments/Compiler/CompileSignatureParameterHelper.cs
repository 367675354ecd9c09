// Stand-in for the host framework's CompileSignatureParameterHelper: converts between method types and signature parameters.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Compiler
{
    public static class CompileSignatureParameterHelper
    {
        /// <summary>The parameters of a method (function) type, in order.</summary>
        public static IEnumerable<CompileSignatureParameter> GetCompileParameters(NIType methodType) =>
            methodType.GetParameters().Select((p, i) => new CompileSignatureParameter(p.GetName(), p.GetName(), p.GetDataType(),
                p.GetInputParameterPassingRule(), p.GetOutputParameterPassingRule(), i)).ToList();
    }
}

// Stand-in for the host framework's DfirRootMethodType: method types of DfirRoots, also for roots that could not be had.
using System.Collections.Generic;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Compiler
{
    public static class DfirRootMethodType
    {
        /// <summary>The method type a call of the missing item <paramref name="specAndQName"/> gets: the given parameters.</summary>
        public static NIType CreateDfirRootMethodTypeForMissingDfirRoot(SpecAndQName specAndQName, IEnumerable<CompileSignatureParameter> parameters) =>
            DfirMethodType.CreateDfirMethodType(specAndQName.QualifiedName, parameters);
    }
}

// Stand-in for the host framework's DfirModelTypes: runtime types of component roots.
using NationalInstruments.Dfir;

namespace NationalInstruments.MocCommon.Components.Compiler
{
    public static class DfirModelTypes
    {
        /// <summary>The entry point function of a built component.</summary>
        public static readonly DfirRootRuntimeType BuiltGComponentEntryPointType = new DfirRootRuntimeType("BuiltGComponentEntryPointType");
    }
}

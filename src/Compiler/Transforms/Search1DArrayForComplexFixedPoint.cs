using System.Linq;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Decomposes Search1DArray.vi if the input array contains CFXP data.
    /// </summary>
    public class Search1DArrayForComplexFixedPoint : FixedPointPrimitiveDecomposition<Search1DArrayPrimitive>
    {
        public override string VITemplateNameString
        {
            get { return "node_template_Search_1D_Array_of_CFXP.gvi"; }
        }

        protected override bool IsDecomposable(Search1DArrayPrimitive prim)
        {
            // Only decompose if input is of complex fixed point
            return prim.OneDArrayTerminal.DataType.GetElementTypeUsingEphemeral().IsAnyComplexFixedPoint();
        }

        /// <summary>
        /// Returns true when no SearchIndexAfter input exists, because All is true over an empty
        /// set; a present but unwired terminal fails and cancels compilation.
        /// </summary>
        protected override bool IsValidSignature(Search1DArrayPrimitive prim, ICompilerSupportForVITemplate compilerSupport)
        {
            // Currently we only decompose if "search index after" terminal is connected - it not connected will be best to exit compilation
            return prim.InputTerminals.Where(t => t.Usage == TerminalUsage.SearchIndexAfter)
                .All(Terminal.IsConnectedPredicate);
        }

        protected override bool IsValidType(Search1DArrayPrimitive prim)
        {
            return true;
        }

        protected override bool IsValidConfiguration(Search1DArrayPrimitive prim)
        {
            return true;
        }

        public override DfirRoot UpdateImplementation(Search1DArrayPrimitive prim, DfirRoot implementation)
        {
            return implementation;
        }
    }
}

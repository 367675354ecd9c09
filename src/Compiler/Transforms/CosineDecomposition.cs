/*
 * Decomposes a fixed-point cosine primitive into a call of a template whose single
 * SineAndCosinePrimitive computes the result. The template node's cosine output is overridden from
 * the original node's cosine output before the template replaces the node.
 */
using System.Linq;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Contains fixed-point parameters.
    /// Maps to 'cosine' Fixed-Point primitive.
    /// </summary>
    public class CosineDecomposition : FixedPointPrimitiveDecomposition<CosinePrimitive>
    {
        public override string VITemplateNameString => @"node_template_Cosine.gvi";

        protected override bool IsValidType(CosinePrimitive prim) =>
            prim.XTerminal.DataType.IsAnyRealFixedPoint() &&
            prim.CosOfXTerminal.DataType.IsAnyRealFixedPoint();

        /// <summary>
        /// The configuration check goes to a shared sine/cosine helper, which looks only at the
        /// output type.
        /// </summary>
        protected override bool IsValidConfiguration(CosinePrimitive prim) =>
            FixedPointPrimitiveDecompositionHelper.IsValidConfigurationSinCos(prim.CosOfXTerminal.DataType);

        public override DfirRoot UpdateImplementation(CosinePrimitive prim, DfirRoot implementation)
        {
            var sineAndCosineNodes = implementation.BlockDiagram.Nodes.OfType<SineAndCosinePrimitive>().ToList();
            // If the template holds zero or several such nodes, this throws ArgumentException,
            // which DecomposeAsync reports on the primitive before it cancels compilation.
            VITemplateErrorSupport.VerifyInImplementation(sineAndCosineNodes.Count == 1, "Template is invalid.");
            sineAndCosineNodes.First().CosOfXTerminal.Override(prim.CosOfXTerminal);
            sineAndCosineNodes.First().SinOfXTerminal.Override(prim.CosOfXTerminal);

            return implementation;
        }
    }
}

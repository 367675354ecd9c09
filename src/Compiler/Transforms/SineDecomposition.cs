using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Decompose SinePrimitve nodes.
    /// </summary>
    public class SineDecomposition : FixedPointPrimitiveDecomposition<SinePrimitive>
    {
        /// <summary>
        /// Gets the template vi name string.
        /// </summary>
        public override string VITemplateNameString
        {
            get
            {
                return "node_template_Sine.gvi";
            }
        }

        /// <summary>
        /// Checks to see if the primitive has a valid type.
        /// </summary>
        /// <param name="prim">The primitive to validate.</param>
        /// <returns>True if valid; false otherwise.</returns>
        protected override bool IsValidType(SinePrimitive prim)
        {
            // Both the input and the sine output must be real fixed-point for the template to
            // apply.
            return prim.XTerminal.DataType.IsAnyRealFixedPoint()
                   && prim.SinOfXTerminal.DataType.IsAnyRealFixedPoint();
        }

        /// <summary>
        /// Checks to see if the primitive has a decomposable configuration.
        /// </summary>
        /// <param name="prim">The primitive to validate.</param>
        /// <returns>True if valid; false otherwise.</returns>
        protected override bool IsValidConfiguration(SinePrimitive prim)
        {
            // Only the output type is checked; the input type does not affect whether the
            // configuration is supported.
            return FixedPointPrimitiveDecompositionHelper.IsValidConfigurationSinCos(prim.SinOfXTerminal.DataType);
        }

        /// <summary>
        /// Update the implementation of the inlined VI to use the correct types.
        /// This is typically done by using DataType.JoinTypes to calculate the lowest
        /// bidding type of all inputs and outputs of the inlined VI, and assigning it
        /// to the terminals operating on that type.
        /// </summary>
        /// <param name="prim">The primitive to decompose.</param>
        /// <param name="implementation">The root for the inlined vi.</param>
        /// <returns>The updated implementation.</returns>
        public override DfirRoot UpdateImplementation(SinePrimitive prim, DfirRoot implementation)
        {
            // The template computes sine through a combined sine-and-cosine node, which must
            // appear exactly once.
            var xyNode = implementation.BlockDiagram.Nodes.OfType<SineAndCosinePrimitive>().ToList();

            VITemplateErrorSupport.VerifyInImplementation(xyNode.Count == 1, "Implementation is invalid.");

            // Both outputs are given the sine terminal's type and modes, so the unused cosine
            // output has the same fixed-point shape as the sine output.
            xyNode.First().SinOfXTerminal.Override(prim.SinOfXTerminal);
            xyNode.First().CosOfXTerminal.Override(prim.SinOfXTerminal);

            return implementation;
        }
    }
}

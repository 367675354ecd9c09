using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Decompose ReciprocalPrimitve nodes.
    /// </summary>
    public class ReciprocalDecomposition : FixedPointPrimitiveDecomposition<ReciprocalPrimitive>
    {
        /// <summary>
        /// Gets the template vi name string.
        /// </summary>
        public override string VITemplateNameString
        {
            get
            {
                return "node_template_Reciprocal.gvi";
            }
        }

        /// <summary>
        /// Checks to see if the primitive has a valid type.
        /// </summary>
        /// <param name="prim">The primitive to validate.</param>
        /// <returns>True if valid; false otherwise.</returns>
        protected override bool IsValidType(ReciprocalPrimitive prim)
        {
            // Both the input and the output must be real fixed-point; any other type is left
            // undecomposed.
            return prim.XTerminal.DataType.IsAnyRealFixedPoint()
                   && prim.OneDividedByXTerminal.DataType.IsAnyRealFixedPoint();
        }

        /// <summary>
        /// Checks to see if the primitive has a decomposable configuration.
        /// </summary>
        /// <param name="prim">The primitive to validate.</param>
        /// <returns>True if valid; false otherwise.</returns>
        protected override bool IsValidConfiguration(ReciprocalPrimitive prim)
        {
            // The template computes the reciprocal with a divide node, so the output's
            // quantization and overflow modes must be among the modes the divide decomposition
            // supports once translated.
            return DivideDecomposition.SupportedRoundModes.Select(WordLengthReductionMode.TranslateRoundModes).Any(x => x == prim.OneDividedByXTerminal.GetQuantizationMode())
                   && DivideDecomposition.SupportedOverflowModes.Select(WordLengthReductionMode.TranslateOverflowModes).Any(x => x == prim.OneDividedByXTerminal.GetOverflowMode());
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
        public override DfirRoot UpdateImplementation(ReciprocalPrimitive prim, DfirRoot implementation)
        {
            // The template is expected to hold exactly one divide node, and it does the whole
            // computation.
            var xyNode = implementation.BlockDiagram.Nodes.OfType<DividePrimitive>().ToList();

            VITemplateErrorSupport.VerifyInImplementation(xyNode.Count == 1, "Implementation is invalid.");

            // The divide output takes the primitive's output type and modes, so the inlined result
            // rounds and saturates like the original 1/x terminal.
            xyNode.First().XOrYTerminal.Override(
                prim.OneDividedByXTerminal.DataType,
                prim.OneDividedByXTerminal.GetOverflowMode(),
                prim.OneDividedByXTerminal.GetQuantizationMode());

            return implementation;
        }
    }
}

/*
 * Adapts a polar-to-complex template built around exactly one PolarToReOrIm node to one primitive.
 * A primitive qualifies when r and theta are real fixed-point and the result is complex
 * fixed-point; there is no further configuration check. UpdateImplementation gives every output of
 * that node the real component type of the complex result, together with the result's overflow and
 * quantization modes, and returns the same implementation.
 */
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Dfir;
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Implementation for decomposing <see cref="PolarToComplexPrimitive"/> into an implementation using an eight terminal implementation with built-in sin_cos.
    /// </summary>
    public class PolarToComplexDecomposition : FixedPointPrimitiveDecomposition<PolarToComplexPrimitive>
    {
        /// <inheritdoc />
        public override string VITemplateNameString => "node_template_PolarToComplex.gvi";

        /// <inheritdoc />
        protected override bool IsValidType(PolarToComplexPrimitive prim)
        {
            return prim.RTerminal.DataType.IsAnyRealFixedPoint()
                && prim.ThetaTerminal.DataType.IsAnyRealFixedPoint()
                && prim.RTimesEToTheITimesThetaTerminal.DataType.IsAnyComplexFixedPoint(); 
        }

        /// <inheritdoc />
        protected override bool IsValidConfiguration(PolarToComplexPrimitive prim)
        {
            return true;
        }

        /// <inheritdoc />
        public override DfirRoot UpdateImplementation(PolarToComplexPrimitive prim, DfirRoot implementation)
        {
            var polarToReImNodes = implementation.BlockDiagram.Nodes.OfType<PolarToReOrImPrimitive>().ToList();
            // Any count other than one makes VerifyInImplementation report the implementation as
            // invalid.
            VITemplateErrorSupport.VerifyInImplementation(polarToReImNodes.Count == 1, "Implementation is invalid.");

            var resultTerminal = prim.RTimesEToTheITimesThetaTerminal;
            // DemoteComplexToReal yields the real type of one component of the complex result,
            // which the node's separate real outputs need.
            var reImType = PFTypes.DemoteComplexToReal(resultTerminal.DataType);
            foreach (var outTerm in polarToReImNodes.First().OutputTerminals)
            {
                // Every output terminal gets the same type and modes, so all parts round and
                // overflow as the result requests.
                outTerm.Override(reImType, resultTerminal.GetOverflowMode(), resultTerminal.GetQuantizationMode());
            }

            return implementation;
        }
    }
}

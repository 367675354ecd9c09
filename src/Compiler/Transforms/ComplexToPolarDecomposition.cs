/*
 * Decomposes a complex-to-polar primitive whose terminals are all fixed-point into a call of a
 * template diagram. The template must hold exactly one ReOrImToPolarPrimitive, and that node's R
 * and theta terminals are overridden from the original node's terminals before the call is
 * inserted.
 */
using System.Linq;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Contains fixed-point parameters.
    /// Maps to 'complex to polar' Fixed-Point primitive.
    /// </summary>
    public class ComplexToPolarDecomposition : FixedPointPrimitiveDecomposition<ComplexToPolarPrimitive>
    {
        public override string VITemplateNameString => @"node_template_ComplexToPolar.gvi";

        /// <summary>
        /// Requires a complex fixed-point input and real fixed-point outputs for both magnitude and
        /// angle, and any other combination fails this type check.
        /// </summary>
        protected override bool IsValidType(ComplexToPolarPrimitive prim) =>
            prim.RTimesEToTheITimesThetaTerminal.DataType.IsAnyComplexFixedPoint() &&
            prim.RTerminal.DataType.IsAnyRealFixedPoint() &&
            prim.ThetaTerminal.DataType.IsAnyRealFixedPoint();

        protected override bool IsValidConfiguration(ComplexToPolarPrimitive prim) => true;

        public override DfirRoot UpdateImplementation(ComplexToPolarPrimitive prim, DfirRoot implementation)
        {
            var reimOrToPolars = implementation.BlockDiagram.Nodes.OfType<ReOrImToPolarPrimitive>().ToList();
            // A template with zero or several such nodes throws ArgumentException, which
            // DecomposeAsync turns into an error on the primitive and a cancelled compilation.
            VITemplateErrorSupport.VerifyInImplementation(reimOrToPolars.Count == 1, "Implementation is invalid.");
            reimOrToPolars.First().RTerminal.Override(prim.RTerminal);
            reimOrToPolars.First().ThetaTerminal.Override(prim.ThetaTerminal);

            return implementation;
        }
    }
}

/*
 * Adapts an atan2 template built around exactly one ReOrImToPolar node to one inverse-tangent
 * primitive. Eligible primitives have real fixed-point x, y and result terminals, with x and y of
 * equal type apart from modifiers. UpdateImplementation ties the node's theta output to the
 * primitive's result and sets the node's R type from x's left and right values, then returns the
 * same implementation.
 */
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Dfir;
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Converts InverseTangent2InputPrimitives to ReOrImToPolarPrimitives.
    /// </summary>
    public class InverseTangent2InputDecomposition : FixedPointPrimitiveDecomposition<InverseTangent2InputPrimitive>
    {
        /// <inheritdoc />
        public override string VITemplateNameString => "node_template_InverseTangent2Input.gvi";

        /// <inheritdoc />
        protected override bool IsValidType(InverseTangent2InputPrimitive prim)
        {
            return prim.XTerminal.DataType.IsAnyRealFixedPoint()
                && prim.YTerminal.DataType.IsAnyRealFixedPoint()
                && prim.Atan2Terminal.DataType.IsAnyRealFixedPoint();
        }

        /// <inheritdoc />
        protected override bool IsValidConfiguration(InverseTangent2InputPrimitive prim)
        {
            // Since y must match x here, deriving R's type from x alone covers both inputs.
            return prim.XTerminal.DataType.EqualsWithoutModifiers(prim.YTerminal.DataType);
        }

        /// <inheritdoc />
        public override DfirRoot UpdateImplementation(InverseTangent2InputPrimitive prim, DfirRoot implementation)
        {
            var reorImAtan2Nodes = implementation.BlockDiagram.Nodes.OfType<ReOrImToPolarPrimitive>().ToList();
            // Any count other than one makes VerifyInImplementation report the implementation as
            // invalid.
            VITemplateErrorSupport.VerifyInImplementation(reorImAtan2Nodes.Count == 1, "Implementation is invalid.");
            // Theta follows the primitive's atan2 terminal, so the angle output takes the
            // requested result type.
            reorImAtan2Nodes.First().ThetaTerminal.Override(prim.Atan2Terminal);

            // Override R input to match the input
            NIType type;
            // Both branches pass false as the first argument; a signed x keeps its left and right,
            // while an unsigned x gains one on the left and loses one on the right, e.g. left 8,
            // right 8 becomes 9 and 7.
            if (prim.XTerminal.DataType.IsSigned())
            {
                type = PFTypes.Factory.MakeFixedPoint(false, prim.XTerminal.DataType.GetLeft(), (short)prim.XTerminal.DataType.GetRight());
            }
            else
            {
                // Unsigned X are illegal for DSP R based on FTF constraints so use Int instead
                type = PFTypes.Factory.MakeFixedPoint(false, (short)(prim.XTerminal.DataType.GetLeft() + 1), (short)(prim.XTerminal.DataType.GetRight() - 1));
            }

            // R gets the computed type through OverrideUnsafe, unlike theta, which is overridden
            // from the primitive's terminal.
            reorImAtan2Nodes.First().RTerminal.OverrideUnsafe(type);
            return implementation;
        }
    }
}

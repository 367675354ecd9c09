using System;
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Dfir;
using NationalInstruments.DataTypes;

namespace NationalInstruments.NativeTarget.Compiler.Transforms {
    /// <summary>
    /// Implementation for decomposing <see cref="PolarToReOrImPrimitive"/> into an eight terminal implementation with built-in sin_cos.
    /// </summary>
    public class PolarToRealImaginaryDecomposition : FixedPointPrimitiveDecomposition<PolarToReOrImPrimitive> {
        /// <inheritdoc />
        public override string VITemplateNameString => "node_template_PolarToReIm.gvi";

        /// <inheritdoc />
        protected override bool IsValidType(PolarToReOrImPrimitive prim)
        {
            return prim.RTerminal.DataType.IsAnyRealFixedPoint()
                && prim.ThetaTerminal.DataType.IsAnyRealFixedPoint()
                && prim.XTerminal.DataType.IsAnyRealFixedPoint(); 
        }

        /// <inheritdoc />
        protected override bool IsValidConfiguration(PolarToReOrImPrimitive prim)
        {
            // Real and imaginary outputs must share one type, because both multiplies below are
            // set to X's type.
            return prim.XTerminal.DataType.EqualsWithoutModifiers(prim.YTerminal.DataType);
        }

        /// <inheritdoc />
        public override DfirRoot UpdateImplementation(PolarToReOrImPrimitive prim, DfirRoot implementation)
        {
            var sinCosOfThetaNode = implementation.BlockDiagram.Nodes.OfType<SineAndCosinePrimitive>().ToList();
            VITemplateErrorSupport.VerifyInImplementation(sinCosOfThetaNode.Count == 1, "Implementation is invalid.");

            // Override SinCos type
            var magType = prim.RTerminal.DataType;
            var outType = prim.XTerminal.DataType;
            var valueType = GetSinCosOutputType(magType, outType);
            sinCosOfThetaNode.First().CosOfXTerminal.OverrideUnsafe(valueType);
            sinCosOfThetaNode.First().SinOfXTerminal.OverrideUnsafe(valueType);

            // Override multiply nodes types
            var multNodes = implementation.BlockDiagram.Nodes.OfType<CompoundArithmeticNode>().Where(n => n.Mode == CompoundArithmeticNodeMode.Multiply)
                                                    .ToList();
            // The template must hold exactly two multiply nodes, one for each output.
            VITemplateErrorSupport.VerifyInImplementation(multNodes.Count == 2, "Implementation is invalid.");

            // The output's own overflow mode is used only when overflow can occur; otherwise wrap
            // is enough.
            var overflowMode = IsOverflow(magType, outType) ? prim.XTerminal.GetOverflowMode() : OverflowMode.Wrap;
            foreach (var mult in multNodes)
            {
                // Rounding inside the multiplies follows the rounding mode the output requests.
                mult.ResultTerminal.Override(outType, overflowMode, prim.XTerminal.GetQuantizationMode());
            }

            return implementation;
        }

        /// <summary>
        /// The result is signed with two integer bits and a fraction matched to the magnitude and
        /// output widths.
        /// </summary>
        private static NIType GetSinCosOutputType(NIType magType, NIType outType)
        {
            // Sin and Cos outputs require one bit more of range plus one more for being signed, which we'll append to magnitude and force signed.
            var bitsNeeded = (short)(magType.GetLeft() + outType.GetRight() + 1);
            // The width is clamped so it never goes negative; e.g. magnitude left -3 with output
            // right 1 gives -1, clamped to 0.
            bitsNeeded = Math.Max(bitsNeeded, (short)0);
            return PFTypes.Factory.MakeSignedFixedPoint(2, bitsNeeded);
        }

        /// <summary>
        /// Return true if overflow takes place.
        /// </summary>
        /// <param name="magType">The magnitude type.</param>
        /// <param name="outType">The output type to test.</param>
        public static bool IsOverflow(NIType magType, NIType outType)
        {
            // Overflow is possible for an unsigned output, an output no wider in integer bits than
            // the magnitude, or an unsigned magnitude with one extra integer bit but less
            // fraction.
            return outType.IsUnsigned()
                || outType.GetLeft() <= magType.GetLeft()
                || (magType.IsUnsigned() && outType.GetLeft() == magType.GetLeft() + 1 && outType.GetRight() < magType.GetRight());
        }

        /// <summary>
        /// Test if a given data type is an appropriate output type according to the bit growth.
        /// </summary>
        public static bool IsValidOutType(NIType magType, NIType outType)
        {
            // Unsigned is not supported at the top level DSP, but is allowed internally.
            return outType.IsSigned() && !(outType.GetLeft() < magType.GetLeft() + 1);
        }
    }
}

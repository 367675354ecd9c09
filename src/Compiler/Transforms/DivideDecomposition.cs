/*
 * Adapts a template implementation of fixed-point division to one divide primitive. A primitive is
 * accepted only when x, y and the x/y output are all real fixed-point, and the output's
 * quantization and overflow modes equal a translation of one of the listed supported modes; the
 * base class also requires every input to be connected. UpdateImplementation looks up template
 * nodes by fixed ids and retypes or fills them. It works from the sign-promoted input types and
 * the output type's left and right values, computing a threshold that selects between two
 * configurations. The same implementation object is changed and returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Dfir;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir.Transforms;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Decomposes fixed-point divide primitives into a template implementation.
    /// </summary>
    public class DivideDecomposition : FixedPointPrimitiveDecomposition<DividePrimitive>
    {
        /// <summary>
        /// A list of supported round modes.
        /// </summary>
        public static readonly IList<RoundMode> SupportedRoundModes = new[] { RoundMode.RoundHalfUp, RoundMode.RoundTowardsPositiveInfinity, RoundMode.RoundTowardsZero };

        /// <summary>
        /// A list of supported overflow modes. 
        /// </summary>
        public static readonly IList<NumericOverflow> SupportedOverflowModes = new[] { NumericOverflow.Wrap };

        /// <inheritdoc />
        public override string VITemplateNameString => "node_template_Divide.gvi";

        /// <inheritdoc />
        protected override bool IsValidType(DividePrimitive prim)
        {
            // A false result stops decomposition, because IsValidSignature requires this test
            // along with the connection and configuration checks.
            return prim.XTerminal.DataType.IsAnyRealFixedPoint()
                && prim.YTerminal.DataType.IsAnyRealFixedPoint()
                && prim.XOrYTerminal.DataType.IsAnyRealFixedPoint();
        }

        /// <inheritdoc />
        protected override bool IsValidConfiguration(DividePrimitive prim)
        {
            // Each supported round mode is translated to a quantization mode, and the output
            // terminal's mode must equal one of those translations; the inputs' modes are not
            // checked.
            var quantizationModeUnsupported = !SupportedRoundModes
                .Select(WordLengthReductionMode.TranslateRoundModes)
                .Any(x => x == prim.XOrYTerminal.GetQuantizationMode());
            // With a single entry in the list, only the translation of Wrap passes.
            var overflowModeUnsupported = !SupportedOverflowModes
                .Select(WordLengthReductionMode.TranslateOverflowModes)
                .Any(x => x == prim.XOrYTerminal.GetOverflowMode());
            return !quantizationModeUnsupported && !overflowModeUnsupported;
        }

        /// <inheritdoc />
        public override DfirRoot UpdateImplementation(DividePrimitive prim, DfirRoot implementation)
        {
            // Constants are collected once and then found by fixed node ids, so every id used
            // below must exist in the template named by VITemplateNameString.
            var constInNodes = implementation.BlockDiagram.GetAllNodes().OfType<Constant>().ToList();
            var castNode = implementation.BlockDiagram.GetAllNodes().OfType<ToFixedPointPrimitive>().GetNodeById(661);
            var fixedPointTerminal = castNode.FixedPointTerminal;
            // Both input types are promoted to signed before any left/right arithmetic; the
            // promoted types also retype constants 446 and 454.
            var XTypeSigned = FixedPointHelperFunctions.PromoteToSignedFixedPoint(prim.XTerminal.DataType);
            var YTypeSigned = FixedPointHelperFunctions.PromoteToSignedFixedPoint(prim.YTerminal.DataType);

            constInNodes.GetNodeById(446).OutputTerminal.DataType =  XTypeSigned;
            constInNodes.GetNodeById(454).OutputTerminal.DataType = YTypeSigned;

            var quantizationMode = prim.XOrYTerminal.GetQuantizationMode();
            var overflowMode = prim.XOrYTerminal.GetOverflowMode();
            var XOrYType = prim.XOrYTerminal.DataType;
            
            // Five constants get values in the output type: its delta, zero, minus delta (or zero
            // when the output is unsigned), its range minimum and its range maximum, each
            // converted to XOrYType first.
            constInNodes.GetNodeById(483).SetValue(DataServices.ConvertData(XOrYType.Delta(), XOrYType), XOrYType);
            constInNodes.GetNodeById(485).SetValue(DataServices.ConvertData(0, XOrYType), XOrYType);
            constInNodes.GetNodeById(487).SetValue(DataServices.ConvertData(XOrYType.IsSigned() ? -XOrYType.Delta() : 0, XOrYType), XOrYType);
            constInNodes.GetNodeById(419).SetValue(DataServices.ConvertData(XOrYType.RangeMin(), XOrYType), XOrYType);
            constInNodes.GetNodeById(69).SetValue(DataServices.ConvertData(XOrYType.RangeMax(), XOrYType), XOrYType);


            // Evaluates to 1 for Convergent or AwayFromZero and 0 otherwise; it adds one to the
            // threshold and to XYConvert's right value.
            var roundModeIsConvergentOrAwayFromZero = quantizationMode == QuantizationMode.Convergent ||
                                                      quantizationMode == QuantizationMode.AwayFromZero
                ? 1
                : 0;

            // Example: signed x left 8, signed y right 4 and output right 4, under a mode other
            // than Convergent or AwayFromZero, gives 8 + 4 + 4 + 0 = 16; under Convergent it gives
            // 17.
            var errThreshold = XTypeSigned.GetLeft() +
                               YTypeSigned.GetRight() +
                               XOrYType.GetRight() +
                               roundModeIsConvergentOrAwayFromZero;

            bool YTerminalSigABSLessThan1 = (errThreshold <= 0);
            // Sums x's right, y's left and the output's left, and tests the sum against zero.
            bool XOrYDenomNumInSameScale = XTypeSigned.GetRight() + YTypeSigned.GetLeft() + XOrYType.GetLeft() <= 0;
            int multiplierSameScaleNoDivider;
            // Only when both tests are false does the template get multiplier 0 and the computed
            // intermediate types; otherwise none of the constants 90, 97, 113, 111, 361 or 148 is
            // touched.
            if (!YTerminalSigABSLessThan1 && !XOrYDenomNumInSameScale)
            {
                multiplierSameScaleNoDivider = 0;
                // Keeps y's right and sets left to 1 minus it, e.g. y right 4 gives left -3.
                var YTerminalConvert = PFTypes.Factory.MakeSignedFixedPoint(left: (short)(1 - YTypeSigned.GetRight()), right: YTypeSigned.GetRight());
                var YTerminalTypeRight = YTypeSigned.GetRight();
                // Takes the larger of threshold minus y's right and y's left plus one, e.g.
                // threshold 16, right 4, left 6 gives max(12, 7) = 12.
                var YTerminalTypeLeft = (short)Math.Max(errThreshold - YTerminalTypeRight, YTypeSigned.GetLeft() + 1);
                var YConvert = PFTypes.Factory.MakeSignedFixedPoint(left: YTerminalTypeLeft, right: YTerminalTypeRight);
                // The right value is the output's right plus the round flag, and left is chosen so
                // left + right = threshold + 1, e.g. 16, 4, 0 gives right 4 and left 13.
                var YTerminalTypeRightConvert = (short)(XOrYType.GetRight() + roundModeIsConvergentOrAwayFromZero);
                var YTerminalTypeLeftConvert = (short)(errThreshold + 1 - YTerminalTypeRightConvert);
                var XYConvert = PFTypes.Factory.MakeSignedFixedPoint(left: YTerminalTypeLeftConvert, right: YTerminalTypeRightConvert);
                
                constInNodes.GetNodeById(90).OutputTerminal.DataType = YTerminalConvert;
                constInNodes.GetNodeById(97).OutputTerminal.DataType = YConvert;
                constInNodes.GetNodeById(113).OutputTerminal.DataType = XYConvert;
                constInNodes.GetNodeById(111).SetValue(errThreshold, PFTypes.Int32);
                // This flag is true only for Convergent, even though AwayFromZero also raises the
                // threshold.
                constInNodes.GetNodeById(361).SetValue(quantizationMode == QuantizationMode.Convergent, PFTypes.Boolean);
                // Same left as XYConvert with one more on the right, e.g. 13 and 4 become 13 and
                // 5.
                var inputConvert = PFTypes.Factory.MakeSignedFixedPoint(left: XYConvert.GetLeft(), right: (short)(XYConvert.GetRight()+1));
                constInNodes.GetNodeById(148).OutputTerminal.DataType = inputConvert;
            }
            else
            {
                // When the threshold is at most zero, Ceiling gives 2, Convergent or AwayFromZero
                // give 3, and any other mode gives 1; when only the scale test holds, the value is
                // -1.
                multiplierSameScaleNoDivider = YTerminalSigABSLessThan1 ? quantizationMode switch
                {
                    QuantizationMode.Ceiling => 2,
                    QuantizationMode.Convergent => 3,
                    QuantizationMode.AwayFromZero => 3,
                    QuantizationMode.Floor => 1,
                    _ => 1
                } : -1;
            }
            // Written on both paths, so the template always receives one of 0, 1, 2, 3 or -1.
            constInNodes.GetNodeById(545).SetValue(multiplierSameScaleNoDivider, PFTypes.Int32);

            // The cast takes the output's modes so that its rounding and overflow follow the
            // primitive's result.
            fixedPointTerminal.SetQuantizationMode(quantizationMode);
            fixedPointTerminal.SetOverflowMode(overflowMode);
            var bitsRequired = XTypeSigned.GetLeft() + YTypeSigned.GetRight();
            // An unsigned output adds one to its left value, e.g. left 10 becomes 11; against
            // bitsRequired 8 + 4 = 12 that alone does not set the wide flag.
            var shiftRegLeftInputType = XOrYType.GetLeft() + (XOrYType.IsUnsigned() ? 1 : 0);
            var requiresWide = (shiftRegLeftInputType > bitsRequired) || XOrYDenomNumInSameScale || YTerminalSigABSLessThan1;
            constInNodes.GetNodeById(379).SetValue(requiresWide, PFTypes.Boolean);

            return implementation;
        }
    }
}

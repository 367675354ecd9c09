using System;
using System.Linq;
using System.Linq.Expressions;
using NationalInstruments.Dfir;
using NationalInstruments.Dfir.Transforms;
using NationalInstruments.DataTypes;
using NationalInstruments.DataValues;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
   /// <summary>
    /// Decomposes the Re Or Im To Polar primitive
    /// </summary>
    public class RealImaginaryToPolarDecomposition :
        FixedPointPrimitiveDecomposition<ReOrImToPolarPrimitive>
    {
        /// <inheritdoc />
        /// <remarks>For code coverage. By default, the FixedPointPrimitiveDecomposition will handle it based on whether it's signed or unsigned. However, here we will always do the signed implementation.</remarks>
        public override string VITemplateNameString => "node_template_ReImToPolar.gvi";

        /// <inheritdoc />
        /// <remarks>For code coverage.</remarks>
        protected override bool IsValidType(ReOrImToPolarPrimitive prim)
        {
            // Every terminal must be real fixed-point. The signed template is used whatever the
            // signedness.
            return prim.XTerminal.DataType.IsAnyRealFixedPoint()
                && prim.YTerminal.DataType.IsAnyRealFixedPoint()
                && prim.RTerminal.DataType.IsAnyRealFixedPoint()
                && prim.ThetaTerminal.DataType.IsAnyRealFixedPoint();
        }

        /// <inheritdoc />
        /// <remarks>For code coverage.</remarks>
        protected override bool IsValidConfiguration(ReOrImToPolarPrimitive prim)
        {
            // Any additional configuration state between terminals beyond FXP
            return prim.XTerminal.DataType.EqualsWithoutModifiers(prim.YTerminal.DataType);
        }

        /// <inheritdoc />
        /// <remarks>For code coverage.</remarks>
        public override DfirRoot UpdateImplementation(ReOrImToPolarPrimitive prim, DfirRoot implementation)
        {
            NIType inputType = prim.XTerminal.DataType;
            NIType magType = prim.RTerminal.DataType;
            NIType phaseType = prim.ThetaTerminal.DataType;
            ReImToPolarImplementationSupport impl = new ReImToPolarImplementationSupport(inputType, magType, phaseType);

            // compute the datatype for the 'internal' compile-time const dfir constants
            NIClusterBuilder clusterBuilder = PFTypes.Factory.DefineCluster();
            // Each field's type here decides the type of the matching slot filled below.
            clusterBuilder.DefineField(impl.ScaleBitsType, "scale bits");
            clusterBuilder.DefineField(impl.InternalMagnitudeType, "internal mag type");
            clusterBuilder.DefineField(impl.HalfScalingType, "scaling type");
            clusterBuilder.DefineField(impl.InternalPhaseType, "internal phase type");
            clusterBuilder.DefineField(impl.PlusPiType, "pi");
            clusterBuilder.DefineField(impl.MinusPiType, "-pi");
            clusterBuilder.DefineField(magType, "output mag type");
            clusterBuilder.DefineField(phaseType, "output phase type");
            clusterBuilder.DefineField(impl.InverseGainType, "inv gain");
            // The cluster type is built once and shared by the value and the constant.
            NIType internalClusterType = ((NITypeBuilder)clusterBuilder).CreateType();

            // shove those const values into the DFIR template
            NationalInstruments.DataValues.ICluster internalClusterValue = (NationalInstruments.DataValues.ICluster)internalClusterType.CreateDefaultValue(); // Will contain zeros.
            // Field order must match the DefineField order above, because the slots are set by
            // index. Reordering either list silently puts values into the wrong types.
            internalClusterValue[0] = DataServices.ConvertData(impl.ScaleBits, impl.ScaleBitsType);
            // Zero-valued slots exist only to carry their type into the template. The template
            // reads the type from these fields, not the value.
            internalClusterValue[1] = DataServices.ConvertData(0, impl.InternalMagnitudeType);
            internalClusterValue[2] = DataServices.ConvertData(0, impl.HalfScalingType);
            internalClusterValue[3] = DataServices.ConvertData(0, impl.InternalPhaseType);
            internalClusterValue[4] = DataServices.ConvertData(impl.PlusPiValue, impl.PlusPiType);
            internalClusterValue[5] = DataServices.ConvertData(impl.MinusPiValue, impl.MinusPiType);
            internalClusterValue[6] = DataServices.ConvertData(0, magType);
            internalClusterValue[7] = DataServices.ConvertData(0, phaseType);
            internalClusterValue[8] = DataServices.ConvertData(impl.InverseGainValue, impl.InverseGainType);

            // Mutate the magnitude output of the Cordic primitive's datatype
            PrimitiveSimplificationHelper.GetNodeById(implementation.BlockDiagram.Nodes, 127).OutputTerminals.First()
                .Override(impl.InternalMagnitudeType, OverflowMode.WRAP_UNSAFE, QuantizationMode.ROUND);

            // grab all of the relevant constants from the DFIR template
            var allConstants = implementation.BlockDiagram.GetAllNodes().OfType<Constant>().ToList();
            // The template constants are found by fixed node ids. These ids must stay in step with
            // node_template_ReImToPolar.gvi.
            var internalClusterConstant = PrimitiveSimplificationHelper.GetNodeById(allConstants, 205);
            var phaseTable = PrimitiveSimplificationHelper.GetNodeById(allConstants, 242);

            // update the internal cluster constant and the phase table constant based on signedness/grain size
            internalClusterConstant.SetValue(internalClusterValue, internalClusterType);
            // The phase table's type and length depend on Iterations, so the table is replaced
            // whole rather than edited in place.
            phaseTable.SetValue(impl.PhaseTableValue, impl.PhaseTableType);

            // small phase outputs keep the terminal's overflow mode, larger ones saturate
            OverflowMode thetaOverflowMode = phaseType.GetSizeOfTypeInBits() <= 3 ? prim.ThetaTerminal.GetOverflowMode() : OverflowMode.SATURATE;

            // mutate thetaTO constructor node
            PrimitiveSimplificationHelper.GetNodeById(implementation.BlockDiagram.Nodes, 135).OutputTerminals.First().OverrideUnsafe(thetaOverflowMode, QuantizationMode.TRUNCATE);

            // mutate RTO constructor node
            PrimitiveSimplificationHelper.GetNodeById(implementation.BlockDiagram.Nodes, 136).OutputTerminals.First().OverrideUnsafe(prim.RTerminal.GetOverflowMode(), QuantizationMode.TRUNCATE);

            // inline everything - this is because we still need to mutate runtime for this node, and that is sort of funky for dynamically loaded islands,
            // and cordic has multiple VIs that it uses in its implementation, so this strikes a healthy balance between simplicity of implementation, node mutation use cases, and ease of maintenance.
            InlineAddSubVIs(implementation);

            // The template passed in is changed in place and returned as the same instance.
            return implementation;
        }

        /// <summary>
        /// Inline all Add.gvi/Sub.gvi subroutine nodes into a single dataflow VI to allow for node mutations
        /// This transformation is not valid in the general sense, as there may be more methods in the subroutine VI than just this.
        /// </summary>
        /// <param name="templateRoot">DfirRoot to perform the inline subroutines transformation on.</param>
        /// <remarks>For code coverage.</remarks>
        public static void InlineAddSubVIs(DfirRoot templateRoot)
        {
            // Every MethodCall in the template is treated as an Add/Sub subroutine call. Any other
            // method call added to the template would be inlined the same way.
            var addSubNodes = templateRoot.DfirRoot.BlockDiagram.GetAllNodes().OfType<MethodCall>().ToList();
            NativeScripting nativeScripting = new NativeScripting();
            foreach (var callNode in addSubNodes)
            {
                // The list is materialized before the loop because inlining changes the diagram
                // while it is being walked.
                InlineSubroutineTransform.ReplaceNodeWithSubroutine(callNode, nativeScripting.AddSubNodeSubroutine(callNode.DfirRoot), callNode.ParentDiagram);
            }
        }

    
        /// <summary>
        /// Determines if the proposed type is a valid theta type for Simulated Re/Im to Polar
        /// </summary>
        /// <param name="signedInput">Whether the input X/Y value are signed.</param>
        /// <param name="thetaType">Proposed theta type.</param>
        /// <returns>True if valid.</returns>
        /// <remarks>For code coverage.</remarks>
        public static bool IsValidThetaType(bool signedInput, NIType thetaType)
        {
            // see LV ReImToPolar hlm help
            if (signedInput)
            {
                // Signed input needs a signed theta with at least 3 integer bits and 4 bits
                // overall. Those 3 integer bits hold the range of plus or minus pi.
                return thetaType.IsSigned()
                       && (thetaType.GetLeft() >= 3)
                       && (thetaType.GetSizeOfTypeInBits() >= 4);
            }

            // Unsigned input needs an unsigned theta with at least 1 integer bit and 3 bits
            // overall.
            return thetaType.IsUnsigned()
                   && (thetaType.GetLeft() >= 1)
                   && (thetaType.GetSizeOfTypeInBits() >= 3);
        }

        /// <summary>
        /// Determines if the proposed type is a valid radix type for Simulated Re/Im to Polar
        /// </summary>
        /// <param name="inType">Input type of the real/imag types.</param>
        /// <param name="magType">Proposed magnitude type.</param>
        /// <returns>True if valid.</returns>
        /// <remarks>For code coverage.</remarks>
        public static bool IsValidRType(NIType inType, NIType magType)
        {
            if (inType.IsSigned())
            {
                // The magnitude is always unsigned. With signed input it needs at least the
                // input's integer bits.
                return magType.IsUnsigned()
                    && (magType.GetLeft() >= inType.GetLeft());
            }

            // With unsigned input the magnitude needs one more integer bit than the input.
            return magType.IsUnsigned()
                && (magType.GetLeft() >= (inType.GetLeft() + 1));
        }

        /// <summary>
        /// This class aggregates the various specification+implementation relevant properties that might need to be computed in order to implement this primitive
        /// </summary>
        /// <remarks>For code coverage.</remarks>
        private class ReImToPolarImplementationSupport
        {
            /// <summary>
            /// Gets the Input/Output types required to calculate the remaining properties.
            /// </summary>
            /// <remarks>For code coverage.</remarks>
            private NIType InputType { get; set; }

            /// <summary>
            /// Gets the Magnitude type that was passed in for after any necessary conversions for bit range.
            /// </summary>
            /// <remarks>For code coverage.</remarks>
            private NIType MagType { get; set; }

            /// <summary>
            /// Gets the Phase type that was passed in for after any necessary conversions for bit range.
            /// </summary>
            /// <remarks>For code coverage.</remarks>
            private NIType PhaseType { get; set; }

            /// <summary>
            /// Initializes a new instance of <see cref="ReImToPolarImplementationSupport" />.
            /// </summary>
            /// <param name="inputType">Input type of the real/imag types.</param>
            /// <param name="magType">Magnitude output type.</param>
            /// <param name="phaseType">Phase output type.</param>
            /// <remarks>For code coverage.</remarks>
            public ReImToPolarImplementationSupport(NIType inputType, NIType magType, NIType phaseType)
            {
                // Not quite right, but the sign calculation logic doesn't work if we promote the type anyway. Only unsigned inputs will exhibit this behavior.
                InputType = inputType.PromoteToSignedFixedPoint();

                // The branch tests the original input type, not the promoted InputType, so
                // signedness here reflects the terminal as written.
                if (inputType.IsSigned())
                {
                    // Signed input: the magnitude keeps the input's integer bit count, and its
                    // word length is input integer bits plus the requested fractional bits,
                    // floored at 1. For example, input integer bits 4 and mag right 8 give a word
                    // length of 12 with 4 integer bits.
                    uint left = (uint)Math.Max(1, inputType.GetLeft() + magType.GetRight());
                    magType = magType.MakeFixedPointSpecifyWordLength(PFTypes.Factory, false, left, inputType.GetLeft());
                }
                else
                {
                    // Unsigned input gets one extra integer bit, because the promoted signed input
                    // needs a sign bit. For example, input integer bits 4 and mag right 8 give a
                    // word length of 13 with 5 integer bits.
                    uint left = (uint)Math.Max(1, inputType.GetLeft() + 1 + magType.GetRight());
                    magType = magType.MakeFixedPointSpecifyWordLength(PFTypes.Factory, false, left, inputType.GetLeft() + 1);
                }

                // Promote to signed/fix exponent. Confirmed alignment on LVStudio
                MagType = magType.PromoteToSignedFixedPoint();
                // The phase is promoted before the integer and fractional split is read, so the
                // counts below describe the signed form.
                PhaseType = phaseType.PromoteToSignedFixedPoint();

                // Fix to 3 integer bits which ignores the top bit. Confirmed alignment on LVStudio
                short phaseInt = Math.Max((short)3, PhaseType.GetNumberOfIntegerBits());
                short phaseFrac = PhaseType.GetNumberOfFractionalBits();
                // The phase word is capped at 35 bits. Because of the Min, the result can never
                // exceed that width, so no clipping mode matters.
                uint phaseFinalWidth = (uint)Math.Min(35, phaseInt + phaseFrac); // CLIP is irrelevant here due to MIN
                PhaseType = PhaseType.MakeFixedPointSpecifyWordLength(PFTypes.Factory, true, phaseFinalWidth, phaseInt);
            }

            /// <summary>
            /// Gets the number of guard bits for magnitude.
            /// The buried magnitude width is equal to <see cref="InputType"/> left + <see cref="MagGuardBits"/>
            /// </summary>
            /// <remarks>For code coverage.</remarks>
            private short MagGuardBits => 2;

            /// <summary>
            /// Gets the number of Cordic iterations that this node will run.
            /// </summary>
            /// <remarks>For code coverage.</remarks>
            private int Iterations
            {
                get
                {
                    // The word sizes are read after promotion and phase fixing, so they can differ
                    // from the terminal types.
                    short radixSize = MagType.GetSizeOfTypeInBits();
                    int thetaSize = PhaseType.GetSizeOfTypeInBits();
                    // The iteration count follows the wider of the promoted magnitude and phase
                    // words. It drives the table lookups, the phase table length and the inverse
                    // gain, so changing it shifts all of them together.
                    return Math.Max(radixSize, thetaSize);
                }
            }

            /// <summary>
            /// Gets the buried magnitude type that will be passing through all the cordic Add/Sub iterations.
            /// </summary>
            /// <remarks>For code coverage.</remarks>
            public NIType InternalMagnitudeType
            {
                // The word length comes from a table keyed by input width and iteration count.
                get
                {
                    // L = <Input L + wordlength-1 magnitude bits>, L = Input.L + 2 (for n < 32)
                    // R = <Cordic kernel Word Length - buried magnitude L - 1 .. -1>, R = 30 - L
                    // L + R = <Cordic kernel WL>, R = <Cordic kernel WL> - L
                    ushort internalMagnitudeWordLength = RealImaginaryToPolarDecompositionTables.GetInternalMagnitudeWordLength(InputType.GetSizeOfTypeInBits(), Iterations);
                    // The internal magnitude always carries two guard bits above the promoted
                    // input's integer bits. This gives headroom for the CORDIC gain growth during
                    // the add/sub iterations.
                    short internalMagnitudeLeft = (short)(InputType.GetLeft() + MagGuardBits);
                    return PFTypes.Factory.MakeFixedPointSpecifyWordLength(true, internalMagnitudeWordLength, internalMagnitudeLeft);
                }
            }

            /// <summary>
            /// Gets the internal phase type needed for the Cordic iterations which results in ToRectangular(internalMagnitude, internalPhase)=<see cref="InputType"/>
            /// </summary>
            /// <remarks>For code coverage.</remarks>
            public NIType InternalPhaseType
            {
                get
                {
                    // The internal phase keeps 3 integer bits. Only the fractional position comes
                    // from the table.
                    short internalPhaseRight = RealImaginaryToPolarDecompositionTables.GetInternalPhaseRight(InputType.GetSizeOfTypeInBits(), Iterations);

                    // L = 3, R is computed
                    return PFTypes.Factory.MakeFixedPoint(true, RealImaginaryToPolarDecompositionTables.InternalPhaseIntegerBits, internalPhaseRight);
                }
            }

            /// <summary>
            /// Gets the Unsigned 2.x fixed-point type that holds +pi.
            /// </summary>
            /// <remarks>For code coverage.</remarks>
            public NIType PlusPiType => PFTypes.Factory.MakeUnsignedFixedPoint(2, InternalPhaseType.GetRight());

            /// <summary>
            /// Gets the value of +pi made using the <see cref="PlusPiType"/> type.
            /// </summary>
            /// <remarks>For code coverage.</remarks>
            public Number PlusPiValue => Number.GetPi(PlusPiType.GetSizeOfTypeInBits());

            /// <summary>
            /// Gets the Signed 3.x fixed-point type that holds -pi.
            /// </summary>
            /// <remarks>For code coverage.</remarks>
            public NIType MinusPiType => PFTypes.Factory.MakeSignedFixedPoint(3, InternalPhaseType.GetRight());

            /// <summary>
            /// Gets the value of -pi made using the <see cref="MinusPiType"/> type.
            /// </summary>
            /// <remarks>For code coverage.</remarks>
            public Number MinusPiValue => -PlusPiValue;

            /// <summary>
            /// Gets the Cordic Gain type that's required for the generated type.
            /// </summary>
            /// <remarks>For code coverage.</remarks>
            public NIType InverseGainType
            {
                get
                {
                    // The inverse gain has no integer bits. Its value is taken to lie in [0, 1)
                    // and uses the whole word as fraction.
                    ushort inverseGainWordLength = RealImaginaryToPolarDecompositionTables.GetInverseGainWordLength(InputType.GetSizeOfTypeInBits(), Iterations);

                    // L = 0, R = inverseGainWordLength, make unsigned
                    return PFTypes.Factory.MakeFixedPointSpecifyWordLength(false, inverseGainWordLength, 0);
                }
            }

            /// <summary>
            /// Gets the inverse cordic gain constant value.
            /// </summary>
            /// <remarks>For code coverage.</remarks>
            public Number InverseGainValue => Parameters.InverseCordicGain(Coordinate.Polar, Iterations, (int)this.InverseGainType.GetRight());

            /// <summary>
            /// Gets the phase table element's datatype
            /// </summary>
            /// <remarks>For code coverage.</remarks>
            /// <seealso cref="PhaseTableType"/>
            /// <seealso cref="PhaseTableValue"/>
            private NIType PhaseTableElementType => PFTypes.Factory.MakeUnsignedFixedPoint(0, InternalPhaseType.GetRight());

            /// <summary>
            /// Gets the phase table constant's datatype
            /// </summary>
            /// <remarks>For code coverage.</remarks>
            public NIType PhaseTableType => PhaseTableElementType.MakeFixedSizeArray(Iterations);

            /// <summary>
            /// Gets the phase table constant value.
            /// </summary>
            /// <remarks>For code coverage.</remarks>
            public Number[] PhaseTableValue => Parameters.CordicLookupTable(Coordinate.Polar, Iterations, PhaseTableElementType.GetSizeOfTypeInBits(), PhaseTableElementType.GetLeft(), true).ToArray();

            /// <summary>
            /// Gets the data type used for the scale factor constant, which is just a fixed Int8 no matter the situation.
            /// </summary>
            /// <remarks>For code coverage.</remarks>
            public NIType ScaleBitsType => PFTypes.Int8;

            /// <summary>
            /// Gets the scale bits constant value.
            /// </summary>
            /// <remarks>For code coverage.</remarks>
            public int ScaleBits => InputType.GetSizeOfTypeInBits() / 2;

            /// <summary>
            /// Gets whether a given input type for X/Y/Y needs more intermediate bits at the output, and how many.
            /// </summary>
            /// <remarks>For code coverage.</remarks>
            public NIType HalfScalingType
            {
                get
                {
                    // build a custom NIType for a given amount of bits, takes into account where the DP is on the input to the primitive
                    int left = InputType.GetSizeOfTypeInBits() - this.ScaleBits;
                    // Example: for a 16-bit input with 4 integer bits, ScaleBits is 8. That gives
                    // a word length of 8 and an integer position of 4 minus 8, which is -4.
                    int right = InputType.GetLeft() - this.ScaleBits;
                    return PFTypes.Factory.MakeFixedPointSpecifyWordLength(true, (uint)left, right);
                }
            }
        }
    }
}

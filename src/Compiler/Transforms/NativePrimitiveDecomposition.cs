/*
 * Rewrites the numeric primitives of a compiled dataflow diagram into chains of lower-level legacy
 * primitives. Execute checks for cancellation once, then walks the block diagram recursively:
 * structures are entered diagram by diagram, and each reinterpret-number, to-fixed-point and
 * complex-part node is handed to its own overload, which first lets PolymorphicDecomposition
 * handle array operations. For reinterpret and to-fixed-point nodes, the replacement nodes are
 * created on the node's parent diagram and wired to each other. A DecompositionAssociator moves
 * the old node's wires onto the new terminals, and the old node is then removed. The nested
 * interactor classes build the legacy fixed-point primitives and expose their terminals by role,
 * so the terminal index layout is kept in one place.
 */
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.DataTypes;
using NationalInstruments.Compiler;


using NationalInstruments.NativeTarget.Compiler.Dfir;
using NationalInstruments.Dfir.Transforms;




namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
	/// <summary>
	/// Holds no state between calls, so each Execute works only on the DfirRoot it is given.
	/// </summary>
	public sealed class NativePrimitiveDecomposition : IDfirTransform
	{
        /// <summary>
        /// Cancellation is checked only here, before the walk; once decomposition begins it runs
        /// over the whole diagram tree without further checks.
        /// </summary>
        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            if (cancellationToken.IsCancellationRequested)
            {
                CompileCanceledException.ThrowIt();
            }

            Decompose(dfirRoot.BlockDiagram);
        }

        private void Decompose(Diagram diagram)
        {
            // Nodes is copied first because each decomposition removes the visited node and adds
            // replacements to the same diagram. Nodes added during this pass are therefore not
            // visited again. Nodes of any other type are left untouched.
            foreach (var node in diagram.Nodes.ToArray())
            {
                if (node is Structure)
                {
                    Decompose(node as Structure);
                }
                else if (node is ReinterpretNumber)
                {
                    Decompose(node as ReinterpretNumber);
                }
                else if (node is ToFixedPointPrimitive)
                {
                    Decompose(node as ToFixedPointPrimitive);
                }
                else if (node is ComplexToReOrImPrimitive)
                {
                    Decompose(node as ComplexToReOrImPrimitive);
                }
                else if (node is ReOrImToComplexPrimitive)
                {
                    Decompose(node as ReOrImToComplexPrimitive);
                }
            }
        }

        /// <summary>
        /// Recursion into every diagram of a structure makes the pass reach primitives at any
        /// nesting depth, including inside loops introduced by array decomposition earlier in the
        /// walk only if they were already in the snapshot.
        /// </summary>
        private void Decompose(Structure structure)
        {
            foreach (var diagram in structure.Diagrams)
            {
                Decompose(diagram);
            }
        }

        /// <summary>
        /// Only the array handling is applied to this node; the returned loop, if any, is not kept,
        /// and the node itself stays in the graph.
        /// </summary>
        private void Decompose(ComplexToReOrImPrimitive complexToReOrIm)
        {
            PolymorphicDecomposition.DecomposeArrayOperation(complexToReOrIm);
        }

        private void Decompose(ReOrImToComplexPrimitive reOrImToComplex)
        {
            PolymorphicDecomposition.DecomposeArrayOperation(reOrImToComplex);
        }

        /// <summary>
        /// Chooses one of five rewrites from the input and output data types, tested in order:
        /// fixed-point to integer, integer to fixed-point, fixed-point to fixed-point, integer to
        /// integer, then any pair with a floating-point side. Each matching branch finishes by
        /// registering the new nodes, removing the original node and returning. If no branch
        /// matches, an assertion is logged and the original node stays in the graph.
        /// </summary>
        private void Decompose(ReinterpretNumber node)
        {
            // The associator records how old terminals map onto new ones; every branch routes the
            // original input and output wires through it rather than wiring them directly.
            DecompositionAssociator associator = DecompositionAssociator.Create();
            List<Node> newNodes = new List<Node>();

            // Array inputs can be decomposed.
            Structure loop = PolymorphicDecomposition.DecomposeArrayOperation(node);
            // A null loop means no loop was introduced; otherwise the loop is listed among the new
            // nodes so UpdateNodes links it to the original node.
            if (loop != null)
            {
                newNodes.Add(loop);
            }

            // The types are read after the array decomposition, so the branch tests below compare
            // the types the node carries at that point.
            var inputType = node.DataInTerminal.DataType;
            var outputType = node.DataOutTerminal.DataType;

            // FxP to I cast.
            if (inputType.IsAnyRealFixedPoint() && outputType.IsInteger())
            {
                bool signed = inputType.IsSigned();
                short wordLength = inputType.GetSizeOfTypeInBits();
                // Rounds the fixed-point word length up to the nearest integer width of 8, 16, 32
                // or 64 bits. For example 20 bits gives 32, 9 gives 16, 8 stays 8, and anything
                // above 32 (including more than 64) gives 64.
                int integerWordLength = wordLength > 32 ? 64 : wordLength > 16 ? 32 : wordLength > 8 ? 16 : 8;
                NIType integer = PFTypes.Factory.MakeInteger(signed, (short)integerWordLength);

                // Builds a three-node chain: fixed-point to an integer of the rounded width, that
                // integer to a fixed-point type with the output's sign and word length, and that
                // fixed-point value to the output integer type.
                LegacyPrimitive toInteger = LegacyPrimitive.Create(node.ParentDiagram, "Fixed-Point To Integer Cast", 5566, true, false, 2);
                newNodes.Add(toInteger);
                Terminal xTerminal = toInteger.Terminals[0];
                xTerminal.Direction = Direction.Input;
                xTerminal.DataType = inputType;
                Terminal outTerminal = toInteger.Terminals[1];
                outTerminal.Direction = Direction.Output;
                outTerminal.DataType = integer;

                associator.UpdateConnections(node.DataInTerminal, xTerminal);

                LegacyPrimitive toFxp = LegacyPrimitive.Create(node.ParentDiagram, "Integer To Fixed-Point Cast", 5567, true, false, 3);
                newNodes.Add(toFxp);
                Terminal xTerminal2 = toFxp.Terminals[0];
                xTerminal2.Direction = Direction.Input;
                xTerminal2.DataType = integer;
                Terminal typeTerminal = toFxp.Terminals[1];
                typeTerminal.Direction = Direction.Input;
                Terminal outTerminal2 = toFxp.Terminals[2];
                outTerminal2.Direction = Direction.Output;
                // The intermediate fixed-point type takes its sign and word length from the output
                // integer, so the last cast only changes representation.
                NIType fxpType = NITypeExtensions.MakeFixedPoint(PFTypes.Factory, NITypeExtensions.IsSigned(outputType), NITypeExtensions.GetSizeOfTypeInBits(outputType), 0);
                outTerminal2.DataType = fxpType;
                typeTerminal.DataType = fxpType;
                // The override sets overflow to saturate and quantization to round toward infinity
                // on the intermediate value, so the saturate step here governs out-of-range
                // results of the whole chain.
                outTerminal2.Override(fxpType, OverflowMode.Saturate, QuantizationMode.RoundToInf);

                // This wire joins two new nodes, so it is made directly rather than through the
                // associator.
                WiringHelpers.WireTogether(outTerminal, xTerminal2);

                LegacyPrimitive toInteger2 = LegacyPrimitive.Create(node.ParentDiagram, "Fixed-Point To Integer Cast", 5566, true, false, 2);
                newNodes.Add(toInteger2);
                Terminal xTerminal3 = toInteger2.Terminals[0];
                xTerminal3.Direction = Direction.Input;
                xTerminal3.DataType = fxpType;
                Terminal outTerminal3 = toInteger2.Terminals[1];
                outTerminal3.Direction = Direction.Output;
                outTerminal3.DataType = outputType;

                // The same intermediate type is set on both ends of this wire (outTerminal2 and
                // xTerminal3), so no coercion is needed between them.
                WiringHelpers.WireTogether(outTerminal2, xTerminal3, SourceModelIdCollection.Empty);
                associator.UpdateConnections(node.DataOutTerminal, outTerminal3);

                // We're done.  Update nodes and remove the FCI.
                associator.UpdateNodes(node, newNodes);
                // Removal comes last, after every UpdateConnections and UpdateNodes call has seen
                // the original node still wired.
                node.RemoveFromGraphWithUnwire();

                return;
            }

            // I to FxP cast.
            if (inputType.IsInteger() && outputType.IsAnyRealFixedPoint())
            {
                // A single cast node suffices here: the integer input goes straight in, and the
                // type input carries the original node's type terminal data type.
                LegacyPrimitive castTo = LegacyPrimitive.Create(node.ParentDiagram, "Integer To Fixed-Point Cast", 5567, true, false, 3);
                newNodes.Add(castTo);
                Terminal xTerminal = castTo.Terminals[0];
                xTerminal.Direction = Direction.Input;
                xTerminal.DataType = inputType;
                Terminal typeTerminal = castTo.Terminals[1];
                typeTerminal.Direction = Direction.Input;
                typeTerminal.DataType = node.TypeTerminal.DataType;
                Terminal outTerminal = castTo.Terminals[2];
                outTerminal.Direction = Direction.Output;
                outTerminal.DataType = outputType;
                // The output type and modes come from the original output terminal: overflow
                // saturates and quantization rounds toward zero.
                outTerminal.Override(node.DataOutTerminal.DataType, OverflowMode.Saturate, QuantizationMode.TowardsZero);

                associator.UpdateConnections(node.DataInTerminal, xTerminal);
                if (!node.DataOutTerminal.IsOverridden())
                {
                    // Only connect when output type was not overwritten, since when type was overwritten, info is on overriden terminal, not type terminal.
                    if (node.TypeTerminal.IsConnected)
                    {
                        // The type wire is moved only when one exists; otherwise the new type
                        // terminal keeps just the data type copied above.
                        associator.UpdateConnections(node.TypeTerminal, typeTerminal);
                    }
                }
                associator.UpdateConnections(node.DataOutTerminal, outTerminal);

                // We're done.  Update nodes and remove the FCI.
                associator.UpdateNodes(node, newNodes);
                node.RemoveFromGraphWithUnwire();

                return;
            }

            // FxP to FxP.
            if (inputType.IsAnyRealFixedPoint() && outputType.IsAnyRealFixedPoint())
            {
                // Add an unwrap node that will unpack the input type to get somewhere numeric (integer) that is large enough to express the input FXP in all its glory.
                bool signed = inputType.IsSigned();
                // Same rounding as the fixed-point-to-integer case, e.g. a 12-bit input passes
                // through a 16-bit integer of the input's sign.
                short wordLength = inputType.GetSizeOfTypeInBits();
                int integerWordLength = wordLength > 32 ? 64 : wordLength > 16 ? 32 : wordLength > 8 ? 16 : 8;
                NIType integer = PFTypes.Factory.MakeInteger(signed, (short)integerWordLength);

                // The first node unwraps the input into the integer; the second rebuilds the
                // requested output type from that integer.
                LegacyPrimitive wrap = LegacyPrimitive.Create(node.ParentDiagram, "Fixed-Point To Integer Cast", 5566, true, false, 2);
                newNodes.Add(wrap);
                Terminal xTerminal = wrap.Terminals[0];
                xTerminal.Direction = Direction.Input;
                xTerminal.DataType = inputType;
                Terminal outTerminal = wrap.Terminals[1];
                outTerminal.Direction = Direction.Output;
                outTerminal.DataType = integer;

                // Then do a cast with the type terminal to get the desired output FxP type.
                LegacyPrimitive castTo = LegacyPrimitive.Create(node.ParentDiagram, "Integer To Fixed-Point Cast", 5567, true, false, 3);
                newNodes.Add(castTo);
                Terminal xTerminal2 = castTo.Terminals[0];
                xTerminal2.Direction = Direction.Input;
                xTerminal2.DataType = integer;
                Terminal typeTerminal2 = castTo.Terminals[1];
                typeTerminal2.Direction = Direction.Input;
                // The type input copies the original node's type terminal, which matters only when
                // that terminal is wired below.
                typeTerminal2.DataType = node.TypeTerminal.DataType;
                Terminal outTerminal2 = castTo.Terminals[2];
                outTerminal2.Direction = Direction.Output;
                outTerminal2.DataType = outputType;

                // The rest of this grossness depends on the overflow settings on the node.
                if (node.DataOutTerminal.IsOverridden())
                {
                    // If the output quantization has been overridden, we need to satisfy that override.
                    outTerminal2.Override(node.DataOutTerminal.DataType, OverflowMode.OriginalResult, QuantizationMode.TowardsZero);
                }
                else
                {
                    // If there is no output override, we can just saturate and drop any bad bits.
                    outTerminal2.OverrideUnsafe(OverflowMode.Saturate, QuantizationMode.RoundToInf);
                }

                // Input is rewired before the type terminal and output; the wire between the two
                // new nodes is added afterwards with WireTogether.
                associator.UpdateConnections(node.DataInTerminal, xTerminal);

                // Wire up the type terminal if possible. If the output is overriden, we should not wire the type since it is implied.
                if (!node.DataOutTerminal.IsOverridden())
                {
                    if (node.TypeTerminal.IsConnected)
                    {
                        associator.UpdateConnections(node.TypeTerminal, typeTerminal2);
                    }
                }

                // Connects the unwrap output to the cast input; both terminals were given the same
                // rounded integer type.
                WiringHelpers.WireTogether(outTerminal, xTerminal2);

                associator.UpdateConnections(node.DataOutTerminal, outTerminal2);

                // We're done. Update nodes and remove the FCI.
                associator.UpdateNodes(node, newNodes);
                node.RemoveFromGraphWithUnwire();

                return;
            }

            // I to I cast.
            if (inputType.IsInteger() && outputType.IsInteger())
            {
                // Go through a fixed-point type of the output's sign and word length.
                bool signed = outputType.IsSigned();
                // Integer to integer goes through a fixed-point type with the output's sign and
                // word length, e.g. I32 to U8 passes through an unsigned 8-bit fixed-point value
                // before becoming U8.
                short wordLength = outputType.GetSizeOfTypeInBits();
                NIType fxpType = NITypeExtensions.MakeFixedPoint(PFTypes.Factory, signed, wordLength, 0);

                LegacyPrimitive castTo = LegacyPrimitive.Create(node.ParentDiagram, "Integer To Fixed-Point Cast", 5567, true, false, 3);
                newNodes.Add(castTo);
                Terminal xTerminal = castTo.Terminals[0];
                xTerminal.Direction = Direction.Input;
                xTerminal.DataType = inputType;
                Terminal typeTerminal = castTo.Terminals[1];
                typeTerminal.Direction = Direction.Input;
                // The intermediate type is set both as the cast's type input and as its output
                // type.
                typeTerminal.DataType = fxpType;
                Terminal outTerminal = castTo.Terminals[2];
                outTerminal.Direction = Direction.Output;
                outTerminal.DataType = fxpType;

                // When the original output is overridden, the intermediate output is overridden
                // again with a fixed-point type built from the overridden type's sign and size,
                // with saturation and rounding toward zero; otherwise it saturates and rounds
                // toward infinity.
                if (node.DataOutTerminal.IsOverridden())
                {
                    outTerminal.OverrideUnsafe(NITypeExtensions.MakeFixedPoint(PFTypes.Factory,
                        NITypeExtensions.IsSigned(node.DataOutTerminal.DataType), NITypeExtensions.GetSizeOfTypeInBits(node.DataOutTerminal.DataType), 0));
                    outTerminal.OverrideUnsafe(OverflowMode.Saturate, QuantizationMode.TowardsZero);
                }
                else
                {
                    outTerminal.OverrideUnsafe(OverflowMode.Saturate, QuantizationMode.RoundToInf);
                }

                // The second node turns the intermediate fixed-point value into the output integer
                // type.
                LegacyPrimitive toInteger = LegacyPrimitive.Create(node.ParentDiagram, "Fixed-Point To Integer Cast", 5566, true, false, 2);
                newNodes.Add(toInteger);
                Terminal xTerminal2 = toInteger.Terminals[0];
                xTerminal2.Direction = Direction.Input;
                xTerminal2.DataType = fxpType;
                Terminal outTerminal2 = toInteger.Terminals[1];
                outTerminal2.Direction = Direction.Output;
                outTerminal2.DataType = outputType;

                // The cast needs a type input to be wired. Any value of the intermediate fixed-point
                // type will do, so the default value is used here.
                Constant typeConstant = Constant.Create(node.ParentDiagram, fxpType.CreateDefaultValue(), fxpType);
                // This constant is the only source for the cast's type input in this branch; the
                // original node's type terminal is never moved here.
                WiringHelpers.WireTogether(typeConstant.OutputTerminal, typeTerminal);
                newNodes.Add(typeConstant);

                // Original input and output wires move onto the two ends of the new chain, with
                // the internal wire between the casts added in between.
                associator.UpdateConnections(node.DataInTerminal, xTerminal);
                WiringHelpers.WireTogether(outTerminal, xTerminal2);
                associator.UpdateConnections(node.DataOutTerminal, outTerminal2);

                // We're done. Update nodes and remove the Reinterpret Number node.
                associator.UpdateNodes(node, newNodes);
                node.RemoveFromGraphWithUnwire();

                return;
            }

            // Floating point casts.
            if (inputType.IsRealFloatingPoint() || outputType.IsRealFloatingPoint())
            {
                // A raw type cast needs equal widths, so this asserts that input, output and type
                // terminal all have the same bit size, e.g. a 32-bit float against a 32-bit
                // integer.
                Log.Assert(2609056660u, inputType.GetSizeOfTypeInBits() == outputType.GetSizeOfTypeInBits() && node.TypeTerminal.DataType.GetSizeOfTypeInBits() == outputType.GetSizeOfTypeInBits(),
                    "If input or output of Reinterpret Number node is floating point, the input and output word length should be the same");
                // Unlike the other branches this uses the type cast primitive, whose terminals are
                // reached through named properties rather than indexes.
                var typeCast = TypeCastPrimitive.Create(node.ParentDiagram);
                newNodes.Add(typeCast);
                Terminal xTerminal = typeCast.XTerminal;
                xTerminal.Direction = Direction.Input;
                xTerminal.DataType = inputType;
                Terminal typeTerminal = typeCast.TypeTerminal;
                typeTerminal.Direction = Direction.Input;
                typeTerminal.DataType = node.TypeTerminal.DataType;
                Terminal outTerminal = typeCast.TypecastTerminal;
                outTerminal.Direction = Direction.Output;
                outTerminal.DataType = outputType;

                associator.UpdateConnections(node.DataInTerminal, xTerminal);
                // The type cast always gets a type input: the original wire if there is one, else
                // a default-valued constant of the output type.
                if (node.TypeTerminal.IsConnected)
                {
                    associator.UpdateConnections(node.TypeTerminal, typeTerminal);
                }
                else
                {
                    Constant defaultTypeConstant = Constant.Create(node.ParentDiagram, outputType.CreateDefaultValue(), outputType);
                    newNodes.Add(defaultTypeConstant);
                    WiringHelpers.WireTogether(defaultTypeConstant.OutputTerminal, typeCast.TypeTerminal, SourceModelIdSource.PD);
                }

                // The output wire moves last, after the type input is settled either way.
                associator.UpdateConnections(node.DataOutTerminal, outTerminal);

                // We're done. Update nodes and remove the Reinterpret Number node.
                associator.UpdateNodes(node, newNodes);
                node.RemoveFromGraphWithUnwire();

                return;
            }

            // Reached only when no branch above matched; nothing is rewired and the original node
            // is left in place.
            Log.Assert(1736688968u, false, "Invalid inputs wired to the Reinterpret Number node.");
        }

        /// <summary>
        /// Replaces a to-fixed-point node with a legacy To Fixed-Point primitive followed by a
        /// Remove Fixed-Point Overflow Status primitive. The first always produces a type that
        /// includes overflow; the second splits that into a value without overflow and a Boolean
        /// overflow output.
        /// </summary>
        private void Decompose(ToFixedPointPrimitive toFxp)
        {
            // Since all the inputs after the array operation decomposition will be scalar just check the number input.
            if (!toFxp.NumberTerminal.IsConnected)
            {
                // With the number input unwired the node is left as it is, and no array
                // decomposition is attempted.
                return;
            }

            // Decompose the array operation first to determine if we need to reintroduce a loop.
            List<Node> newNodes = new List<Node>();
            // The loop, when one is introduced, is listed among the new nodes so the associator
            // links it to the original node.
            Structure loop = PolymorphicDecomposition.DecomposeArrayOperation(toFxp);
            if (loop != null)
            {
                newNodes.Add(loop);
            }

            // The new diagram will be the structure diagram if one was introduced.
            Diagram newDiagram = toFxp.ParentDiagram;

            // Overflow is always requested, so the legacy output carries overflow regardless of
            // the original type; the quantization and overflow modes are copied from the original
            // fixed-point output.
            ILegacyToFixedPointPrimitiveInteractor legacyToFixedPoint =
                LegacyToFixedPoint.Create(
                    newDiagram,
                    toFxp.NumberTerminal.DataType,
                    toFxp.FixedPointTerminal.DataType,
                    true,
                    toFxp.FixedPointTerminal.GetQuantizationMode(),
                    toFxp.FixedPointTerminal.GetOverflowMode());

            // The remove-overflow node takes the legacy output type, which already includes
            // overflow, as its input type.
            ILegacyRemoveFixedPointOverflowInteractor removeOverflow =
                LegacyRemoveFixedPointOverflow.Create(
                    newDiagram,
                    legacyToFixedPoint.FixedPointTerminal.DataType);

            // Both nodes are always added, even when only one of their outputs ends up wired to
            // the original consumers.
            newNodes.Add(legacyToFixedPoint.LegacyPrimitive);
            newNodes.Add(removeOverflow.LegacyPrimitive);

            // Rewire everything.
            DecompositionAssociator associator = DecompositionAssociator.Create();
            associator.UpdateConnections(toFxp.NumberTerminal, legacyToFixedPoint.NumberTerminal);

            // If the original output type already includes overflow, its consumers read the legacy
            // output directly; otherwise they read the remove node's output, whose type has
            // overflow cleared.
            if (PFTypes.IsOverflowIncluded(toFxp.FixedPointTerminal.DataType))
            {
                associator.UpdateConnections(toFxp.FixedPointTerminal, legacyToFixedPoint.FixedPointTerminal);
            }
            else
            {
                associator.UpdateConnections(toFxp.FixedPointTerminal, removeOverflow.FixedPointWithNoOverflowTerminal);
            }

            // The original overflow output is always served by the remove node, whichever terminal
            // feeds the fixed-point wire.
            associator.UpdateConnections(toFxp.OverflowTerminal, removeOverflow.OverflowTerminal);

            // The legacy output feeds the remove node in both cases, so it can have two consumers
            // when the original type included overflow.
            WiringHelpers.WireTogether(legacyToFixedPoint.FixedPointTerminal, removeOverflow.FixedPointTerminal, SourceModelIdSource.FCI);
            associator.UpdateNodes(toFxp, newNodes);
            toFxp.RemoveFromGraphWithUnwire();
        }
        /// <summary>
        /// Exposes the terminals of a legacy To Fixed-Point primitive by role, so callers need not
        /// know their index order.
        /// </summary>
        internal interface ILegacyToFixedPointPrimitiveInteractor
        {
            LegacyPrimitive LegacyPrimitive { get; }

            Terminal NumberTerminal { get; }

            Terminal FixedPointTypeTerminal { get; }

            Terminal FixedPointTerminal { get; }
        }

        internal class LegacyToFixedPoint : ILegacyToFixedPointPrimitiveInteractor
        {
            /// <summary>
            /// Terminal order 0 number input, 1 type input, 2 fixed-point output must match the
            /// primitive's layout. The overflow flag is applied to fxpType before either terminal
            /// type is set, so both the type input and the output carry it. The output override
            /// then applies the given overflow and quantization modes.
            /// </summary>
            internal static ILegacyToFixedPointPrimitiveInteractor Create(
                Diagram diagram,
                NIType numberType,
                NIType fxpType,
                bool includeOverflow,
                QuantizationMode quantizationMode,
                OverflowMode overflowMode)
            {
                var toFxpPrimitive = LegacyPrimitive.Create(diagram, "To Fixed-Point", 5561, true, false, 3);

                if (includeOverflow)
                {
                    fxpType = PFTypes.SetOverflowIncluded(fxpType);
                }

                Terminal numberTerminal = toFxpPrimitive.Terminals[0];
                numberTerminal.Direction = Direction.Input;
                numberTerminal.DataType = numberType;

                Terminal fxpTypeTerminal = toFxpPrimitive.Terminals[1];
                fxpTypeTerminal.Direction = Direction.Input;
                fxpTypeTerminal.DataType = fxpType;

                Terminal fxpTerminal = toFxpPrimitive.Terminals[2];
                fxpTerminal.Direction = Direction.Output;
                fxpTerminal.DataType = fxpType;
                fxpTerminal.OverrideUnsafe(overflowMode, quantizationMode);

                // The properties have private setters and are set only by this initializer, so the
                // terminals cannot be reassigned after Create returns.
                return new LegacyToFixedPoint
                {
                    LegacyPrimitive = toFxpPrimitive,
                    NumberTerminal = numberTerminal,
                    FixedPointTypeTerminal = fxpTypeTerminal,
                    FixedPointTerminal = fxpTerminal
                };
            }

            public LegacyPrimitive LegacyPrimitive { get; private set; }

            public Terminal NumberTerminal { get; private set; }

            public Terminal FixedPointTypeTerminal { get; private set; }

            public Terminal FixedPointTerminal { get; private set; }
        }

        /// <summary>
        /// Exposes the terminals of a clear-overflow primitive by role.
        /// </summary>
        internal interface ILegacyClearFixedPointOverflowInteractor
        {
            LegacyPrimitive LegacyPrimitive { get; }

            Terminal FixedPointTerminal { get; }

            Terminal FixedPointWithOverflowClearedTerminal { get; }

            Terminal OverflowTerminal { get; }
        }

        internal class LegacyClearFixedPointOverflow : ILegacyClearFixedPointOverflowInteractor
        {
            /// <summary>
            /// Terminal order differs from To Fixed-Point: 0 is the Boolean overflow output, 1 the
            /// output value, 2 the fixed-point input. Both fixed-point terminals get the same type,
            /// unchanged.
            /// </summary>
            internal static ILegacyClearFixedPointOverflowInteractor Create(Diagram diagram, NIType fxpType)
            {
                var clearOverflowPrimitive = LegacyPrimitive.Create(diagram, "Clear Fixed-Point Overflow Status", 5562, true, false, 3);

                Terminal overflowTerminal = clearOverflowPrimitive.Terminals[0];
                overflowTerminal.Direction = Direction.Output;
                overflowTerminal.DataType = PFTypes.Boolean;

                Terminal fxpWithOverflowClearedTerminal = clearOverflowPrimitive.Terminals[1];
                fxpWithOverflowClearedTerminal.Direction = Direction.Output;
                fxpWithOverflowClearedTerminal.DataType = fxpType;

                Terminal fxpTerminal = clearOverflowPrimitive.Terminals[2];
                fxpTerminal.Direction = Direction.Input;
                fxpTerminal.DataType = fxpType;

                // As with the other interactors, the properties are set only through this
                // initializer.
                return new LegacyClearFixedPointOverflow
                {
                    LegacyPrimitive = clearOverflowPrimitive,
                    FixedPointTerminal = fxpTerminal,
                    FixedPointWithOverflowClearedTerminal = fxpWithOverflowClearedTerminal,
                    OverflowTerminal = overflowTerminal
                };
            }

            public LegacyPrimitive LegacyPrimitive { get; private set; }

            public Terminal FixedPointTerminal { get; private set; }

            public Terminal FixedPointWithOverflowClearedTerminal { get; private set; }

            public Terminal OverflowTerminal { get; private set; }
        }

        /// <summary>
        /// Exposes the terminals of a remove-overflow primitive by role.
        /// </summary>
        internal interface ILegacyRemoveFixedPointOverflowInteractor
        {
            LegacyPrimitive LegacyPrimitive { get; }

            Terminal FixedPointTerminal { get; }

            Terminal FixedPointWithNoOverflowTerminal { get; }

            Terminal OverflowTerminal { get; }
        }

        internal class LegacyRemoveFixedPointOverflow : ILegacyRemoveFixedPointOverflowInteractor
        {
            /// <summary>
            /// Uses the same terminal order as the clear primitive: 0 Boolean overflow output, 1
            /// value output, 2 fixed-point input. Unlike it, the value output's type has overflow
            /// allocation cleared, so it differs from the input type whenever the input includes
            /// overflow.
            /// </summary>
            internal static ILegacyRemoveFixedPointOverflowInteractor Create(Diagram diagram, NIType fxpType)
            {
                var removeOverflowPrimitive = LegacyPrimitive.Create(diagram, "Remove Fixed-Point Overflow Status", 5563, true, false, 3);

                Terminal overflowTerminal = removeOverflowPrimitive.Terminals[0];
                overflowTerminal.Direction = Direction.Output;
                overflowTerminal.DataType = PFTypes.Boolean;

                Terminal fxpWithNoOverflowTerminal = removeOverflowPrimitive.Terminals[1];
                fxpWithNoOverflowTerminal.Direction = Direction.Output;
                fxpWithNoOverflowTerminal.DataType = fxpType.ClearOverflowAllocated();

                Terminal fxpTerminal = removeOverflowPrimitive.Terminals[2];
                fxpTerminal.Direction = Direction.Input;
                fxpTerminal.DataType = fxpType;

                // The properties are set only through this initializer and cannot change after
                // Create returns.
                return new LegacyRemoveFixedPointOverflow
                {
                    LegacyPrimitive = removeOverflowPrimitive,
                    FixedPointTerminal = fxpTerminal,
                    FixedPointWithNoOverflowTerminal = fxpWithNoOverflowTerminal,
                    OverflowTerminal = overflowTerminal
                };
            }

            public LegacyPrimitive LegacyPrimitive { get; private set; }

            public Terminal FixedPointTerminal { get; private set; }

            public Terminal FixedPointWithNoOverflowTerminal { get; private set; }

            public Terminal OverflowTerminal { get; private set; }
        }
    }
}

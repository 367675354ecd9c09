using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.DataValues;
using NationalInstruments.Dfir;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Transform that converts nodes that operate on the Timestamp data type into a primitive that operates on FXP data,
    /// since Timestamp data is not supported in FPGA.
    /// </summary>
    public sealed class TimestampDecomposition : IAsyncDfirTransform
    {
        private readonly ITemplateRepository _templates;

        public TimestampDecomposition(ITemplateRepository templates)
        {
            _templates = templates;
        }

        /// <summary>
        /// Executes the transform.
        /// </summary>
        /// <param name="dfirRoot">The root of the DFIR graph upon which the transform will operate.</param>
        /// <param name="cancellationToken">A cooperative cancellation token.</param>
        public async Task ExecuteAsync(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();

            // Snapshot the node list first, because each decomposition adds and removes nodes on
            // the diagram while the loop runs.
            var nodesToDecompose = dfirRoot.BlockDiagram.GetAllNodes().ToList();
            foreach (var node in nodesToDecompose)
            {
                // Only a ToTimeStamp fed by a fixed-point number is rewritten; other numeric
                // inputs are left for the target to handle as they are.
                if (node is ToTimeStampPrimitive tdmToTimeStampPrimitive
                    && tdmToTimeStampPrimitive.NumberTerminal.DataType.IsAnyRealFixedPoint())
                {
                    // Decompositions are awaited one at a time so that no two rewrites touch the
                    // same diagram at once.
                    await Decompose(tdmToTimeStampPrimitive, cancellationToken);
                }
                else if (node is ToFixedPointPrimitive toFixedPointPrimitiveNode
                    && toFixedPointPrimitiveNode.NumberTerminal.DataType.IsTimestamp())
                {
                    await Decompose(toFixedPointPrimitiveNode, cancellationToken);
                }
            }
        }

        /// <summary>
        /// Rebuilds number-to-timestamp as two ToFixedPoint conversions (whole seconds and
        /// fractional seconds), bundles them into a cluster, and type casts that cluster to a
        /// timestamp.
        /// </summary>
        private Task Decompose(ToTimeStampPrimitive toTimestampPrimitiveNode, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();

            var associator = DecompositionAssociator.Create();
            var newNodes = new List<Node>();

            var diagram = toTimestampPrimitiveNode.ParentDiagram;
            var sourceModelIds = toTimestampPrimitiveNode.SourceModelIds;

            // Create the FXP<64, -64, Signed> to Timestamp cast. 
            // We create separate ToFixedPoint primitives to preserve the qautization and overflow modes that was set on the input node.
            // The LabVIEW::Timestamp to U64 type cast block that the LabVIEW API uses is a nop on all targets, so we wouldn't be
            // able to do the conversion using the typecast.
            var toFixedPoint64IntegerNode = ToFixedPointPrimitive.Create(diagram);
            // The whole-seconds part saturates and truncates, so an out-of-range input clamps
            // instead of wrapping, and the fraction bits are dropped here.
            toFixedPoint64IntegerNode.FixedPointTerminal.Override(TimestampDecompositionHelper.FixedPoint64IntegerType, OverflowMode.Saturate, QuantizationMode.Truncate);
            var toFixedPoint64UnsignedFractionalNode = ToFixedPointPrimitive.Create(diagram);
            // The fractional part keeps only the bits below the binary point, so wrapping (NoSat)
            // is what discards the integer bits; it rounds toward positive infinity.
            toFixedPoint64UnsignedFractionalNode.FixedPointTerminal.Override(TimestampDecompositionHelper.FixedPoint64UnsignedFractionalType, OverflowMode.NoSat, QuantizationMode.RoundToPosInfinity);

            // Update the connections so that the numbers that used to be wired to the timestamp primitive are wired to our ToFixedPoint
            associator.UpdateConnections(toTimestampPrimitiveNode.NumberTerminal, toFixedPoint64IntegerNode.NumberTerminal);
            // The same source number feeds both conversions, so each one sees the full value.
            associator.UpdateConnections(toTimestampPrimitiveNode.NumberTerminal, toFixedPoint64UnsignedFractionalNode.NumberTerminal);

            // Put the converted numbers into a cluster
            var buildClusterNode = BuildClusterNode.Create(diagram, 2);
            // Field order matters: the type cast reads field 0 as whole seconds and field 1 as
            // fractional seconds.
            WiringHelpers.WireTogether(toFixedPoint64IntegerNode.FixedPointTerminal, buildClusterNode.InputTerminals[0], sourceModelIds);
            WiringHelpers.WireTogether(toFixedPoint64UnsignedFractionalNode.FixedPointTerminal, buildClusterNode.InputTerminals[1], sourceModelIds);

            // type cast the cluster to a timestamp
            var typeCastPrimitive = TypeCastPrimitive.Create(diagram);
            // Typecasting to a timestamp type only requires a SIMPLE type cluster. If maintenance is ever done on the
            // type cast primitive to support conversion to timestamp from the cluster in the Constant, that constant needs
            // to change to include 2 field names in the cluster.
            var clusterConstant = Constant.Create(diagram, PFTypes.Timestamp.CreateDefaultValue(), PFTypes.Timestamp);
            // The timestamp constant only supplies the target type; its default value is never
            // used as data.
            WiringHelpers.WireTogether(clusterConstant.OutputTerminal, typeCastPrimitive.TypeTerminal, sourceModelIds);
            WiringHelpers.WireTogether(buildClusterNode.ClusterOutTerminal, typeCastPrimitive.XTerminal, sourceModelIds);
            associator.UpdateConnections(toTimestampPrimitiveNode.TimeStampTerminal, typeCastPrimitive.TypecastTerminal);

            newNodes.Add(toFixedPoint64IntegerNode);
            newNodes.Add(toFixedPoint64UnsignedFractionalNode);
            newNodes.Add(buildClusterNode);
            newNodes.Add(typeCastPrimitive);
            newNodes.Add(clusterConstant);
            // Every new node must be registered before the original is removed, so the source
            // mapping still finds the original.
            associator.UpdateNodes(toTimestampPrimitiveNode, newNodes);

            toTimestampPrimitiveNode.RemoveFromGraphWithUnwire();

            return AsyncHelpers.CompletedTask;
        }

        /// <summary>
        /// Rebuilds timestamp-to-fixed-point by type casting the timestamp to a 64/64 cluster,
        /// widening it to a signed 128-bit value with a 64-bit integer part, narrowing to 64 bits
        /// in the template subVI, and then converting to the requested fixed-point type.
        /// </summary>
        private async Task Decompose(ToFixedPointPrimitive toFixedPointPrimitiveNode, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();

            var associator = DecompositionAssociator.Create();
            var newNodes = new List<Node>();

            var inputFxpTerminal = toFixedPointPrimitiveNode.FixedPointTerminal;

            // The requested output format is read before the node is removed, because it sets the
            // output config and the final conversion.
            var isSigned = inputFxpTerminal.DataType.IsSigned();
            var wordLegnth = inputFxpTerminal.DataType.GetSizeOfTypeInBits();
            var integerWordLength = inputFxpTerminal.DataType.GetNumberOfIntegerBits();

            var sourceModelIds = toFixedPointPrimitiveNode.SourceModelIds;
            var diagram = toFixedPointPrimitiveNode.ParentDiagram;

            // Create the cluster constant to be type cast to reinterpret the cluster as a timestamp
            var timestampClusterTypeCast = TypeCastPrimitive.Create(diagram);
            var cluster6464Constant = CreateCluster6464(diagram);
            WiringHelpers.WireTogether(cluster6464Constant.OutputTerminal, timestampClusterTypeCast.TypeTerminal, sourceModelIds);
            associator.UpdateConnections(toFixedPointPrimitiveNode.NumberTerminal, timestampClusterTypeCast.XTerminal);

            // use a property node to unpack the timestamp tuple
            var cluster6464PropertyNode = PropertyNode.Create(diagram, TimestampDecompositionHelper.Cluster6464Type);
            cluster6464PropertyNode.AddPropertyItem(NIFieldAccessPolicies.Read, TimestampDecompositionHelper.FixedPoint64IntegerType, TimestampDecompositionHelper.WholeSeconds);
            cluster6464PropertyNode.AddPropertyItem(NIFieldAccessPolicies.Read, TimestampDecompositionHelper.FixedPoint64UnsignedFractionalType, TimestampDecompositionHelper.FractionalSeconds);
            WiringHelpers.WireTogether(timestampClusterTypeCast.TypecastTerminal, cluster6464PropertyNode.InstanceInTerminal, sourceModelIds);

            // reinterpret the fixed point of each of the fields of the timestamp to an fxp type of size 64
            var wholeSecondsReinterpretNumber = ReinterpretNumber.Create(diagram);
            var fractionalSecondsReinterpretNumber = ReinterpretNumber.Create(diagram);
            // The whole seconds become the signed upper 64 bits of the 128-bit word: word length
            // 64 with an integer length of 128 puts the binary point 64 bits to the right of this
            // word.
            wholeSecondsReinterpretNumber.DataOutTerminal.OverrideUnsafe(PFTypes.Factory.MakeFixedPointSpecifyWordLength(true, 64, 128));
            // The fraction becomes the unsigned lower 64 bits, with every bit below the binary
            // point.
            fractionalSecondsReinterpretNumber.DataOutTerminal.OverrideUnsafe(PFTypes.Factory.MakeFixedPointSpecifyWordLength(false, 64, 64));
            WiringHelpers.WireTogether(cluster6464PropertyNode.PropertyItems.ElementAt(0).Terminal, wholeSecondsReinterpretNumber.DataInTerminal, sourceModelIds);
            WiringHelpers.WireTogether(cluster6464PropertyNode.PropertyItems.ElementAt(1).Terminal, fractionalSecondsReinterpretNumber.DataInTerminal, sourceModelIds);

            // Create the DFxP<64, 64, signed> input that corresponds to the format of the input fixed point node but always has word length 64.
            // If the original input was dfxp<64, 64> we don't need to do any further decomposition, otherwise continue on and create a node that rounds
            // the converted value back to the original fractional size.
            var fxpInCluster = BuildClusterNode.Create(diagram, 3);
            var falseBooleanConstant = Constant.Create(diagram, false, PFTypes.Boolean);
            WiringHelpers.WireTogether(wholeSecondsReinterpretNumber.DataOutTerminal, fxpInCluster.InputTerminals[0], sourceModelIds);
            WiringHelpers.WireTogether(fractionalSecondsReinterpretNumber.DataOutTerminal, fxpInCluster.InputTerminals[1], sourceModelIds);
            // The third cluster field is wired to false.
            WiringHelpers.WireTogether(falseBooleanConstant.OutputTerminal, fxpInCluster.InputTerminals[2], sourceModelIds);

            // Create the output config cluster
            var outputConfigCluster = CreaterClusterOutputConfig(
                diagram,
                isSigned,
                (uint)wordLegnth,
                integerWordLength,
                inputFxpTerminal.GetQuantizationMode(),
                inputFxpTerminal.GetOverflowMode());

            // Create the input representation cluster
            var inputRepresentationCluster = CreateClusterInputRepresentation(diagram);

            // Create the ToDfxp64 SubVI and pass in all of the created nodes.
            var toDfxp64SubVI = await _templates.GetDfirRootAsync(new QualifiedName("FPGA_Template_ToDfxp64(dfxp128).gvi"), diagram, ReadOnlySymbolTable.Empty, cancellationToken);
            // A template subVI is used because the 128-to-64 narrowing is not built from
            // primitives in this pass.
            var toDfxp64Call = MethodCall.Create(diagram, toDfxp64SubVI);

            WiringHelpers.WireTogether(fxpInCluster.ClusterOutTerminal, toDfxp64Call.GetTerminalByUserVisibleName("Dfxp128 in", toDfxp64SubVI), sourceModelIds);
            WiringHelpers.WireTogether(outputConfigCluster.OutputTerminal, toDfxp64Call.GetTerminalByUserVisibleName("output config", toDfxp64SubVI), sourceModelIds);
            WiringHelpers.WireTogether(inputRepresentationCluster.OutputTerminal, toDfxp64Call.GetTerminalByUserVisibleName("input representation", toDfxp64SubVI), sourceModelIds);

            // The output of the ToDfxp64 sub VI that has worldlength 64 will have integer word length equal to the original (integer word length + (64 - original word length))
            var outputIntegerWordLength = integerWordLength;
            if (wordLegnth != 64)
            {
                // Word lengths under 64 grow the integer part by the padding. For example,
                // FXP<16,8> gives 8 + (64 - 16) = 56 integer bits in the 64-bit result.
                outputIntegerWordLength += (short)(64 - wordLegnth);
            }

            // Reinterpret the output of the ToDfxp64 to be a fxp type of the correct word and integer word lengths but maintain the quantization and overflow modes from the original.
            var fixed64ToFixedCastFXP = ReinterpretNumber.Create(diagram);
            fixed64ToFixedCastFXP.DataOutTerminal.OverrideUnsafe(PFTypes.Factory.MakeFixedPointSpecifyWordLength(isSigned, 64, outputIntegerWordLength));
            WiringHelpers.WireTogether(toDfxp64Call.GetTerminalByUserVisibleName("int64 out", toDfxp64SubVI), fixed64ToFixedCastFXP.DataInTerminal, sourceModelIds);

            // At 64 bits the reinterpreted value already has the requested format, so no extra
            // conversion node is added.
            if (wordLegnth == 64)
            {
                associator.UpdateConnections(toFixedPointPrimitiveNode.FixedPointTerminal, fixed64ToFixedCastFXP.DataOutTerminal);
            }
            else
            {  
                var conversionFXP = ToFixedPointPrimitive.Create(diagram);
                // The conversion narrows back to the original word length and reapplies the
                // original overflow and quantization modes.
                conversionFXP.FixedPointTerminal.Override(
                    PFTypes.Factory.MakeFixedPointSpecifyWordLength(isSigned, (uint)wordLegnth, integerWordLength),
                    inputFxpTerminal.GetOverflowMode(),
                    inputFxpTerminal.GetQuantizationMode());
                WiringHelpers.WireTogether(fixed64ToFixedCastFXP.DataOutTerminal, conversionFXP.NumberTerminal, sourceModelIds);
                associator.UpdateConnections(toFixedPointPrimitiveNode.FixedPointTerminal, conversionFXP.FixedPointTerminal);

                newNodes.Add(conversionFXP);
            }

            // Overflow is reported by the subVI, not by the final conversion.
            associator.UpdateConnections(toFixedPointPrimitiveNode.OverflowTerminal, toDfxp64Call.GetTerminalByUserVisibleName("overflow", toDfxp64SubVI));

            newNodes.AddRange(new Node[]
            {
                timestampClusterTypeCast,
                cluster6464Constant,
                cluster6464PropertyNode,
                wholeSecondsReinterpretNumber,
                fractionalSecondsReinterpretNumber,

                fxpInCluster,
                falseBooleanConstant,
                outputConfigCluster,
                inputRepresentationCluster,
                toDfxp64Call,
                fixed64ToFixedCastFXP,
            });

            associator.UpdateNodes(toFixedPointPrimitiveNode, newNodes);
            toFixedPointPrimitiveNode.RemoveFromGraphWithUnwire();
        }

        private Constant CreateCluster6464(Diagram parentDiagram)
        {
            return Constant.Create(parentDiagram, TimestampDecompositionHelper.Cluster6464Type.CreateDefaultValue(), TimestampDecompositionHelper.Cluster6464Type);
        }

        private Constant CreateClusterInputRepresentation(Diagram parentDiagram)
        {
            // The input is described as a signed 128-bit word with 64 integer bits, which matches
            // the cluster built above.
            return CreateClusterFxp(parentDiagram, true, 128, 64);
        }

        /// <summary>
        /// Packs the representation, rounding and overflow settings into the cluster the subVI
        /// expects. The numeric codes must match the subVI's encoding.
        /// </summary>
        private Constant CreaterClusterOutputConfig(Diagram parentDiagram, bool signed, uint wordLength, int intergerWordLength, QuantizationMode quantizationMode, OverflowMode overflowMode)
        {
            uint roundingMode;
            switch (quantizationMode)
            {
                case QuantizationMode.Truncate:
                    roundingMode = 0;
                    break;
                case QuantizationMode.RoundToNegInfinity:
                    roundingMode = 1;
                    break;
                case QuantizationMode.RoundToPosInfinity:
                    roundingMode = 2;
                    break;
                // Quantization modes without a code fall back to truncate (0).
                default:
                    roundingMode = 0; // Truncate
                    break;
            }

            uint overflowModeVal;
            switch (overflowMode)
            {
                case OverflowMode.NoSat:
                    overflowModeVal = 0;
                    break;
                case OverflowMode.Saturate:
                    overflowModeVal = 1;
                    break;
                // Overflow modes without a code fall back to no saturation (0).
                default:
                    overflowModeVal = 0; // No Sat
                    break;
            }

            var names = new[] { "Signed", "Word Length", "Integer Word Length" };
            var outputNames = new[] { "representation", "rounding mode", "overflow mode" };
            var outputConfigCluster = new DynamicCluster(
                names,
                new object[] { signed, wordLength, intergerWordLength });

            var outputConfigValue = new DynamicCluster(
                outputNames,
                new object[] { outputConfigCluster, roundingMode, overflowModeVal });

            // The field names are used both in the value and in the type, so they stay in the same
            // order.
            var type = CreateClusterOutputConfigType(names, outputNames);
            return Constant.Create(parentDiagram, outputConfigValue, type);
        }

        private Constant CreateClusterFxp(Diagram parentDiagram, bool signed, uint wordLength, int integerWordLength)
        {
            var names = new[] { "Signed", "Word Length", "Integer Word Length" };
            var values = new object[] { signed, wordLength, integerWordLength };
            var fxpCluster = new DynamicCluster(names, values);

            var type = CreateClusterFxpType(names);
            return Constant.Create(parentDiagram, fxpCluster, type);
        }

        private NIType CreateClusterOutputConfigType(string[] fxpNames, string[] names)
        {
            return CreateClusterType(new[]
            {
                new Tuple<NIType, string>(CreateClusterFxpType(fxpNames), names[0]),
                new Tuple<NIType, string>(PFTypes.UInt32, names[1]),
                new Tuple<NIType, string>(PFTypes.UInt32, names[2])
            });
        }

        private NIType CreateClusterFxpType(string[] names)
        {
            return CreateClusterType(new[]
            {
                new Tuple<NIType, string>(PFTypes.Boolean, names[0]),
                new Tuple<NIType, string>(PFTypes.UInt32, names[1]),
                new Tuple<NIType, string>(PFTypes.Int32, names[2])
            });
        }

        /// <summary>
        /// The order of the fields is kept as given, and the index of a field is its position.
        /// </summary>
        public static NIType CreateClusterType(IEnumerable<Tuple<NIType, string>> fields)
        {
            var builder = PFTypes.Factory.DefineCluster();
            foreach (var field in fields)
            {
                builder.DefineField(field.Item1, field.Item2);
            }

            return builder.CreateType();
        }
    }
}

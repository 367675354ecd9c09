using System;
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Dfir;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir.Transforms;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// DFIR transform to convert primitive nodes with item invariant forwarding/converting node semantics.
    /// This transform inserts a conversion back to the original type of the node. This allows
    /// end user code to continue to be structured as it was in LLB/C code.
    /// </summary>
    public sealed class ConfigurableDataTypeConversionInserterTransform : IDfirTransform
    {
        /// <summary>
        /// Runs the ConfigurableConversionInserterTransform on the given dfir root.
        /// </summary>
        /// <param name="dfirRoot">DfirRoot to be changed.</param>
        /// <param name="cancellationToken">To cancel.</param>
        public void Execute(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            // Cancellation is checked only once, before any node is changed, so a run that has
            // begun always finishes the whole diagram.
            if (cancellationToken.IsCancellationRequested)
            {
                CompileCanceledException.ThrowIt();
            }

            // A snapshot is taken up front because inserting conversion nodes changes the diagram
            // while the loop runs; the new nodes are never visited.
            var nodes = dfirRoot.BlockDiagram.GetAllNodes().ToArray();

            foreach (var node in nodes)
            {
                // The dynamic cast chooses the HandleNode overload from the node's runtime type.
                // Node types without their own overload reach the empty HandleNode(Node) and are
                // left unchanged.
                HandleNode((dynamic)node);
            }
        }

        private static void ProcessNodeOverriddenTerminals(Node node)
        {
            foreach (var terminal in node.OutputTerminals)
            {
                if (ShouldProcessTerminal(node, terminal))
                {
                    // Get the node source model ids for later use
                    var sourceModelIds = node.SourceModelIds;

                    // Get the element type of the output in case it is an array
                    // Need to get type from UnknownWithEphemeral so that the resulting
                    //   conversion uses the changeable overrides.
                    var convertedType = terminal.DataType.IsArray() ? terminal.DataType.GetElementTypeUsingEphemeral() : terminal.DataType;

                    Terminal conversionInputTerminal;
                    Terminal conversionOutputTerminal;
                    var conversionNodes = ConversionInserterHelper.InsertConversionPrimitive(node.ParentDiagram, convertedType, sourceModelIds, out conversionInputTerminal, out conversionOutputTerminal);
                    // If no conversion can be inserted, the whole method returns, so any remaining
                    // output terminals of this node are also left unprocessed.
                    if (!conversionNodes.Any())
                    {
                        return;
                    }

                    // save all of the current connections so they can get updated. Do this before any changes are made in case the transform fails
                    var associator = DecompositionAssociator.Create();
                    // Connections are saved before the new wire is made, so the old downstream
                    // wires move onto the conversion output.
                    associator.UpdateConnections(terminal, conversionOutputTerminal);
                    WiringHelpers.WireTogether(terminal, conversionInputTerminal, sourceModelIds);
                    associator.UpdateNodes(node, conversionNodes);

                    // Adding override after the wires are added otherwise native fails because it needs for the wire to be from an overridden terminal
                    // to a non overriding terminal
                    conversionOutputTerminal.Override(terminal.DataType, terminal.GetOverflowMode(), terminal.GetQuantizationMode());

                    // If we are using a FXP multiply and we have an integer type, then the multiply node needs to output a FXP type with 0 fractional.
                    // The conversion from FXP back to int will handle the saturate/round logic, which is what we want.
                    // Right now the force conversion transform will modify the (I8 X I16 -> I8) to be (I8 X I16 -> FXP16) where the output type will
                    // take the IntWordLength from the multiply node on the int side (which is the output of the multiply node).
                    if (node.InputTerminals.First().DataType.IsAnyFixedPoint() && convertedType.IsInteger())
                    {
                        var fxpOutputType = PFTypes.Factory.MakeFixedPoint(convertedType.IsSigned(), convertedType.GetLeft(), 0);
                        terminal.Override(fxpOutputType, OverflowMode.Saturate, QuantizationMode.RoundTowardsZero);
                    }
                    else
                    {
                        terminal.ClearOverride();
                    }
                    // Setting the type to Unknown makes later type propagation work out this
                    // terminal's type again from the new override or from the inputs.
                    terminal.DataType = PFTypes.Unknown;
                }
            }
        }

        private static bool ShouldProcessTerminal(Node node, Terminal terminal)
        {
            // Processed only when the output is overridden, differs from the first input once
            // complex is demoted to real, and fixed point is not on both sides. Fixed point to
            // fixed point is left alone.
            return terminal.IsOverridden()
                   && !terminal.DataType.DemoteComplexToReal().Equals(node.InputTerminals.First().DataType.DemoteComplexToReal())
                   && (!terminal.DataType.IsOrContains((t) => t.IsAnyFixedPoint()) || !node.InputTerminals.First().DataType.IsOrContains((t) => t.IsAnyFixedPoint()));
        }

        private static void ClearOverrideIfNeeded(Primitive node)
        {
            // Only the first input's type is compared; other inputs do not count.
            var inputType = node.InputTerminals.First().DataType;
            foreach (var terminal in node.OutputTerminals)
            {
                // An override that matches the input type (after demoting complex to real) needs
                // no conversion, so it is removed before ProcessNodeOverriddenTerminals runs.
                if (!inputType.IsAnyFixedPoint()
                   && terminal.IsOverridden()
                   && terminal.DataType.DemoteComplexToReal() == inputType.DemoteComplexToReal())
                {
                    terminal.ClearOverride();
                }
            }
        }

        private void HandleNode(Node node)
        {
        }

        private void HandleNode(AddPrimitive node)
        {
            ProcessNodeOverriddenTerminals(node);
        }

        private void HandleNode(SubtractPrimitive node)
        {
            ProcessNodeOverriddenTerminals(node);
        }

        private void HandleNode(MultiplyPrimitive node)
        {
            ProcessNodeOverriddenTerminals(node);
        }

        private void HandleNode(CompoundArithmeticNode node)
        {
            ProcessNodeOverriddenTerminals(node);
        }

        private void HandleNode(DividePrimitive node)
        {
            ProcessNodeOverriddenTerminals(node);
        }

        private void HandleNode(ReciprocalPrimitive node)
        {
            ProcessNodeOverriddenTerminals(node);
        }

        private void HandleNode(SquareRootPrimitive node)
        {
            ProcessNodeOverriddenTerminals(node);
        }

        private void HandleNode(IncrementPrimitive node)
        {
            ProcessNodeOverriddenTerminals(node);
        }

        private void HandleNode(DecrementPrimitive node)
        {
            ProcessNodeOverriddenTerminals(node);
        }

        private void HandleNode(NegatePrimitive node)
        {
            ProcessNodeOverriddenTerminals(node);
        }

        private void HandleNode(SquarePrimitive node)
        {
            ProcessNodeOverriddenTerminals(node);
        }

        private void HandleNode(AddArrayElementsPrimitive node)
        {
            ProcessNodeOverriddenTerminals(node);
        }

        private void HandleNode(SineAndCosinePrimitive node)
        {
            ClearOverrideIfNeeded(node);
            ProcessNodeOverriddenTerminals(node);
        }

        private void HandleNode(SinePrimitive node)
        {
            ProcessNodeOverriddenTerminals(node);
        }

        private void HandleNode(CosinePrimitive node)
        {
            ProcessNodeOverriddenTerminals(node);
        }

        private void HandleNode(ComplexToPolarPrimitive node)
        {
            ClearOverrideIfNeeded(node);
            ProcessNodeOverriddenTerminals(node);
        }

        private void HandleNode(PolarToReOrImPrimitive node)
        {
            ClearOverrideIfNeeded(node);
            ProcessNodeOverriddenTerminals(node);
        }

        private void HandleNode(ReOrImToPolarPrimitive node)
        {
            ClearOverrideIfNeeded(node);
            ProcessNodeOverriddenTerminals(node);
        }

        private void HandleNode(PolarToComplexPrimitive node)
        {
            ProcessNodeOverriddenTerminals(node);
        }

        private void HandleNode(InverseTangent2InputPrimitive node)
        {
            ProcessNodeOverriddenTerminals(node);
        }
    }
}

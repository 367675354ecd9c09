// Stand-in for the host framework's TransformSemanticAnalysisPerformingTransform: the semantic analysis run
// between transforms. It propagates types through the graph until they settle: wires carry their source's
// type to their sinks, tunnels pass types across structure borders, overridden terminals keep their
// override, arithmetic outputs follow their first input, clusters are built from their inputs, nodes with
// their own type propagation run it, and data accessors follow their data items (adaptive ones the other way).
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Compiler.SemanticAnalysis;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir.Transforms
{
    public class TransformSemanticAnalysisPerformingTransform : IAsyncDfirTransform
    {
        private const int MaximumPasses = 100;

        /// <param name="abortOnErrors">Whether the compile is aborted when the graph has error messages afterwards.</param>
        /// <param name="name">The name of the transform this analysis follows.</param>
        public TransformSemanticAnalysisPerformingTransform(bool abortOnErrors, string name)
        {
            AbortOnErrors = abortOnErrors;
            Name = name;
        }

        public bool AbortOnErrors { get; }

        public string Name { get; }

        public async Task ExecuteAsync(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            cancellationToken.ThrowIfCanceled();
            for (int pass = 0; pass < MaximumPasses; pass++)
            {
                bool changed = false;
                foreach (var node in dfirRoot.GetAllNodes().ToList())
                {
                    changed |= await PropagateAsync(node, cancellationToken);
                }
                if (!changed)
                {
                    break;
                }
            }
            if (AbortOnErrors && dfirRoot.HasAnyErrors())
            {
                TargetCompileAbortedDueToErrorException.ThrowIt(dfirRoot.SpecAndQName);
            }
        }

        private static bool Set(Terminal terminal, NIType type)
        {
            if (terminal == null || type.IsUnset() || terminal.DataType == type)
            {
                return false;
            }
            terminal.DataType = type;
            return true;
        }

        private static NIType OverrideOf(Terminal terminal)
        {
            var root = terminal.ParentNode.DfirRoot;
            if (root == null || !root.HasNamedBaseAttributeToken(OverrideAttributes.DefaultTokenName))
            {
                return NIType.Unset;
            }
            var attributes = root.GetNamedSparseAttributeToken<OverrideAttributes>(OverrideAttributes.DefaultTokenName).GetAttribute(terminal);
            return attributes.IsOverridden ? attributes.OverrideType : NIType.Unset;
        }

        /// <summary>The type an output gets when nothing fixed it: from the node's kind, else its first input's type.</summary>
        private static NIType OutputTypeOf(Node node, Terminal output, NIType firstInput)
        {
            switch (node)
            {
                case TypeCastPrimitive typeCast:
                    return typeCast.TypeTerminal.DataType;
                case ReinterpretNumber reinterpret:
                    return reinterpret.TypeTerminal.DataType;
                case ToFixedPointPrimitive toFixedPoint when output == toFixedPoint.OverflowTerminal:
                    return PFTypes.Boolean;
                case ToTimeStampPrimitive _:
                    return PFTypes.Timestamp;
                case Search1DArrayPrimitive _:
                    return PFTypes.Int32;
                case AddArrayElementsPrimitive _:
                    return firstInput.GetElementType();
                case ComplexToReOrImPrimitive _:
                case ComplexToPolarPrimitive _:
                    return firstInput.DemoteComplexToReal();
                case ReOrImToComplexPrimitive _:
                case PolarToComplexPrimitive _:
                    return firstInput.PromoteRealToComplex();
                default:
                    return firstInput;
            }
        }

        private static async Task<bool> PropagateAsync(Node node, CompileCancellationToken cancellationToken)
        {
            bool changed = false;
            switch (node)
            {
                case Wire wire:
                    var sourceType = wire.SourceTerminal?.ConnectedTerminal?.DataType ?? NIType.Unset;
                    changed |= Set(wire.SourceTerminal, sourceType);
                    foreach (var sink in wire.SinkTerminals)
                    {
                        changed |= Set(sink, sourceType);
                        if (sink.ConnectedTerminal != null && OverrideOf(sink.ConnectedTerminal).IsUnset())
                        {
                            changed |= Set(sink.ConnectedTerminal, sourceType);
                        }
                    }
                    break;
                case Tunnel tunnel:
                    var outer = tunnel.GetOuterTerminal(0);
                    var inners = tunnel.InnerTerminals.ToList();
                    if (tunnel.Direction == Direction.Input)
                    {
                        // Indexing an array of several dimensions gives its rows: arrays of one dimension less.
                        var innerType = !tunnel.IsAutoIndexed || !outer.DataType.IsArray() ? outer.DataType
                            : outer.DataType.GetRank() > 1 ? outer.DataType.GetElementType().MakeArray(outer.DataType.GetRank() - 1) : outer.DataType.GetElementType();
                        inners.ForEach(inner => changed |= Set(inner, innerType));
                    }
                    else
                    {
                        var innerType = inners.Select(i => i.DataType).FirstOrDefault(t => !t.IsUnset());
                        changed |= Set(outer, tunnel.IsAutoIndexed && !innerType.IsUnset() ? innerType.MakeArray(1) : innerType);
                    }
                    break;
                case LeftShiftRegister left:
                    var initial = left.GetOuterTerminal(0).DataType;
                    var carried = initial.IsUnset() ? left.AssociatedRightShiftRegister?.InnerTerminals.Select(t => t.DataType).FirstOrDefault(t => !t.IsUnset()) ?? NIType.Unset : initial;
                    left.InnerTerminals.ToList().ForEach(inner => changed |= Set(inner, carried));
                    break;
                case RightShiftRegister right:
                    changed |= Set(right.GetOuterTerminal(0), right.InnerTerminals.Select(t => t.DataType).FirstOrDefault(t => !t.IsUnset()));
                    break;
                case LoopIndex _:
                case LoopMax _:
                    node.Terminals.ToList().ForEach(t => changed |= Set(t, PFTypes.Int32));
                    break;
                case FeedbackInputNode feedback:
                    var fed = feedback.InputTerminal.DataType.IsUnset() ? feedback.OutputNode.InitTerminal.DataType : feedback.InputTerminal.DataType;
                    changed |= Set(feedback.OutputNode.OutputTerminal, fed);
                    if (feedback.OutputNode.InitTerminal.DataType.IsUnset())
                    {
                        changed |= Set(feedback.OutputNode.InitTerminal, fed);
                    }
                    break;
                case DataAccessor accessor:
                    if (accessor.Terminal.Direction == Direction.Output)
                    {
                        changed |= Set(accessor.Terminal, accessor.DataItem.DataType);
                    }
                    else if (accessor.DataItem.AdaptToDiagramType && !accessor.Terminal.DataType.IsUnset() && accessor.DataItem.DataType != accessor.Terminal.DataType)
                    {
                        accessor.DataItem.DataType = accessor.Terminal.DataType;
                        changed = true;
                    }
                    break;
                case BuildClusterNode build:
                    if (build.InputTerminals.All(t => !t.DataType.IsUnset()))
                    {
                        var builder = PFTypes.Factory.DefineCluster();
                        build.InputTerminals.ForEach(t => builder.DefineField(t.DataType, t.Name ?? string.Empty));
                        changed |= Set(build.ClusterOutTerminal, builder.CreateType());
                    }
                    break;
                case ArrayIndexNode index:
                    var indexed = index.InputTerminals[0].DataType;
                    if (indexed.IsArray())
                    {
                        changed |= Set(index.OutputTerminals[0], indexed.GetElementType());
                    }
                    break;
                case ITypePropagationImplementation own:
                    var before = node.Terminals.Select(t => t.DataType).ToList();
                    await own.DoTypePropagationAsync(node, null, cancellationToken);
                    changed |= !before.SequenceEqual(node.Terminals.Select(t => t.DataType));
                    break;
                case Primitive _:
                case CompoundArithmeticNode _:
                    var firstInput = node.InputTerminals.Select(t => t.DataType).FirstOrDefault(t => !t.IsUnset());
                    foreach (var output in node.OutputTerminals)
                    {
                        var overrideType = OverrideOf(output);
                        if (!overrideType.IsUnset())
                        {
                            changed |= Set(output, overrideType);
                        }
                        else if (output.DataType.IsUnset() || output.DataType == PFTypes.Unknown)
                        {
                            changed |= Set(output, OutputTypeOf(node, output, firstInput));
                        }
                    }
                    break;
            }
            return changed;
        }
    }
}

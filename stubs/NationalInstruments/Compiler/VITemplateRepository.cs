// Stand-in for the host's VI templates (node_template_*.gvi and the timestamp narrowing template) and the
// repository that hands them out: each template is built in code, a fresh root per request, holding the data items,
// nodes and node ids its decomposition looks for. Data items of the node templates take their types from the node
// they replace (TemplateHelper sets them); their names are the replaced node's terminal names.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;

namespace NationalInstruments.Compiler
{
    /// <summary>The host's template repository: a builder per template name.</summary>
    [Export(typeof(ITemplateRepository))]
    public class VITemplateRepository : ITemplateRepository
    {
        private static readonly Dictionary<string, Func<DfirRoot>> Templates = new Dictionary<string, Func<DfirRoot>>
        {
            ["node_template_Sine.gvi"] = () => SineAndCosine("SinOfX"),
            ["node_template_Cosine.gvi"] = () => SineAndCosine("CosOfX"),
            ["node_template_PolarToComplex.gvi"] = PolarToComplex,
            ["node_template_PolarToReIm.gvi"] = PolarToReIm,
            ["node_template_ComplexToPolar.gvi"] = ComplexToPolar,
            ["node_template_InverseTangent2Input.gvi"] = InverseTangent2Input,
            ["node_template_ReImToPolar.gvi"] = ReImToPolar,
            ["node_template_AddArrayElements.gvi"] = () => AddArrayElements(false),
            ["node_template_AddArrayElements_ND.gvi"] = () => AddArrayElements(true),
            ["node_template_Search_1D_Array_of_CFXP.gvi"] = SearchComplexArray,
            ["node_template_TimingPrimitives.gvi"] = TimingPrimitives,
            ["FPGA_Template_ToDfxp64(dfxp128).gvi"] = ToDfxp64,
        };

        private int _requests;

        /// <summary>
        /// A fresh root of the template. For a caller compiled by a <see cref="DelegatingTargetCompiler"/>, the root is
        /// named as a sub-VI of the caller (under a child build spec of the caller's), handed to that compiler to be
        /// compiled under that name, and recorded as a signature dependency of the caller, so that a call of it is
        /// compiled as a sub-VI.
        /// </summary>
        public Task<DfirRoot> GetDfirRootAsync(QualifiedName templateName, Diagram callerDiagram, IReadOnlySymbolTable symbols, CompileCancellationToken cancellationToken)
        {
            var template = Templates.TryGetValue(templateName.Last, out var build) ? build() : null;
            var caller = callerDiagram?.DfirRoot;
            if (template != null && caller?.Name != null && caller.BuildSpec?.TargetCompiler is DelegatingTargetCompiler compiler)
            {
                var name = ExtendedQualifiedName.CreateDefinitionName(
                    new QualifiedName(caller.Name.Name.Identifiers.Concat(new[] { templateName.Last + "#" + Interlocked.Increment(ref _requests) })),
                    caller.Name.ComponentName);
                template.SpecAndQName = new SpecAndQName(compiler.CreateChildBuildSpec(caller.BuildSpec, name), name);
                compiler.AddDfirRoot(template);
                caller.AddDependencies(null, null, new[] { new SignatureDependency(template.SpecAndQName, NIType.Unset) });
            }
            return Task.FromResult(template);
        }

        #region Templates

        /// <summary>Sine or cosine: a Sine &amp; Cosine node whose <paramref name="output"/> is the result.</summary>
        private static DfirRoot SineAndCosine(string output)
        {
            var root = DfirRoot.Create();
            var sinCos = SineAndCosinePrimitive.Create(root.BlockDiagram);
            Wire(Read(root, "X", 0), sinCos.XTerminal);
            Wire(sinCos.GetOutputTerminalByName(output), Write(root, output, 1));
            return root;
        }

        /// <summary>r·e^(iθ) as the complex of Polar To Re/Im's outputs.</summary>
        private static DfirRoot PolarToComplex()
        {
            var root = DfirRoot.Create();
            var polar = PolarToReOrImPrimitive.Create(root.BlockDiagram);
            var complex = ReOrImToComplexPrimitive.Create(root.BlockDiagram);
            Wire(Read(root, "R", 0), polar.RTerminal);
            Wire(Read(root, "Theta", 1), polar.ThetaTerminal);
            Wire(polar.XTerminal, complex.XTerminal);
            Wire(polar.YTerminal, complex.YTerminal);
            Wire(complex.XPlusIYTerminal, Write(root, "RTimesEToTheITimesTheta", 2));
            return root;
        }

        /// <summary>x = r·cos θ, y = r·sin θ: a Sine &amp; Cosine node and two multiplies.</summary>
        private static DfirRoot PolarToReIm()
        {
            var root = DfirRoot.Create();
            var diagram = root.BlockDiagram;
            var r = Read(root, "R", 0);
            var sinCos = SineAndCosinePrimitive.Create(diagram);
            Wire(Read(root, "Theta", 1), sinCos.XTerminal);
            var x = CompoundArithmeticNode.Create(diagram, CompoundArithmeticNodeMode.Multiply, 2);
            var y = CompoundArithmeticNode.Create(diagram, CompoundArithmeticNodeMode.Multiply, 2);
            Wire(r, x.InputTerminals[0], y.InputTerminals[0]);
            Wire(sinCos.CosOfXTerminal, x.InputTerminals[1]);
            Wire(sinCos.SinOfXTerminal, y.InputTerminals[1]);
            Wire(x.ResultTerminal, Write(root, "X", 2));
            Wire(y.ResultTerminal, Write(root, "Y", 3));
            return root;
        }

        /// <summary>Re/Im To Polar of the complex number's parts.</summary>
        private static DfirRoot ComplexToPolar()
        {
            var root = DfirRoot.Create();
            var parts = ComplexToReOrImPrimitive.Create(root.BlockDiagram);
            var polar = ReOrImToPolarPrimitive.Create(root.BlockDiagram);
            Wire(Read(root, "RTimesEToTheITimesTheta", 0), parts.XPlusIYTerminal);
            Wire(parts.XTerminal, polar.XTerminal);
            Wire(parts.YTerminal, polar.YTerminal);
            Wire(polar.RTerminal, Write(root, "R", 1));
            Wire(polar.ThetaTerminal, Write(root, "Theta", 2));
            return root;
        }

        /// <summary>atan2(y, x) as the angle of Re/Im To Polar.</summary>
        private static DfirRoot InverseTangent2Input()
        {
            var root = DfirRoot.Create();
            var polar = ReOrImToPolarPrimitive.Create(root.BlockDiagram);
            Wire(Read(root, "Y", 0), polar.YTerminal);
            Wire(Read(root, "X", 1), polar.XTerminal);
            Wire(polar.ThetaTerminal, Write(root, "Atan2", 2));
            return root;
        }

        /// <summary>
        /// One CORDIC vectoring step: x' = x + y and y' = y - x by add/sub calls (inlined by the decomposition), the
        /// magnitude x'·(1/gain) (node 127, one step's gain is √2) and the angle y' plus the first phase table entry
        /// (constant 242), each converted to its output (nodes 136 and 135). The decomposition sets the internal
        /// constants' cluster (constant 205), which this one step does not read.
        /// </summary>
        private static DfirRoot ReImToPolar()
        {
            var root = DfirRoot.Create();
            var diagram = root.BlockDiagram;
            var x = Read(root, "X", 0);
            var y = Read(root, "Y", 1);
            var rotatedX = AddSub(root, x, y, false);
            var rotatedY = AddSub(root, y, x, true);

            var constants = Constant.Create(diagram, null, NIType.Unset);
            var magnitude = MultiplyPrimitive.Create(diagram);
            Wire(rotatedX, magnitude.XTerminal);
            Wire(Constant.Create(diagram, 1 / Math.Sqrt(2), PFTypes.Double).OutputTerminal, magnitude.YTerminal);

            var phases = Constant.Create(diagram, null, NIType.Unset);
            var first = ArrayIndexNode.Create(diagram);
            Wire(phases.OutputTerminal, first.InputTerminals[0]);
            var angle = AddSub(root, rotatedY, first.OutputTerminals[0], false);

            var theta = ToFixedPointPrimitive.Create(diagram);
            var r = ToFixedPointPrimitive.Create(diagram);
            Wire(angle, theta.NumberTerminal);
            Wire(magnitude.XTimesYTerminal, r.NumberTerminal);
            Wire(r.FixedPointTerminal, Write(root, "R", 2));
            Wire(theta.FixedPointTerminal, Write(root, "Theta", 3));

            magnitude.UniqueId = 127;
            theta.UniqueId = 135;
            r.UniqueId = 136;
            constants.UniqueId = 205;
            phases.UniqueId = 242;
            return root;
        }

        /// <summary>
        /// The sum of the elements: a For Loop indexing the array adds each element into a shift register. The N-D
        /// template indexes the rows and adds the sum of each row (Add Array Elements of one rank less).
        /// </summary>
        private static DfirRoot AddArrayElements(bool multipleDimensions)
        {
            var root = DfirRoot.Create();
            var diagram = root.BlockDiagram;
            var loop = ForLoop.Create(diagram);
            var elements = Tunnel.Create(loop, Direction.Input);
            elements.IsAutoIndexed = true;
            Wire(Read(root, "NumericArray", 0), elements.GetOuterTerminal(0));
            var sum = RightShiftRegister.Create(loop);
            Wire(Constant.Create(diagram, 0).OutputTerminal, sum.AssociatedLeftShiftRegister.GetOuterTerminal(0));
            var add = CompoundArithmeticNode.Create(loop.Diagram, CompoundArithmeticNodeMode.Add, 2);
            Wire(sum.AssociatedLeftShiftRegister.GetInnerTerminal(0, 0), add.InputTerminals[0]);
            var element = elements.GetInnerTerminal(0, 0);
            if (multipleDimensions)
            {
                var row = AddArrayElementsPrimitive.Create(loop.Diagram);
                Wire(element, row.NumericArrayTerminal);
                element = row.SumTerminal;
            }
            Wire(element, add.InputTerminals[1]);
            Wire(add.ResultTerminal, sum.GetInnerTerminal(0, 0));
            Wire(sum.GetOuterTerminal(0), Write(root, "Sum", 1));
            return root;
        }

        /// <summary>
        /// Search of complex fixed-point numbers as a search of (real, imaginary) clusters: equal complex numbers are
        /// equal clusters.
        /// </summary>
        private static DfirRoot SearchComplexArray()
        {
            var root = DfirRoot.Create();
            var diagram = root.BlockDiagram;
            var loop = ForLoop.Create(diagram);
            var elements = Tunnel.Create(loop, Direction.Input);
            elements.IsAutoIndexed = true;
            Wire(Read(root, "OneDArray", 0), elements.GetOuterTerminal(0));
            var pairs = Tunnel.Create(loop, Direction.Output);
            pairs.IsAutoIndexed = true;
            Wire(AsPair(loop.Diagram, elements.GetInnerTerminal(0, 0)), pairs.GetInnerTerminal(0, 0));
            var search = Search1DArrayPrimitive.Create(diagram);
            Wire(pairs.GetOuterTerminal(0), search.OneDArrayTerminal);
            Wire(AsPair(diagram, Read(root, "Element", 1)), search.ElementTerminal);
            Wire(Read(root, "StartIndex", 2), search.StartIndexTerminal);
            Wire(search.IndexOfElementTerminal, Write(root, "IndexOfElement", 3));
            return root;
        }

        private static Terminal AsPair(Diagram diagram, Terminal complex)
        {
            var parts = ComplexToReOrImPrimitive.Create(diagram);
            var pair = BuildClusterNode.Create(diagram, 2);
            Wire(complex, parts.XPlusIYTerminal);
            Wire(parts.XTerminal, pair.InputTerminals[0]);
            Wire(parts.YTerminal, pair.InputTerminals[1]);
            return pair.ClusterOutTerminal;
        }

        /// <summary>
        /// The timing nodes by kind (the case selector: 0 wait, 1 wait until next multiple, 2 tick count) and unit
        /// (the tunnel: 0 ticks, 1 µs, 2 ms), each case running the 32-bit millisecond node of its kind on the counter.
        /// </summary>
        private static DfirRoot TimingPrimitives()
        {
            var root = DfirRoot.Create();
            var diagram = root.BlockDiagram;
            var kind = CaseStructure.Create(diagram, 3);
            Wire(Constant.Create(diagram, 0u, PFTypes.UInt32).OutputTerminal, kind.Selector.GetOuterTerminal(0));
            var unit = Tunnel.Create(kind, Direction.Input);
            Wire(Constant.Create(diagram, 2u, PFTypes.UInt32).OutputTerminal, unit.GetOuterTerminal(0));
            var timeToWait = Tunnel.Create(kind, Direction.Input);
            var multipleToWait = Tunnel.Create(kind, Direction.Input);
            var value = Tunnel.Create(kind, Direction.Output);
            Wire(Read(root, "time to wait", 0, PFTypes.UInt32), timeToWait.GetOuterTerminal(0));
            Wire(Read(root, "multiple to wait", 1, PFTypes.UInt32), multipleToWait.GetOuterTerminal(0));
            Wire(value.GetOuterTerminal(0), Write(root, "value", 2, PFTypes.UInt32));

            var wait = WaitNode.Create(kind.Diagrams[0], TimingUnit.MilliSeconds, TimingCounterSize.Bits32);
            Wire(timeToWait.GetInnerTerminal(0, 0), wait.InputTerminals[0]);
            Wire(wait.OutputTerminals[0], value.GetInnerTerminal(0, 0));
            var next = WaitUntilNextMultipleNode.Create(kind.Diagrams[1], TimingUnit.MilliSeconds, TimingCounterSize.Bits32);
            Wire(multipleToWait.GetInnerTerminal(1, 0), next.InputTerminals[0]);
            Wire(next.OutputTerminals[0], value.GetInnerTerminal(1, 0));
            var tick = TickCountNode.Create(kind.Diagrams[2], TimingUnit.MilliSeconds, TimingCounterSize.Bits32);
            Wire(tick.OutputTerminals[0], value.GetInnerTerminal(2, 0));
            return root;
        }

        /// <summary>
        /// Narrows the 128-bit fixed-point number (whole seconds above the binary point, the fraction below) to 64 bits
        /// of the output configuration's integer length: here the whole seconds, reinterpreted; no overflow is reported.
        /// </summary>
        private static DfirRoot ToDfxp64()
        {
            var root = DfirRoot.Create();
            var diagram = root.BlockDiagram;
            var representation = Cluster(Tuple.Create(PFTypes.Boolean, "Signed"), Tuple.Create(PFTypes.UInt32, "Word Length"), Tuple.Create(PFTypes.Int32, "Integer Word Length"));
            var whole = PFTypes.Factory.MakeFixedPointSpecifyWordLength(true, 64, 128);
            var dfxp128 = Cluster(Tuple.Create(whole, "whole"), Tuple.Create(PFTypes.Factory.MakeFixedPointSpecifyWordLength(false, 64, 64), "fraction"), Tuple.Create(PFTypes.Boolean, "overflow"));
            var parts = PropertyNode.Create(diagram, dfxp128);
            Wire(Read(root, "Dfxp128 in", 0, dfxp128), parts.InstanceInTerminal);
            Read(root, "output config", 1, Cluster(Tuple.Create(representation, "representation"), Tuple.Create(PFTypes.UInt32, "rounding mode"), Tuple.Create(PFTypes.UInt32, "overflow mode")));
            Read(root, "input representation", 2, representation);
            var narrow = ReinterpretNumber.Create(diagram);
            narrow.DataOutTerminal.OverrideUnsafe(PFTypes.Factory.MakeFixedPointSpecifyWordLength(true, 64, 64));
            Wire(parts.AddPropertyItem(NIFieldAccessPolicies.Read, whole, new PropertyPath("whole")).Terminal, narrow.DataInTerminal);
            Wire(narrow.DataOutTerminal, Write(root, "int64 out", 3, PFTypes.Factory.MakeFixedPointSpecifyWordLength(true, 64, 64)));
            Wire(Constant.Create(diagram, false, PFTypes.Boolean).OutputTerminal, Write(root, "overflow", 4, PFTypes.Boolean));
            return root;
        }

        #endregion

        /// <summary>A call of the add/sub subroutine (x, y, subtract → x±y) that the Re/Im To Polar decomposition inlines.</summary>
        private static Terminal AddSub(DfirRoot root, Terminal x, Terminal y, bool subtract)
        {
            var callee = DfirRoot.Create();
            DataItem.Create(callee, "x", NIType.Unset, 0, DataItemConnectorPaneConfiguration.Control);
            DataItem.Create(callee, "y", NIType.Unset, 1, DataItemConnectorPaneConfiguration.Control);
            DataItem.Create(callee, "subtract", PFTypes.Boolean, 2, DataItemConnectorPaneConfiguration.Control);
            DataItem.Create(callee, "x+-y", NIType.Unset, 3, DataItemConnectorPaneConfiguration.Indicator);
            var call = MethodCall.Create(root.BlockDiagram, callee);
            Wire(x, call.GetTerminalFromCallIndex(0, Direction.Input));
            Wire(y, call.GetTerminalFromCallIndex(1, Direction.Input));
            Wire(Constant.Create(root.BlockDiagram, subtract, PFTypes.Boolean).OutputTerminal, call.GetTerminalFromCallIndex(2, Direction.Input));
            return call.GetTerminalFromCallIndex(3, Direction.Output);
        }

        private static NIType Cluster(params Tuple<NIType, string>[] fields)
        {
            var builder = PFTypes.Factory.DefineCluster();
            foreach (var field in fields)
            {
                builder.DefineField(field.Item1, field.Item2);
            }
            return builder.CreateType();
        }

        /// <summary>A reader of a new control on the connector pane; its terminal is the source.</summary>
        private static Terminal Read(DfirRoot root, string name, int index, NIType type = default(NIType)) =>
            DataAccessor.Create(root.BlockDiagram, DataItem.Create(root, name, type, index, DataItemConnectorPaneConfiguration.Control), Direction.Output).Terminal;

        /// <summary>A writer of a new indicator on the connector pane; its terminal is the sink.</summary>
        private static Terminal Write(DfirRoot root, string name, int index, NIType type = default(NIType)) =>
            DataAccessor.Create(root.BlockDiagram, DataItem.Create(root, name, type, index, DataItemConnectorPaneConfiguration.Indicator), Direction.Input).Terminal;

        private static void Wire(Terminal source, params Terminal[] sinks)
        {
            foreach (var sink in sinks)
            {
                WiringHelpers.WireTogether(source, sink);
            }
        }
    }
}

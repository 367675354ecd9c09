using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Compiler.Transforms;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Dfir
{
    public class VITemplateDecompositionTests
    {
        /// <summary>
        /// Connector index 0 is a control wired into X and index 1 an indicator fed by sin(X). All
        /// types start Unset, and the test expects the decomposition to give them the replaced
        /// node's fixed-point type.
        /// </summary>
        private static DfirRoot SineTemplate()
        {
            var template = DfirRoot.Create();
            var sinCos = SineAndCosinePrimitive.Create(template.BlockDiagram);
            WiringHelpers.WireTogether(TestGraph.Control(template.BlockDiagram, NIType.Unset, 0), sinCos.XTerminal);
            WiringHelpers.WireTogether(sinCos.SinOfXTerminal, TestGraph.Indicator(template.BlockDiagram, NIType.Unset, 1));
            return template;
        }

        /// <summary>
        /// Both sine terminals take the given type and are fed by a 0.5 constant. The indicator
        /// comes back through sink so the test can check which terminal drives it once the node is
        /// replaced.
        /// </summary>
        private static SinePrimitive WiredSine(DfirRoot root, NIType type, out Terminal sink)
        {
            var sine = SinePrimitive.Create(root.BlockDiagram);
            sine.XTerminal.DataType = type;
            sine.SinOfXTerminal.DataType = type;
            WiringHelpers.WireTogether(Constant.Create(root.BlockDiagram, 0.5, type).OutputTerminal, sine.XTerminal);
            sink = TestGraph.Indicator(root.BlockDiagram, type);
            WiringHelpers.WireTogether(sine.SinOfXTerminal, sink);
            return sine;
        }

        /// <summary>
        /// This is a three-frame case structure. Its selector and first tunnel are both fed by the
        /// constant 9, and the test expects both to read 0 once a 16-bit ticks node is decomposed.
        /// </summary>
        private static DfirRoot TimingTemplate()
        {
            var template = DfirRoot.Create();
            var diagram = template.BlockDiagram;
            var choice = CaseStructure.Create(diagram, 3);
            var units = Tunnel.Create(choice, Direction.Input);
            WiringHelpers.WireTogether(Constant.Create(diagram, 9).OutputTerminal, choice.Selector.GetOuterTerminal(0));
            WiringHelpers.WireTogether(Constant.Create(diagram, 9).OutputTerminal, units.GetOuterTerminal(0));
            // Each control gets its own input tunnel. Its data item index is the running count, so
            // the two controls take indices 0 and 1, and "value" takes 2.
            foreach (var name in new[] { "time to wait", "multiple to wait" })
            {
                var item = DataItem.Create(template, name, PFTypes.UInt32, template.DataItems.Count, DataItemConnectorPaneConfiguration.Control);
                WiringHelpers.WireTogether(DataAccessor.Create(diagram, item, Direction.Output).Terminal, Tunnel.Create(choice, Direction.Input).GetOuterTerminal(0));
            }
            DataAccessor.Create(diagram, DataItem.Create(template, "value", PFTypes.UInt32, 2, DataItemConnectorPaneConfiguration.Indicator), Direction.Input);
            return template;
        }

        [Fact]
        public void TimingNodes_OtherThan32BitMilliseconds_CallTheTimingTemplateSetForTheirKindUnitAndSize()
        {
            var templates = new TestTemplates().Add("node_template_TimingPrimitives.gvi", TimingTemplate);
            var root = TestGraph.NewRoot();
            // Of the three nodes, only this ticks, 16-bit wait is expected to leave the diagram.
            // The 32-bit millisecond wait and the loop timer stay in place.
            var wait = WaitNode.Create(root.BlockDiagram, TimingUnit.Ticks, TimingCounterSize.Bits16);
            var kept = WaitNode.Create(root.BlockDiagram, TimingUnit.MilliSeconds, TimingCounterSize.Bits32);
            var loopTimer = LoopTimerNode.Create(root.BlockDiagram, TimingUnit.Ticks, TimingCounterSize.Bits16);

            TestGraph.Run(new NodeDecompositionUsingVITemplate<TimingNodeBase>(new TimingNodeBaseDecomposition(), root.BuildSpec, templates), root);

            Assert.Null(wait.ParentNode);
            Assert.Same(root.BlockDiagram, kept.ParentNode);
            Assert.Same(root.BlockDiagram, loopTimer.ParentNode);
            // Single() holds only because exactly one node was replaced by a call.
            var template = root.BlockDiagram.Nodes.OfType<MethodCall>().Single().Callee;
            var choice = template.BlockDiagram.Nodes.OfType<CaseStructure>().Single();
            Assert.Equal(0, ((Constant)choice.Selector.GetOuterTerminal(0).GetImmediateSourceTerminal().ParentNode).Value);
            Assert.Equal(0, ((Constant)choice.Tunnels.First().GetOuterTerminal(0).GetImmediateSourceTerminal().ParentNode).Value);
            // Only the accessor for "time to wait" survives, so the "multiple to wait" input is
            // dropped for a wait node.
            Assert.Equal(new[] { "time to wait" }, template.BlockDiagram.Nodes.OfType<DataAccessor>().Where(a => a.Terminal.Direction == Direction.Output).Select(a => a.DataItem.Name));
            // The template's constants are all retyped to match the node's 16-bit counter size.
            Assert.All(template.BlockDiagram.Nodes.OfType<Constant>(), c => Assert.Equal(PFTypes.UInt16, c.DataType));
        }

        [Fact]
        public void FixedPointSine_IsReplacedByACallOfItsTemplate_OthersStay_BadSignatureAborts()
        {
            var templates = new TestTemplates().Add("node_template_Sine.gvi", SineTemplate);
            var root = TestGraph.NewRoot();
            // A signed fixed-point type with word length 2 and integer length 14. This is the kind
            // of node the sine template serves.
            var fxp = PFTypes.Factory.MakeSignedFixedPoint(2, 14);
            var fxpSine = WiredSine(root, fxp, out var fxpSink);
            var doubleSine = WiredSine(root, PFTypes.Double, out _);
            var decomposition = new NodeDecompositionUsingVITemplate<SinePrimitive>(new SineDecomposition(), root.BuildSpec, templates);

            TestGraph.Run(decomposition, root);

            Assert.Null(fxpSine.ParentNode);
            Assert.Same(root.BlockDiagram, doubleSine.ParentNode);
            var call = root.BlockDiagram.Nodes.OfType<MethodCall>().Single();
            // The call's input at connector index 0 is still driven by the 0.5 constant that fed
            // the sine.
            Assert.IsType<Constant>(call.GetTerminalFromCallIndex(0, Direction.Input).GetImmediateSourceTerminal().ParentNode);
            Assert.Same(call.GetTerminalFromCallIndex(1, Direction.Output), fxpSink.GetImmediateSourceTerminal());
            var sinCos = call.Callee.BlockDiagram.Nodes.OfType<SineAndCosinePrimitive>().Single();
            Assert.Equal(fxp, sinCos.CosOfXTerminal.DataType);
            // The sine output type is set as an override rather than inferred.
            Assert.True(sinCos.SinOfXTerminal.IsOverridden());

            // The same decomposition object is reused on a new root. An unsigned fixed-point sine
            // has no matching template signature, so the run aborts and the error is attached to
            // that node.
            var unsignedRoot = TestGraph.NewRoot();
            var unsignedSine = WiredSine(unsignedRoot, PFTypes.Factory.MakeUnsignedFixedPoint(2, 14), out _);
            Assert.Throws<TargetCompileAbortedDueToErrorException>(() => TestGraph.Run(decomposition, unsignedRoot));
            Assert.Contains(unsignedSine.GetDfirMessages(), m => m.IsError);
        }
    }
}

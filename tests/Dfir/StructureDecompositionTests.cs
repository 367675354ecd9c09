using System.Linq;
using NationalInstruments.DataTypes;
using NationalInstruments.DataValues;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Compiler.Dfir;
using NationalInstruments.NativeTarget.Compiler.Transforms;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Dfir
{
    public class StructureDecompositionTests
    {
        [Fact]
        public void TimedLoop_BecomesNativeTimedLoop_WithBuiltInsAsPrivateDataFields()
        {
            var root = TestGraph.NewRoot();
            var diagram = root.BlockDiagram;
            // Timed loop built-ins become fields of the native loop's private data, reached
            // through property nodes on the ears.
            var timedLoop = TimedLoop.Create(diagram, "loop A", "1 kHz Clock", "1");
            var period = timedLoop.LeftTimingSourceBorderNode.GetInputTerminalByName(TimingSourceTerminals.Period);
            // A wired period turns into a property write on the left ear's outer side, whose
            // instance comes from a defaults constant.
            WiringHelpers.WireTogether(Constant.Create(diagram, 5L, PFTypes.Int64).OutputTerminal, period);
            var statistics = TimingStatisticsBorderNode.Create(timedLoop);
            var late = statistics.InnerTerminals.First(t => t.Name == TimingStatisticsTerminals.FinishedLate);
            WiringHelpers.WireTogether(late, TestGraph.Indicator(timedLoop.Diagram, PFTypes.Boolean));
            var tunnel = Tunnel.Create(timedLoop, Direction.Output);
            WiringHelpers.WireTogether(Constant.Create(timedLoop.Diagram, 7).OutputTerminal, tunnel.GetInnerTerminal(0, 0));
            var sink = TestGraph.Indicator(diagram, PFTypes.Int32);
            WiringHelpers.WireTogether(tunnel.GetOuterTerminal(0), sink);
            // A call moved into the new loop must be marked to preallocate.
            var inner = MethodCall.Create(timedLoop.Diagram, DfirRoot.Create());

            TestGraph.Run(new TimedLoopDecomposition(), root);

            Assert.Null(timedLoop.ParentNode);
            var loop = diagram.Nodes.OfType<NativeTimedLoop>().Single();
            Assert.Equal("loop A", loop.AlarmName);
            Assert.Equal("1 kHz Clock", loop.DefaultSourceName);
            Assert.Same(loop.Diagram, inner.ParentNode);
            Assert.True(inner.GetShouldPreallocate());

            var leftWrite = (PropertyNode)loop.LeftEar.GetOuterTerminal(0).GetImmediateSourceTerminal().ParentNode;
            Assert.Equal(NativeTimedLoopPrivateData.PeriodFieldName, leftWrite.PropertyItems.Single().Property.Path.MemberNames.Single());
            // The defaults cluster is indexed by field name, so field order does not matter here.
            var defaults = (ICluster)((Constant)leftWrite.InstanceInTerminal.GetImmediateSourceTerminal().ParentNode).Value;
            Assert.Equal("loop A", defaults[defaults.Names.IndexOf(NativeTimedLoopPrivateData.NameFieldName)]);
            Assert.IsType<Constant>(leftWrite.PropertyItems.Single().Terminal.GetImmediateSourceTerminal().ParentNode);

            // Built-ins read inside the loop come from a property read on the left ear's inner
            // terminal.
            var leftRead = loop.Diagram.Nodes.OfType<PropertyNode>().Single(p => p.InstanceInTerminal.GetImmediateSourceTerminal() == loop.LeftEar.GetInnerTerminal(0, 0));
            Assert.Equal(NativeTimedLoopPrivateData.PreviousIterationLateFieldName, leftRead.PropertyItems.Single().Property.Path.MemberNames.Single());

            // The right ear's outer side is read for its error, which passes through one node into
            // an automatic error handler.
            var rightRead = diagram.Nodes.OfType<PropertyNode>().Single(p => p.InstanceInTerminal.GetImmediateSourceTerminal() == loop.RightEar.GetOuterTerminal(0));
            var errorItem = rightRead.PropertyItems.Single();
            Assert.IsType<AutomaticErrorHandlerNode>(errorItem.Terminal.ConnectedTerminal.ParentNode.OutputTerminals.Single().ConnectedTerminal.ParentNode);

            // The old tunnel is replaced by one on the new loop that keeps both its outer sink and
            // its inner constant source.
            var newTunnel = loop.Tunnels.Single();
            Assert.Same(newTunnel.GetOuterTerminal(0), sink.GetImmediateSourceTerminal());
            Assert.IsType<Constant>(newTunnel.GetInnerTerminal(0, 0).GetImmediateSourceTerminal().ParentNode);
        }

        [Fact]
        public void InfiniteWhileLoops_GetAFalseCondition_AtAnyDepth()
        {
            var root = TestGraph.NewRoot();
            var outer = WhileLoop.Create(root.BlockDiagram);
            // This loop is nested inside a frame inside another loop, so the transform has to
            // search nested diagrams.
            var nested = WhileLoop.Create(Frame.Create(outer.Diagram).Diagram);
            var stopped = WhileLoop.Create(root.BlockDiagram);
            // A loop that already has a condition must keep it and leave its terminal unwired.
            var condition = stopped.CreateLoopCondition(LoopConditionType.StopIfTrue);

            TestGraph.Run(new NativeInfiniteWhileLoopDecomposition(), root);

            foreach (var loop in new[] { outer, nested })
            {
                var source = loop.LoopCondition.GetInnerTerminal(0, 0).GetImmediateSourceTerminal();
                // The false constant has to sit inside the loop's own diagram, not in an enclosing
                // one.
                Assert.Equal(false, ((Constant)source.ParentNode).Value);
                Assert.Same(loop.Diagram, source.ParentNode.ParentNode);
            }
            Assert.Same(condition, stopped.LoopCondition);
            Assert.False(condition.GetInnerTerminal(0, 0).IsConnected);
        }

        [Fact]
        public void ToTimeStampOfFixedPoint_BecomesTwoConversionsBundledAndTypeCast()
        {
            var root = TestGraph.NewRoot();
            var diagram = root.BlockDiagram;
            var toTimestamp = ToTimeStampPrimitive.Create(diagram);
            var fxp = PFTypes.Factory.MakeSignedFixedPoint(40, 24);
            toTimestamp.NumberTerminal.DataType = fxp;
            var source = TestGraph.Control(diagram, fxp);
            WiringHelpers.WireTogether(source, toTimestamp.NumberTerminal);
            var sink = TestGraph.Indicator(diagram, PFTypes.Timestamp);
            WiringHelpers.WireTogether(toTimestamp.TimeStampTerminal, sink);

            TestGraph.Run(new TimestampDecomposition(new TestTemplates()), root);

            Assert.Null(toTimestamp.ParentNode);
            var typeCast = (TypeCastPrimitive)sink.GetImmediateSourceTerminal().ParentNode;
            Assert.Equal(PFTypes.Timestamp, typeCast.TypeTerminal.GetImmediateSourceTerminal().DataType);
            var bundle = (BuildClusterNode)typeCast.XTerminal.GetImmediateSourceTerminal().ParentNode;
            var parts = bundle.InputTerminals.Select(t => (ToFixedPointPrimitive)t.GetImmediateSourceTerminal().ParentNode).ToList();
            Assert.Equal(new[] { TimestampDecompositionHelper.FixedPoint64IntegerType, TimestampDecompositionHelper.FixedPoint64UnsignedFractionalType },
                parts.Select(p => p.FixedPointTerminal.DataType));
            // The integer part saturates while the unsigned fractional part does not.
            Assert.Equal(new[] { OverflowMode.Saturate, OverflowMode.NoSat }, parts.Select(p => p.FixedPointTerminal.GetOverflowMode()).ToArray());
            // Both conversions read the same original control.
            Assert.All(parts, p => Assert.Same(source, p.NumberTerminal.GetImmediateSourceTerminal()));
        }
    }
}

using System.Linq;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Compiler.Dfir;
using NationalInstruments.NativeTarget.Compiler.Transforms;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Dfir
{
    public class PrimitiveDecompositionTests
    {
        [Fact]
        public void NativePrimitives_BecomeLegacyPrimitiveChains()
        {
            var root = TestGraph.NewRoot();
            var diagram = root.BlockDiagram;
            var fxp = PFTypes.Factory.MakeSignedFixedPoint(4, 12);

            var toFxp = ToFixedPointPrimitive.Create(diagram);
            toFxp.FixedPointTerminal.DataType = fxp;
            // The constant feeding the conversion must survive decomposition as a Constant on
            // terminal 0 of the new convert node.
            WiringHelpers.WireTogether(Constant.Create(diagram, 1.5).OutputTerminal, toFxp.NumberTerminal);
            var fxpSink = TestGraph.Indicator(diagram, fxp);
            WiringHelpers.WireTogether(toFxp.FixedPointTerminal, fxpSink);

            // Reinterpreting fixed point as Int16 becomes three legacy primitives. The chain is
            // traced backwards from the sink through terminal 0 of each node.
            var reinterpret = ReinterpretNumber.Create(diagram);
            reinterpret.DataInTerminal.DataType = PFTypes.Factory.MakeSignedFixedPoint(10, 10);
            reinterpret.DataOutTerminal.DataType = PFTypes.Int16;
            WiringHelpers.WireTogether(TestGraph.Control(diagram, reinterpret.DataInTerminal.DataType), reinterpret.DataInTerminal);
            var intSink = TestGraph.Indicator(diagram, PFTypes.Int16);
            WiringHelpers.WireTogether(reinterpret.DataOutTerminal, intSink);

            // For an integer-to-integer reinterpret, only the cast's type input is checked: it
            // must be wired from a source of the same type.
            var intToInt = ReinterpretNumber.Create(diagram);
            intToInt.DataInTerminal.DataType = PFTypes.Int32;
            intToInt.DataOutTerminal.DataType = PFTypes.UInt16;
            WiringHelpers.WireTogether(TestGraph.Control(diagram, PFTypes.Int32), intToInt.DataInTerminal);
            var uintSink = TestGraph.Indicator(diagram, PFTypes.UInt16);
            WiringHelpers.WireTogether(intToInt.DataOutTerminal, uintSink);

            TestGraph.Run(new NativePrimitiveDecomposition(), root);

            Assert.Null(toFxp.ParentNode);
            // ToFixedPoint becomes two legacy primitives: resource 5561 converts, then 5563
            // removes the overflow status before the sink.
            var removeOverflow = (LegacyPrimitive)fxpSink.GetImmediateSourceTerminal().ParentNode;
            Assert.Equal(5563, removeOverflow.ResourceId);
            var convert = (LegacyPrimitive)removeOverflow.Terminals[2].GetImmediateSourceTerminal().ParentNode;
            Assert.Equal(5561, convert.ResourceId);
            // The intermediate wire carries overflow status; the wire reaching the sink must not.
            Assert.True(PFTypes.IsOverflowIncluded(convert.Terminals[2].DataType));
            Assert.False(PFTypes.IsOverflowIncluded(fxpSink.GetImmediateSourceTerminal().DataType));
            Assert.IsType<Constant>(convert.Terminals[0].GetImmediateSourceTerminal().ParentNode);

            Assert.Null(reinterpret.ParentNode);
            var last = (LegacyPrimitive)intSink.GetImmediateSourceTerminal().ParentNode;
            var middle = (LegacyPrimitive)last.Terminals[0].GetImmediateSourceTerminal().ParentNode;
            var first = (LegacyPrimitive)middle.Terminals[0].GetImmediateSourceTerminal().ParentNode;
            // The first and last nodes share a resource id, with a different one in the middle.
            Assert.Equal(new[] { 5566, 5567, 5566 }, new[] { first.ResourceId, middle.ResourceId, last.ResourceId });
            Assert.Equal(PFTypes.Int32, first.Terminals[1].DataType);
            Assert.Equal(PFTypes.Factory.MakeFixedPoint(true, 16, 0), middle.Terminals[2].DataType);
            // The chain still starts at the original control, so the control's data accessor must
            // feed the first node.
            Assert.IsType<DataAccessor>(first.Terminals[0].GetImmediateSourceTerminal().ParentNode);

            var toInteger = (LegacyPrimitive)uintSink.GetImmediateSourceTerminal().ParentNode;
            var castTo = (LegacyPrimitive)toInteger.Terminals[0].GetImmediateSourceTerminal().ParentNode;
            Assert.Equal(castTo.Terminals[1].DataType, castTo.Terminals[1].GetImmediateSourceTerminal().DataType);
        }

        [Fact]
        public void ThirtyTwoBitMillisecondTimers_BecomeLegacyPrimitives()
        {
            var root = TestGraph.NewRoot();
            var diagram = root.BlockDiagram;
            // Only 32-bit millisecond timers are replaced; the microsecond wait must stay on the
            // diagram.
            var wait = WaitNode.Create(diagram, TimingUnit.MilliSeconds, TimingCounterSize.Bits32);
            WiringHelpers.WireTogether(Constant.Create(diagram, 10u).OutputTerminal, wait.InputTerminals[0]);
            var sink = TestGraph.Indicator(diagram, PFTypes.UInt32);
            WiringHelpers.WireTogether(wait.OutputTerminals[0], sink);
            var tickCount = TickCountNode.Create(diagram, TimingUnit.MilliSeconds, TimingCounterSize.Bits32);
            var microseconds = WaitNode.Create(diagram, TimingUnit.MicroSeconds, TimingCounterSize.Bits32);

            TestGraph.Run(new TimingNodeDecomposition(), root);

            Assert.Null(wait.ParentNode);
            Assert.Null(tickCount.ParentNode);
            Assert.Same(diagram, microseconds.ParentNode);
            var legacy = diagram.Nodes.OfType<LegacyPrimitive>().ToList();
            // The replacements appear in the order the timers were created, wait first, so index 0
            // is the wait.
            Assert.Equal(new[] { 1302, 1300 }, legacy.Select(p => p.ResourceId));
            Assert.Same(legacy[0].Terminals[1], sink.GetImmediateSourceTerminal());
            Assert.IsType<Constant>(legacy[0].Terminals[0].GetImmediateSourceTerminal().ParentNode);
            // Every terminal of the wait replacement is UInt32, and the node must yield.
            Assert.All(legacy[0].Terminals, t => Assert.Equal(PFTypes.UInt32, t.DataType));
            Assert.True(legacy[0].IsYielding);
        }

        [Fact]
        public void OverriddenArithmeticOutput_GetsAConversionAfterIt()
        {
            var root = TestGraph.NewRoot();
            var diagram = root.BlockDiagram;
            var add = AddPrimitive.Create(diagram);
            add.XTerminal.DataType = PFTypes.Double;
            add.YTerminal.DataType = PFTypes.Double;
            WiringHelpers.WireTogether(Constant.Create(diagram, 1.0).OutputTerminal, add.XTerminal);
            WiringHelpers.WireTogether(Constant.Create(diagram, 2.0).OutputTerminal, add.YTerminal);
            // The override moves onto an inserted conversion; the adder's output goes back to
            // Unknown so its type can be inferred again.
            add.XPlusYTerminal.Override(PFTypes.Int32, OverflowMode.Saturate, QuantizationMode.Truncate);
            var sink = TestGraph.Indicator(diagram, PFTypes.Int32);
            WiringHelpers.WireTogether(add.XPlusYTerminal, sink);
            // This adder has no sink and overrides to the type it already computes, and the
            // transform leaves its override in place.
            var plain = AddPrimitive.Create(diagram);
            plain.XTerminal.DataType = PFTypes.Double;
            plain.XPlusYTerminal.Override(PFTypes.Double, OverflowMode.Saturate, QuantizationMode.Truncate);

            TestGraph.Run(new ConfigurableDataTypeConversionInserterTransform(), root);

            var conversion = (ConversionPrimitive)sink.GetImmediateSourceTerminal().ParentNode;
            Assert.Same(add.XPlusYTerminal, conversion.XTerminal.GetImmediateSourceTerminal());
            Assert.True(conversion.ResultTerminal.IsOverridden());
            Assert.Equal(PFTypes.Int32, conversion.ResultTerminal.DataType);
            Assert.False(add.XPlusYTerminal.IsOverridden());
            Assert.Equal(PFTypes.Unknown, add.XPlusYTerminal.DataType);
            Assert.True(plain.XPlusYTerminal.IsOverridden());
        }
    }
}

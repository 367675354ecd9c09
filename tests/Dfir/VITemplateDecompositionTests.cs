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
        private static DfirRoot SineTemplate()
        {
            var template = DfirRoot.Create();
            var sinCos = SineAndCosinePrimitive.Create(template.BlockDiagram);
            WiringHelpers.WireTogether(TestGraph.Control(template.BlockDiagram, NIType.Unset, 0), sinCos.XTerminal);
            WiringHelpers.WireTogether(sinCos.SinOfXTerminal, TestGraph.Indicator(template.BlockDiagram, NIType.Unset, 1));
            return template;
        }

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

        [Fact]
        public void FixedPointSine_IsReplacedByACallOfItsTemplate_OthersStay_BadSignatureAborts()
        {
            var templates = new TestTemplates().Add("node_template_Sine.gvi", SineTemplate);
            var root = TestGraph.NewRoot();
            var fxp = PFTypes.Factory.MakeSignedFixedPoint(2, 14);
            var fxpSine = WiredSine(root, fxp, out var fxpSink);
            var doubleSine = WiredSine(root, PFTypes.Double, out _);
            var decomposition = new NodeDecompositionUsingVITemplate<SinePrimitive>(new SineDecomposition(), root.BuildSpec, templates);

            TestGraph.Run(decomposition, root);

            Assert.Null(fxpSine.ParentNode);
            Assert.Same(root.BlockDiagram, doubleSine.ParentNode);
            var call = root.BlockDiagram.Nodes.OfType<MethodCall>().Single();
            Assert.IsType<Constant>(call.GetTerminalFromCallIndex(0, Direction.Input).GetImmediateSourceTerminal().ParentNode);
            Assert.Same(call.GetTerminalFromCallIndex(1, Direction.Output), fxpSink.GetImmediateSourceTerminal());
            var sinCos = call.Callee.BlockDiagram.Nodes.OfType<SineAndCosinePrimitive>().Single();
            Assert.Equal(fxp, sinCos.CosOfXTerminal.DataType);
            Assert.True(sinCos.SinOfXTerminal.IsOverridden());

            var unsignedRoot = TestGraph.NewRoot();
            var unsignedSine = WiredSine(unsignedRoot, PFTypes.Factory.MakeUnsignedFixedPoint(2, 14), out _);
            Assert.Throws<TargetCompileAbortedDueToErrorException>(() => TestGraph.Run(decomposition, unsignedRoot));
            Assert.Contains(unsignedSine.GetDfirMessages(), m => m.IsError);
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Compiler.Dfir;
using NativeTargetExample;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Compiler
{
    /// <summary>The decompositions of the compile's transform list, on VIs compiled through the example host.</summary>
    public class DecompositionCompileTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "j2-" + Guid.NewGuid().ToString("N"));

        public DecompositionCompileTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose() => Directory.Delete(_folder, true);

        private CompileResult Compile(string text)
        {
            string path = Path.Combine(_folder, "Test.vi");
            File.WriteAllText(path, text);
            using (var host = CompileCommand.CreateHost())
            {
                return CompileCommand.Compile(host, ViFile.Read(path)).Single();
            }
        }

        /// <summary>The templates the root calls, by template name (without the request number).</summary>
        private static IEnumerable<string> TemplateCalls(DfirRoot root) =>
            root.GetAllNodesIncludingSelf().OfType<MethodCall>().Select(c => c.TargetName.Name.Last.Split('#')[0]).OrderBy(n => n);

        private static IEnumerable<string> SubVINames(CompileResult result) =>
            result.TemplateSubVIs.Select(p => ((SpecAndQName)p.RuntimeEntityIdentity).QualifiedName.Name.ToString());

        /// <summary>
        /// Fixed-point trigonometry and polar conversions become calls of their templates, compiled as sub-VIs (a
        /// template's own Re/Im To Polar through the CORDIC template); on doubles they stay; a signature the template
        /// cannot take (Sine to an unsigned output) fails the compile with an error on the node.
        /// </summary>
        [Fact]
        public void FixedPointMath_CallsTemplates_DoublesStay_BadSignatureFails()
        {
            var result = Compile(
                "control a fxp<s,16,4> 0\ncontrol z cfxp<s,16,4> 1\ncontrol d dbl 2\n" +
                "indicator s fxp<s,16,2> 3\nindicator r fxp<s,16,4> 4\nindicator ds dbl 5\n" +
                "prim sin Sine\nwire a sin.X\noverride sin.SinOfX fxp<s,16,2>\nwire sin.SinOfX s\n" +
                "prim polar ComplexToPolar\nwire z polar.0\nwire polar.R r\n" +
                "prim dsin Sine\nwire d dsin.X\nwire dsin.SinOfX ds\n");

            Assert.True(result.Succeeded, result.Describe());
            Assert.Equal(new[] { "node_template_ComplexToPolar.gvi", "node_template_Sine.gvi" }, TemplateCalls(result.Root));
            Assert.Equal(PFTypes.Double, result.Root.GetAllNodes().OfType<SinePrimitive>().Single().XTerminal.DataType);
            Assert.Contains(SubVINames(result), n => n.Contains("node_template_ComplexToPolar.gvi#") && n.Contains("\\node_template_ReImToPolar.gvi#"));

            var truncated = Compile("control a fxp<s,16,4> 0\nindicator x fxp<s,16,4> 1\nprim p PolarToReOrIm\nwire a p.R p.Theta\n" +
                "override p.X fxp<s,16,4> Saturate Truncate\nwire p.X x\n");
            var multiplies = truncated.Root.GetAllNodes().OfType<MethodCall>().Single().Callee.GetAllNodes().OfType<CompoundArithmeticNode>();
            Assert.All(multiplies, m => Assert.Equal(QuantizationMode.Truncate, m.ResultTerminal.GetQuantizationMode()));

            var unsigned = Compile("control a fxp<s,16,4> 0\nindicator s fxp<u,16,2> 1\nprim sin Sine\nwire a sin.X\noverride sin.SinOfX fxp<u,16,2>\nwire sin.SinOfX s\n");
            Assert.Equal(CompileState.CompileFailed, unsigned.State);
            Assert.Contains(unsigned.Messages, m => m.StartsWith("SinePrimitive") && m.Contains("invalid type signature"));
        }

        /// <summary>
        /// Add Array Elements is decomposed for fixed-point data or an overridden sum, by the template of its rank (the
        /// N-D template sums rows through the 1-D one); Search 1D Array only for complex fixed-point elements.
        /// </summary>
        [Fact]
        public void ArrayNodes_DecomposeByElementTypeAndRank()
        {
            var result = Compile(
                "control v array<fxp<s,16,8>> 0\ncontrol m array<fxp<s,16,8>,2> 1\ncontrol d array<dbl> 2\ncontrol c array<cfxp<s,16,8>> 3\ncontrol e cfxp<s,16,8> 4\nconst from i32 0\n" +
                "indicator o1 fxp<s,16,8> 5\nindicator o2 fxp<s,16,8> 6\nindicator o3 dbl 7\nindicator o4 dbl 8\nindicator o5 i32 9\nindicator o6 i32 10\n" +
                "prim s1 AddArrayElements\nwire v s1.0\nwire s1.1 o1\n" +
                "prim s2 AddArrayElements\nwire m s2.0\nwire s2.1 o2\n" +
                "prim s3 AddArrayElements\nwire d s3.0\nwire s3.1 o3\n" +
                "prim s4 AddArrayElements\nwire d s4.0\noverride s4.Sum dbl\nwire s4.1 o4\n" +
                "prim f1 Search1DArray\nwire c f1.OneDArray\nwire e f1.Element\nwire from f1.StartIndex\nwire f1.IndexOfElement o5\n" +
                "prim f2 Search1DArray\nwire d f2.OneDArray\nwire f2.IndexOfElement o6\n");

            Assert.True(result.Succeeded, result.Describe());
            Assert.Equal(new[] { "node_template_AddArrayElements.gvi", "node_template_AddArrayElements.gvi", "node_template_AddArrayElements_ND.gvi", "node_template_Search_1D_Array_of_CFXP.gvi" },
                TemplateCalls(result.Root));
            Assert.False(result.Root.GetAllNodes().OfType<AddArrayElementsPrimitive>().Single().SumTerminal.IsOverridden());
            Assert.Equal(PFTypes.Double, result.Root.GetAllNodes().OfType<Search1DArrayPrimitive>().Single().OneDArrayTerminal.DataType.GetElementType());
            Assert.Contains(SubVINames(result), n => n.Contains("node_template_AddArrayElements_ND.gvi#") && n.Contains("\\node_template_AddArrayElements.gvi#"));
        }

        /// <summary>
        /// A timestamp to fixed-point becomes a call of the 128-bit narrowing template, fixed-point to a timestamp a type
        /// cast of a bundle; a double to a timestamp stays.
        /// </summary>
        [Fact]
        public void TimestampConversions_WithFixedPoint_AreRebuilt()
        {
            var result = Compile(
                "control f fxp<s,64,40> 0\ncontrol t timestamp 1\ncontrol d dbl 2\nindicator o1 timestamp 3\nindicator o2 fxp<s,48,40> 4\nindicator o3 timestamp 5\n" +
                "prim toStamp ToTimeStamp\nwire f toStamp.Number\nwire toStamp.TimeStamp o1\n" +
                "prim toFxp ToFixedPoint\nwire t toFxp.Number\noverride toFxp.FixedPoint fxp<s,48,40>\nwire toFxp.FixedPoint o2\n" +
                "prim dStamp ToTimeStamp\nwire d dStamp.Number\nwire dStamp.TimeStamp o3\n");

            Assert.True(result.Succeeded, result.Describe());
            Assert.Equal(new[] { "FPGA_Template_ToDfxp64(dfxp128).gvi" }, TemplateCalls(result.Root));
            Assert.Equal(PFTypes.Double, result.Root.GetAllNodes().OfType<ToTimeStampPrimitive>().Single().NumberTerminal.DataType);
            Assert.Equal(2, result.Root.GetAllNodes().OfType<TypeCastPrimitive>().Count());
        }

        /// <summary>
        /// 32-bit millisecond timing nodes become the engine's legacy primitives, other units and sizes calls of the
        /// timing template typed by the counter size; the target rejects a loop timer before any decomposition.
        /// </summary>
        [Fact]
        public void TimingNodes_ByUnitAndCounterSize()
        {
            var result = Compile(
                "control t u16 0\ncontrol m u32 1\nindicator o1 u16 2\nindicator o2 u32 3\n" +
                "prim wait Wait Ticks Bits16\nwire t wait.0\nwire wait.value o1\n" +
                "prim msWait Wait MilliSeconds Bits32\nwire m msWait.0\nwire msWait.value o2\n");

            Assert.True(result.Succeeded, result.Describe());
            Assert.Equal(new[] { "node_template_TimingPrimitives.gvi" }, TemplateCalls(result.Root));
            Assert.Equal(PFTypes.UInt16, result.Root.GetAllNodes().OfType<MethodCall>().Single().OutputTerminals.Single().DataType);
            Assert.Equal(1302, result.Root.GetAllNodes().OfType<LegacyPrimitive>().Single().ResourceId);
            Assert.Empty(result.Root.GetAllNodes().OfType<TimingNodeBase>());

            var loopTimer = Compile("control m u32 0\nindicator o u32 1\nprim timer LoopTimer MilliSeconds Bits32\nwire m timer.0\nwire timer.value o\n");
            Assert.Equal(CompileState.CompileFailed, loopTimer.State);
            Assert.Contains(loopTimer.Messages, m => m.StartsWith("LoopTimerNode") && m.Contains("UnsupportedNode"));
        }

        /// <summary>A timed loop compiles as the target's timed loop, its wired period written into the left ear's private data.</summary>
        [Fact]
        public void TimedLoop_CompilesAsNativeTimedLoop()
        {
            var result = Compile("const period i64 5\ntimedloop timed\nend\nwire period timed.Period\n");

            Assert.True(result.Succeeded, result.Describe());
            var loop = result.Root.GetAllNodes().OfType<NativeTimedLoop>().Single();
            Assert.Empty(result.Root.GetAllNodes().OfType<TimedLoop>());
            var write = (PropertyNode)loop.LeftEar.GetOuterTerminal(0).GetImmediateSourceTerminal().ParentNode;
            Assert.Equal(NativeTimedLoopPrivateData.PeriodFieldName, write.PropertyItems.Single().Property.Path.MemberNames.Single());
            Assert.Contains("\"t\":\"tl\"", result.SerializedDfir);
        }
    }
}

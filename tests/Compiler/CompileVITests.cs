using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Compiler;
using NativeTargetExample;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Compiler
{
    /// <summary>Compiling VIs given in the start's VI files through the plug-in as the host composes it.</summary>
    public class CompileVITests : IDisposable
    {
        private const string Scale =
            "control x dbl 0\n" +
            "control gain fxp<s,16,8> 1\n" +
            "indicator y dbl 2\n" +
            "const offset dbl 0.5\n" +
            "prim times Multiply\n" +
            "prim plus Add\n" +
            "wire x times.X\n" +
            "wire gain times.Y\n" +
            "wire times.2 plus.X\n" +
            "wire offset plus.Y\n" +
            "wire plus.XPlusY y\n";

        private readonly string _folder = Path.Combine(Path.GetTempPath(), "j1-" + Guid.NewGuid().ToString("N"));
        private readonly PluginHost _host = new PluginHost(typeof(NativeTargetCompiler).Assembly);

        public CompileVITests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            _host.Dispose();
            Directory.Delete(_folder, true);
        }

        private ViFile Write(string name, string text)
        {
            File.WriteAllText(Path.Combine(_folder, name), text);
            return ViFile.Read(Path.Combine(_folder, name));
        }

        /// <summary>The engine's flattened VI: its DFIR, and the data of each value it fetched.</summary>
        private static string ReadFlattenedVI(byte[] flattened, out List<byte[]> values)
        {
            using (var reader = new BinaryReader(new MemoryStream(flattened), Encoding.UTF8))
            {
                Assert.Equal("NCGVI", reader.ReadString());
                var json = reader.ReadString();
                reader.ReadString();
                values = Enumerable.Range(0, reader.ReadInt32()).Select(_ =>
                {
                    reader.ReadInt32();
                    reader.ReadString();
                    return reader.ReadBytes(reader.ReadInt32());
                }).ToList();
                return json;
            }
        }

        [Fact]
        public void Compile_VICallingAnother_CompilesTheCalleeFirstThroughTheHostsComposition()
        {
            Write("Scale.vi", Scale);
            var main = Write("Main.vi",
                "control in dbl 0\n" +
                "indicator out dbl 1\n" +
                "const two fxp<s,16,8> 2\n" +
                "call scale Scale.vi\n" +
                "wire in scale.x\n" +
                "wire two scale.gain\n" +
                "wire scale.y out\n");

            var results = CompileCommand.Compile(_host, main);

            Assert.IsType<NativeVICompileHandler>(_host.Compiler.GetHandler(DfirRootRuntimeType.FunctionType));
            Assert.Equal(new[] { "Scale.gvi", "Main.gvi" }, results.Select(r => r.Vi.Name));
            Assert.All(results, r => Assert.True(r.Succeeded, r.Describe()));
            Assert.All(results, r => Assert.IsType<NativeVIBuiltPackage>(r.Package));

            // The caller read the callee's connector pane through its signature dependency.
            var calleeSignature = (NativeCompileSignature)results[0].Signature;
            var callerEntry = _host.Compiler.Cache.DependenciesCache[results[1].Root.SpecAndQName];
            Assert.Contains(callerEntry.SignatureDependencies, d => d.SpecAndQName.QualifiedName.Equals(main.Callees.Single().QualifiedName) && Equals(d.CompileSignature, calleeSignature));
            var json = results[1].SerializedDfir;
            Assert.Contains("\"t\":\"subvi\",\"S\":\"\",\"name\":\"Application::Scale.gvi\"", json);
            Assert.Contains("\"CF\":" + calleeSignature.ConnectorPaneSettings.Value, json);

            // The engine kept each value it fetched: the callee's offset constant among them.
            ReadFlattenedVI(((NativeVIBuiltPackage)results[0].Package).BuiltVI.RawBytes(), out var values);
            Assert.Contains(values, v => v.Length == 8 && BitConverter.ToDouble(v, 0) == 0.5);
        }

        /// <summary>Each target check sets its error on what it rejects, and a VI with errors gets no package.</summary>
        [Fact]
        public void TargetChecks_SetTheirErrors_AndTheVIGetsNoPackage()
        {
            var result = CompileCommand.Compile(_host, Write("Bad.vi",
                "control fine dbl 0\n" +
                "inout panel dbl\n" +
                "control history dbl buffer=2147483647\n" +
                "control matrix array<array<i32>>\n" +
                "const big ext 1.5\n" +
                "prim timer LoopTimer MilliSeconds Bits32\n")).Single();

            string Error(object element) => string.Join(",", element.GetDfirMessages().Where(m => m.IsError).Select(m => m.Descriptor.ToString()));
            var items = result.Root.DataItems.ToDictionary(i => i.Name);
            Assert.Equal("NativeTargetErrors:InputOutputUnsupported", Error(result.Root));
            Assert.Equal("NativeTargetErrors:HistoryBufferTooLarge", Error(items["history"]));
            Assert.Equal("TargetRestrictionErrors:UnsupportedTypeDataItemOnTarget", Error(items["matrix"]));
            Assert.Equal("", Error(items["fine"]));
            Assert.Equal("TargetRestrictionErrors:UnsupportedTypeConstantOnTarget", Error(result.Root.BlockDiagram.Nodes.OfType<Constant>().Single()));
            Assert.Equal("TargetRestrictionErrors:UnsupportedNode", Error(result.Root.BlockDiagram.Nodes.OfType<LoopTimerNode>().Single()));
            Assert.False(result.Succeeded);
            Assert.Null(result.Package);
            Assert.Null(result.Signature);
        }

        /// <summary>The build spec's SkipTransforms symbol leaves the named transforms out of the compile.</summary>
        [Fact]
        public void SkipTransforms_LeavesTheNamedTransformOut()
        {
            var vi = Write("Feedback.vi", "control x i32 0\nindicator y i32 1\nfeedback f\nwire x f.in\nwire f.out y\n");

            var initialized = CompileCommand.Compile(_host, vi).Single();
            Assert.Single(initialized.Root.GetAllNodes().OfType<Constant>());

            using (var other = new PluginHost(typeof(NativeTargetCompiler).Assembly))
            {
                var skipped = CompileCommand.Compile(other, vi, "RemoveUnwiredOutputDataAccessors;WireFeedbackNodeInitializer").Single();
                Assert.Empty(skipped.Root.GetAllNodes().OfType<Constant>());
                Assert.True(skipped.Succeeded, skipped.Describe());
                Assert.DoesNotContain("\"t\":\"constant\"", skipped.SerializedDfir);
            }
        }

        /// <summary>
        /// The signature's connector pane settings and parameter flags are what the engine computed: a non-reentrant VI is
        /// not a function, indicators are outputs; the checksum follows the values handed to the engine.
        /// </summary>
        [Fact]
        public void Signature_TakesTheEnginesConnectorPaneAndFlags()
        {
            var plain = (NativeCompileSignature)CompileCommand.Compile(_host, Write("Scale.vi", Scale)).Single().Signature;
            Assert.Equal(new ConnectorPaneSettings(0x200), plain.ConnectorPaneSettings);
            Assert.True(plain.ConnectorPaneSettings.NonFunction);
            Assert.Equal(new uint[] { 0, 0, 0x100 }, plain.GetParameterSettings().Take(3));
            Assert.Equal(NativeCompilerLibrary.MaxConnecterPaneTerminals, plain.GetParameterSettings().Length);
            Assert.Equal(new[] { "x", "gain", "y" }, plain.Parameters.Select(p => p.UserVisibleName));

            using (var other = new PluginHost(typeof(NativeTargetCompiler).Assembly))
            {
                var reentrant = (NativeCompileSignature)CompileCommand.Compile(other,
                    Write("Scale.vi", "reentrancy PooledReentrant\n" + Scale.Replace("0.5", "0.75"))).Single().Signature;
                Assert.Equal(new ConnectorPaneSettings(0), reentrant.ConnectorPaneSettings);
                Assert.Equal(Reentrancy.PooledReentrant, reentrant.Reentrancy);
                Assert.NotEqual(plain.ConnectorPaneChecksum, reentrant.ConnectorPaneChecksum);
            }
        }
    }
}

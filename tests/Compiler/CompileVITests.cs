using System;
using System.IO;
using System.Linq;
using System.Text;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.Dfir.Transforms;
using NationalInstruments.NativeTarget.Compiler;
using NativeTargetExample;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Compiler
{
    /// <summary>J1: compiling VIs given in the start's VI files.</summary>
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

        public CompileVITests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose() => Directory.Delete(_folder, true);

        private ViFile Write(string name, string text)
        {
            File.WriteAllText(Path.Combine(_folder, name), text);
            return ViFile.Read(Path.Combine(_folder, name));
        }

        /// <summary>
        /// The compile library hands the engine the serialized DFIR and a value callback: the flattened VI keeps the JSON
        /// and each value, the checksum follows the values, and the settings follow the connector pane (indicators are
        /// outputs) and the reentrancy (a non-reentrant VI is not a function).
        /// </summary>
        [Fact]
        public void NativeCompile_KeepsDfirAndValues_FlagsFollowTheConnectorPane()
        {
            var first = CompileThroughLibrary(Write("Scale.vi", Scale), out uint pane, out int checksum, out uint[] parameters);
            Assert.Equal(0x200u, pane);
            Assert.Equal(new uint[] { 0, 0, 0x100 }, parameters.Take(3));

            var reentrant = CompileThroughLibrary(Write("Scale.vi", "reentrancy PooledReentrant\n" + Scale.Replace("0.5", "0.75")), out uint reentrantPane, out int otherChecksum, out _);
            Assert.Equal(0u, reentrantPane);
            Assert.NotEqual(checksum, otherChecksum);

            using (var reader = new BinaryReader(new MemoryStream(first), Encoding.UTF8))
            {
                Assert.Equal("NCGVI", reader.ReadString());
                Assert.Contains("\"name\":\"Application::Scale.gvi\"", reader.ReadString());
                Assert.Equal(string.Empty, reader.ReadString());
                // Three data items' defaults and the constant, each as its type's flat data.
                Assert.Equal(4, reader.ReadInt32());
                var values = Enumerable.Range(0, 4).Select(_ => new { Id = reader.ReadInt32(), Type = reader.ReadString(), Data = reader.ReadBytes(reader.ReadInt32()) }).ToList();
                Assert.Equal(new[] { 0, 1, 2, 3 }, values.Select(v => v.Id));
                Assert.Equal(0.5, BitConverter.ToDouble(values[3].Data, 0));
            }
        }

        private static byte[] CompileThroughLibrary(ViFile vi, out uint pane, out int checksum, out uint[] parameters)
        {
            var root = vi.BuildDfir(new SpecAndQName(new BuildSpec(null, "app", null, null, vi.QualifiedName), vi.QualifiedName));
            new TransformSemanticAnalysisPerformingTransform(false, "types").ExecuteAsync(root, new CompileCancellationToken()).GetAwaiter().GetResult();
            using (var serializer = new JSONSerializer(new QualifiedName("Desktop")))
            {
                serializer.SerializeAsync(root, null, null).GetAwaiter().GetResult();
                NativeCompilerLibrary.Instance.Compile(serializer.JsonString, serializer.MarshalValue, root.Reentrancy, null,
                    out var flattened, out pane, out checksum, out parameters);
                return flattened.RawBytes();
            }
        }
    }
}

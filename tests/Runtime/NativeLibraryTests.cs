using System;
using System.Linq;
using System.Text;
using NationalInstruments.DataTypes;
using NationalInstruments.DataValues;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.NativeTarget.Runtime.Engine;
using NationalInstruments.Restricted.NativeTarget.Runtime;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Runtime
{
    /// <summary>The plug-in's engine libraries, bound to the runtime engine by export name.</summary>
    public class NativeLibraryTests
    {
        [Fact]
        public void Libraries_BindEveryExport_AndReadTheCompilerApiVersion()
        {
            // Building either instance binds all of its exports; a missing or mismatched one throws here.
            Assert.Equal(NativeEngine.CompilerApiVersion, NativeCompilerLibrary.Instance.CompilerApiVersion);
            Assert.NotNull(NativeExecutionLibrary.Instance);
        }

        [Fact]
        public void LVContext_IsAllocatedAndDisposedInTheEngine()
        {
            var library = NativeExecutionLibrary.Instance;
            var context = library.AllocateLVContext("project");
            Assert.Equal(0, library.CheckHostAndCleanupSharedResources(context));

            library.DisposeLVContext(context);
            // The dispose is queued on the engine's thread; a call waited for behind it sees it done.
            NativeCompilerLibrary.Instance.Invoke(() => { });
            Assert.Equal(-1, library.CheckHostAndCleanupSharedResources(context));
        }

        [Fact]
        public void OpenedVI_ReportsItsErrorMessage_AndRecordsItsPanel()
        {
            var library = NativeExecutionLibrary.Instance;
            var context = library.AllocateLVContext("panel");
            var built = new ManagedFlattenedObjectBuffer(new Utf8StringBuilder().Append("compiled"));
            var vi = library.OpenVirtualInstrument(built.AllocateNativeFlattenedObjectBuffer(library), "Main.vi", context);
            Assert.NotEqual(VIReference.Zero, vi);
            Assert.Equal(string.Empty, library.GetErrorMessage(vi));

            string recorded = null;
            var marshal = new NationalInstruments.NativeTarget.Runtime.Marshaling.NativeMarshal(library, JsonTypeSerialization.Default, context);
            var host = new NationalInstruments.Composition.CompositionHost();
            var started = library.StartPanelRecording(host, vi, "panel.log", new Core.PrecisionDateTime(5, 1UL << 63),
                new[] { "c1" }, new[] { "Control 1" },
                (name, length) => recorded = Utf8Marshaler.NativeToString(name, length), marshal);
            Assert.Equal(MgErr.NoError, started);
            Assert.Equal(new byte[] { 5, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0, 0x80 }, NativeEngine.Instance.FindRecording(vi).Timestamp);

            library.StopPanelRecording(vi);
            Assert.Equal("panel.log", recorded);
        }

        [Fact]
        public void FlattenTdrData_GivesTheEngineFlatFormOfAValue_WhichReadsBack()
        {
            var library = NativeExecutionLibrary.Instance;
            var clusterType = PFTypes.Factory.DefineCluster()
                .DefineField(PFTypes.Int32, "a").DefineField(PFTypes.String, "s").DefineField(PFTypes.Double.MakeArray(1), "d").CreateType();
            var marshal = new NationalInstruments.NativeTarget.Runtime.Marshaling.NativeMarshal(library, JsonTypeSerialization.Default);
            var value = new DynamicCluster(new[] { "a", "s", "d" }, new object[] { 7, "hi", new[] { 1.5, 2.5 } });
            using (var type = NativeDataType.FromNIType(clusterType, JsonTypeSerialization.Default, library))
            {
                var data = marshal.WriteIntoNativeHandle(type, value);
                byte[] flat = library.FlattenTdrData(type, data);

                var expected = BitConverter.GetBytes(7).Concat(BitConverter.GetBytes(2)).Concat(Encoding.UTF8.GetBytes("hi"))
                    .Concat(BitConverter.GetBytes(2)).Concat(BitConverter.GetBytes(1.5)).Concat(BitConverter.GetBytes(2.5));
                Assert.Equal(expected, flat);
                using (var copy = NativeDataBuffer.CreateNativeDataBuffer(marshal, data, type))
                {
                    library.FreeTdrDataBuffer(type, data);
                    var read = (ICluster)copy.GetManagedValue();
                    Assert.Equal(new object[] { 7, "hi" }, new[] { read[0], read[1] });
                    Assert.Equal(new[] { 1.5, 2.5 }, read[2]);
                }
            }
        }
    }
}

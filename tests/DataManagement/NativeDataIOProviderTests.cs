using System;
using System.IO;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.DataManagement.IO;
using NationalInstruments.DataTypes;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.DataManagement
{
    /// <summary>Data files through the data IO provider, composed as the host composes it.</summary>
    public sealed class NativeDataIOProviderTests : IDisposable
    {
        private readonly CompositionHost _host = new CompositionHost(typeof(NativeDataIOProvider).Assembly);
        private readonly string _directory = Path.Combine(Path.GetTempPath(), "b7d-" + Guid.NewGuid().ToString("N"));

        public NativeDataIOProviderTests()
        {
            Directory.CreateDirectory(_directory);
        }

        public void Dispose()
        {
            _host.Dispose();
            Directory.Delete(_directory, true);
        }

        private IDataIOProvider Provider =>
            _host.GetExports<IDataIOProvider>().Single(e => (string)e.Metadata["Typeset"] == "LVTDMS").Value;

        [Fact]
        public void WrittenData_IsReadBackByALaterSession_FromTheFile()
        {
            string path = Path.Combine(_directory, "run.dat");
            var writer = Provider.NewSession(path, FileOpenMode.Create, null);
            Provider.WriteData(writer, "run", "voltage", PFTypes.Double.MakeArray(1), new[] { 1.0, 2.0, 3.0 });
            Provider.RecordData(writer, "run", "voltage", PFTypes.Double.MakeArray(1), new[] { 4.0 }, false);
            Provider.SetProperties(writer, "run", "voltage", new[] { "unit" }, new object[] { "V" });
            ((IDisposable)writer).Dispose();

            var reader = Provider.NewSession(path, FileOpenMode.OpenReadOnly, null);
            Assert.Equal(new[] { 2.0, 3.0 }, Provider.ReadData(reader, "run", "voltage", null, 1, 2, out bool endOfFile));
            Assert.False(endOfFile);
            Assert.Equal(new[] { 3.0, 4.0 }, Provider.ReadData(reader, "run", "voltage", PFTypes.Double.MakeArray(1), 2, -1, out endOfFile));
            Assert.True(endOfFile);
            Assert.Equal(PFTypes.Double.MakeArray(1), Provider.GetDataType(reader, "run", "voltage"));
            Provider.GetProperties(reader, "run", "voltage", null, out var names, out var values);
            Assert.Equal(new[] { "unit" }, names);
            Assert.Equal(new object[] { "V" }, values);
            Assert.Equal(new[] { "run" }, Provider.GetGroups(reader));
            ((IDisposable)reader).Dispose();
        }

        [Fact]
        public void EngineErrors_BecomeTheExceptionsThePluginMapsThemTo()
        {
            Assert.Throws<FileNotFoundException>(() => Provider.NewSession(Path.Combine(_directory, "missing.dat"), FileOpenMode.Open, null));

            string empty = Path.Combine(_directory, "empty.dat");
            File.WriteAllText(empty, string.Empty);
            Provider.DeleteData(empty, "run", null);

            string streamed = Path.Combine(_directory, "streamed.dat");
            File.WriteAllText(streamed, "NTDATA 1 streamed\ngroup run\n");
            Assert.Throws<NotSupportedException>(() => Provider.DeleteData(streamed, "run", null));
        }
    }
}

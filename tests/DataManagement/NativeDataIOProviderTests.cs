using System;
using System.IO;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DataManagement.IO;
using NationalInstruments.DataTypes;
using NationalInstruments.NativeTarget.Runtime;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.DataManagement
{
    /// <summary>Data files through the data IO provider, composed as the host composes it.</summary>
    public sealed class NativeDataIOProviderTests : IDisposable
    {
        private static readonly NIType Doubles = PFTypes.Double.MakeArray(1);
        /// <summary>
        /// Exactly one provider export has Typeset "LVTDMS", and Single fails otherwise.
        /// </summary>
        private readonly CompositionHost _host = new CompositionHost(typeof(NativeDataIOProvider).Assembly);
        /// <summary>
        /// One directory per test instance, removed with its files in Dispose after the host.
        /// </summary>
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
            // False appends, giving 1, 2, 3, 4. True would start the data afresh.
            Provider.RecordData(writer, "run", "voltage", PFTypes.Double.MakeArray(1), new[] { 4.0 }, false);
            Provider.SetProperties(writer, "run", "voltage", new[] { "unit" }, new object[] { "V" });
            ((IDisposable)writer).Dispose();

            var reader = Provider.NewSession(path, FileOpenMode.OpenReadOnly, null);
            // Offset 1, count 2 gives 2 and 3. A null type reads in the stored type.
            Assert.Equal(new[] { 2.0, 3.0 }, Provider.ReadData(reader, "run", "voltage", null, 1, 2, out bool endOfFile));
            Assert.False(endOfFile);
            // A count of -1 reads to the end, which sets endOfFile.
            Assert.Equal(new[] { 3.0, 4.0 }, Provider.ReadData(reader, "run", "voltage", PFTypes.Double.MakeArray(1), 2, -1, out endOfFile));
            Assert.True(endOfFile);
            Assert.Equal(PFTypes.Double.MakeArray(1), Provider.GetDataType(reader, "run", "voltage"));
            Provider.GetProperties(reader, "run", "voltage", null, out var names, out var values);
            Assert.Equal(new[] { "unit" }, names);
            Assert.Equal(new object[] { "V" }, values);
            Assert.Equal(new[] { "run" }, Provider.GetGroups(reader));
            ((IDisposable)reader).Dispose();
        }

        private string PathOf(string name) => Path.Combine(_directory, name);

        /// <summary>Runs <paramref name="step"/> in a session of its own, closed afterwards.</summary>
        private void InSession(string path, FileOpenMode mode, Action<IDataIOProvider, IDataIOSession> step)
        {
            var session = Provider.NewSession(path, mode, null);
            try
            {
                step(Provider, session);
            }
            finally
            {
                ((IDisposable)session).Dispose();
            }
        }

        private static int ErrorOf(Action action) => Assert.Throws<NIErrorException>(action).ErrorCode;

        [Fact]
        public void RecordData_AppendAddsValuesAndKeepsProperties_NewStartsAfresh()
        {
            string path = PathOf("record.dat");
            InSession(path, FileOpenMode.Create, (p, s) =>
            {
                p.RecordData(s, "g", "v", Doubles, new[] { 1.0, 2.0 }, true);
                p.SetProperties(s, "g", "v", new[] { "unit" }, new object[] { "V" });
                // A scalar double appends to the double array.
                p.RecordData(s, "g", "v", PFTypes.Double, 3.0, false);
                // A different element type is refused and leaves the stored 1, 2, 3 as they were.
                Assert.Equal((int)MgErr.DataIOTypeMismatch, ErrorOf(() => p.RecordData(s, "g", "v", PFTypes.Int32, 4, false)));
            });
            InSession(path, FileOpenMode.Open, (p, s) =>
            {
                // Reading past the end pads with zero and reports the end of the data.
                Assert.Equal(new[] { 2.0, 3.0, 0.0 }, p.ReadData(s, "g", "v", null, 1, 3, out bool endOfData));
                Assert.True(endOfData);
                p.GetProperties(s, "g", "v", null, out var names, out _);
                Assert.Equal(new[] { "unit" }, names);

                // WriteData keeps the properties, while a fresh RecordData below drops them.
                p.WriteData(s, "g", "v", Doubles, new[] { 5.0 });
                p.GetProperties(s, "g", "v", null, out names, out _);
                Assert.Equal(new[] { "unit" }, names);

                p.RecordData(s, "g", "v", Doubles, new[] { 9.0, 8.0 }, true);
                Assert.Equal(new[] { 9.0, 8.0 }, p.ReadData(s, "g", "v", null, 0, -1, out _));
                p.GetProperties(s, "g", "v", null, out names, out _);
                Assert.Empty(names);
            });
        }

        [Fact]
        public void Properties_OfFileGroupAndData_KeepTheirTypes_AndAreFoundByName()
        {
            string path = PathOf("props.dat");
            InSession(path, FileOpenMode.Create, (p, s) =>
            {
                p.WriteData(s, "g", "v", PFTypes.Int32, 1);
                // A null group and data name address the file's properties, and a null data name
                // the group's.
                p.SetProperties(s, null, null, new[] { "author" }, new object[] { "me" });
                p.SetProperties(s, "g", null, new[] { "rate", "on" }, new object[] { 2.5, true });
                p.SetProperties(s, "g", "v", new[] { "n", "unit" }, new object[] { 3, "V" });
                // Setting "n" again replaces 3 with 4L, and the long type is kept.
                p.SetProperties(s, "g", "v", new[] { "n" }, new object[] { 4L });
            });
            InSession(path, FileOpenMode.OpenReadOnly, (p, s) =>
            {
                p.GetProperties(s, null, null, null, out var names, out var values);
                Assert.Equal(new object[] { "me" }, values);
                // Names come back in stored order, not request order. Names not found are left
                // out.
                p.GetProperties(s, "g", null, new[] { "on", "rate" }, out names, out values);
                Assert.Equal(new[] { "rate", "on" }, names);
                Assert.Equal(new object[] { 2.5, true }, values);
                p.GetProperties(s, "g", "v", new[] { "n", "missing" }, out names, out values);
                Assert.Equal(new[] { "n" }, names);
                Assert.Equal(new object[] { 4L }, values);
            });
        }

        [Fact]
        public void Listing_NamesGroupsDataAndChannels_InTheOrderWritten_WithTheirSizes()
        {
            string path = PathOf("list.dat");
            InSession(path, FileOpenMode.Create, (p, s) =>
            {
                Assert.Empty(p.GetGroups(s));
                p.WriteData(s, "b", "x", Doubles, new[] { 1.0, 2.0, 3.0 });
                p.WriteData(s, "b", "names", PFTypes.String.MakeArray(1), new[] { "one", "two" });
                p.WriteData(s, "a", "y", PFTypes.Boolean, true);
            });
            InSession(path, FileOpenMode.OpenReadOnly, (p, s) =>
            {
                // Groups come back in the order written, not sorted.
                Assert.Equal(new[] { "b", "a" }, p.GetGroups(s));
                Assert.Equal(new[] { "x", "names" }, p.GetDataItems(s, "b"));
                Assert.Equal(new[] { "x", "names" }, p.GetChannels(s, "b"));
                // Passing a data name narrows the channels to that one.
                Assert.Equal(new[] { "names" }, p.GetChannels(s, "b", "names"));
                Assert.Equal(3, p.GetDimensionSize(s, "b", "x"));
                Assert.Equal(2, p.GetDimensionSize(s, "b", null));
                Assert.Equal(PFTypes.String.MakeArray(1), p.GetDataType(s, "b", "names"));
                Assert.Equal(new[] { "two" }, p.ReadData(s, "b", "names", null, 1, -1, out _));
                Assert.Equal(true, p.ReadData(s, "a", "y", PFTypes.Boolean, 0, 1, out _));
            });
        }

        [Fact]
        public void RenameAndDelete_ChangeWhatALaterSessionFinds()
        {
            string path = PathOf("names.dat");
            InSession(path, FileOpenMode.Create, (p, s) =>
            {
                p.WriteData(s, "g", "v", PFTypes.Double, 1.0);
                p.WriteData(s, "g", "w", PFTypes.Double, 2.0);
                p.WriteData(s, "h", "w", PFTypes.Double, 3.0);
                p.WriteData(s, "k", "z", PFTypes.Double, 4.0);
                p.RenameData(s, "g", "v", "volts");
                p.RenameGroup(s, "k", "kept");
                // Renaming onto an existing name is refused. After the rename above, "v" no longer
                // exists, so it is not found.
                Assert.Equal((int)MgErr.DataIONameInUse, ErrorOf(() => p.RenameData(s, "g", "volts", "w")));
                Assert.Equal((int)MgErr.DataIONameInUse, ErrorOf(() => p.RenameGroup(s, "g", "h")));
                Assert.Equal((int)MgErr.DataIONotFound, ErrorOf(() => p.RenameData(s, "g", "v", "x")));
            });
            // Deletes by path, without a session. A null group removes "w" from every group, so
            // "w" is already gone from "g" below.
            Provider.DeleteChannel(path, null, "w");
            Provider.DeleteData(path, "h", null);
            Assert.Equal((int)MgErr.DataIONotFound, ErrorOf(() => Provider.DeleteData(path, "g", "w")));
            InSession(path, FileOpenMode.OpenReadOnly, (p, s) =>
            {
                Assert.Equal(new[] { "g", "kept" }, p.GetGroups(s));
                Assert.Equal(new[] { "volts" }, p.GetDataItems(s, "g"));
                Assert.Equal(1.0, p.ReadData(s, "g", "volts", PFTypes.Double, 0, 1, out _));
            });
        }

        /// <summary>The engine's errors, for each open mode and for deleting, become the exceptions the plug-in maps them to.</summary>
        [Fact]
        public void OpenModesAndDeletes_EngineErrors_BecomeTheExceptionsThePluginMapsThemTo()
        {
            // Open and Replace both need the file to exist.
            Assert.Throws<FileNotFoundException>(() => Provider.NewSession(PathOf("missing.dat"), FileOpenMode.Open, null));
            string path = PathOf("modes.dat");
            InSession(path, FileOpenMode.OpenOrCreate, (p, s) => p.WriteData(s, "g", "v", PFTypes.Double, 1.0));
            // Create refuses an existing file.
            Assert.Equal((int)MgErr.DataIOFileExists, ErrorOf(() => Provider.NewSession(path, FileOpenMode.Create, null)));
            Assert.Throws<FileNotFoundException>(() => Provider.NewSession(PathOf("missing.dat"), FileOpenMode.Replace, null));
            InSession(path, FileOpenMode.OpenReadOnly, (p, s) =>
            {
                Assert.Equal((int)MgErr.DataIOFileReadOnly, ErrorOf(() => p.WriteData(s, "g", "v", PFTypes.Double, 2.0)));
                Assert.Equal((int)MgErr.DataIONotFound, ErrorOf(() => p.ReadData(s, "g", "missing", null, 0, -1, out _)));
            });
            // CreateOrReplace leaves the file with no groups.
            InSession(path, FileOpenMode.CreateOrReplace, (p, s) => Assert.Empty(p.GetGroups(s)));

            string other = PathOf("other.txt");
            File.WriteAllText(other, "not a data file\n");
            // A file without the data header is refused as an access error.
            Assert.Throws<UnauthorizedAccessException>(() => Provider.NewSession(other, FileOpenMode.Open, null));

            // Deleting from an empty file deletes nothing and is no error; a streamed file refuses deletes.
            string empty = PathOf("empty.dat");
            File.WriteAllText(empty, string.Empty);
            Provider.DeleteData(empty, "run", null);
            string streamed = PathOf("streamed.dat");
            File.WriteAllText(streamed, "NTDATA 1 streamed\ngroup run\n");
            Assert.Throws<NotSupportedException>(() => Provider.DeleteData(streamed, "run", null));
        }
    }
}

using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using NationalInstruments.Composition;
using NationalInstruments.NativeTarget.Compiler;
using NativeTargetExample;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Execution
{
    /// <summary>A run's front panel recorded into a log, and the panel info of a deployed VI.</summary>
    public class RecordingTests : IDisposable
    {
        /// <summary>
        /// xUnit creates a new instance for each test, so each test gets its own folder and host.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "j9-" + Guid.NewGuid().ToString("N"));
        private readonly PluginHost _host = new PluginHost(typeof(NativeCompileSignature).Assembly);

        public RecordingTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            _host.Dispose();
            Directory.Delete(_folder, true);
        }

        /// <summary>
        /// Writes the VI text, reads it back and compiles and deploys it with the log in the same
        /// folder; a failed deploy fails the test.
        /// </summary>
        private RunSession Deploy(string text)
        {
            File.WriteAllText(Path.Combine(_folder, "Panel.vi"), text);
            var vi = ViFile.Read(Path.Combine(_folder, "Panel.vi"));
            var session = new RunSession(_host, new[] { vi }, new StringWriter()) { LogPath = Path.Combine(_folder, "run.log") };
            Assert.True(session.CompileAndDeploy(vi));
            return session;
        }

        [Fact]
        public void Recording_LogsTheValuesTheRunPasses_AndCompletesBeforeStopReturns()
        {
            // Control level is wired to indicator shown, and the string constant "ok" to indicator
            // note.
            var session = Deploy("control level i32 0\nindicator shown i32 1\nindicator note string 2\nconst text string \"ok\"\nwire level shown\nwire text note\n");

            session.StartRecording();
            Assert.True(session.Function.IsRecording);
            session.Function.Run();
            // The log is read right after this call, so stopping must have finished writing it.
            session.Function.StopPanelRecording();

            Assert.False(session.Function.IsRecording);
            Assert.Equal(session.LogPath, session.RecordedLog);
            var lines = File.ReadAllLines(session.LogPath);
            Assert.StartsWith("recording of Application::Panel.gvi started ", lines[0]);
            // The start time the recording is given reaches the engine.
            var started = DateTime.Parse(lines[0].Substring("recording of Application::Panel.gvi started ".Length), CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
            // The start time is parsed with RoundtripKind so a UTC stamp stays UTC; it must lie
            // within the last five minutes.
            Assert.InRange(started, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow);
            // Each item is logged as "name (name) = value"; level is 0, so shown is 0 too.
            Assert.Equal(new[] { "level (level) = 0", "shown (shown) = 0", "note (note) = \"ok\"" }, lines.Skip(1));
        }

        [Fact]
        public void PanelInfo_OfADeployedVI_MapsAndStoresItsTwoDataItems()
        {
            var session = Deploy("control level i32 0\nindicator shown dbl 1 buffer=8\nwire level shown\n");

            var xml = XElement.Parse(session.Deployed.PanelInfo.FrontPanelXml);

            Assert.Equal("Application::Panel.gvi", session.Deployed.PanelInfo.RuntimeIdentity);
            Assert.Equal("Application::Panel.gvi", xml.Element("VI").Value);
            // Map entries are sorted by name before comparing, so only names and indices count,
            // not XML order; the indices are the numbers in the VI text.
            Assert.Equal(new[] { "level=0", "shown=1" },
                xml.Element("DataItemMap").Elements("Item").Select(i => i.Attribute("Name").Value + "=" + i.Attribute("Index").Value).OrderBy(t => t));
            // Only the indicator declared with buffer=8 is marked as buffered.
            Assert.Equal(new[] { "False", "True" }, xml.Element("DataItemsStorage").Elements("Item").Select(i => i.Attribute("IsBuffered").Value));
            Assert.All(xml.Element("DataItemsStorage").Elements("Item"), i => Assert.NotEmpty(Convert.FromBase64String(i.Value)));
        }
    }
}

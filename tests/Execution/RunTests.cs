using System;
using System.IO;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.NativeTarget.Runtime.Engine;
using NativeTargetExample;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Execution
{
    /// <summary>VIs from the start's files compiled, deployed through the target's deployer and run on its execution target.</summary>
    public class RunTests : IDisposable
    {
        /// <summary>
        /// A fresh folder per test instance; xUnit creates one instance per test.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "j7-" + Guid.NewGuid().ToString("N"));
        private readonly PluginHost _host = new PluginHost(typeof(NativeCompileSignature).Assembly);
        private readonly StringWriter _output = new StringWriter();

        public RunTests()
        {
            Directory.CreateDirectory(_folder);
            // Pass.vi is PooledReentrant and copies gain to y; x is not wired.
            Write("Pass.vi", "reentrancy PooledReentrant\ncontrol x dbl 0\ncontrol gain dbl 1\nindicator y dbl 2\nwire gain y\n");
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

        private RunSession Session(params ViFile[] files) => new RunSession(_host, files, _output);

        /// <summary>
        /// An item's current data in the engine's shared instance, base64-encoded so it compares
        /// against Double().
        /// </summary>
        private string Value(LocalNativeExecutableFunction function, string item) =>
            Convert.ToBase64String(NativeEngine.Instance.GetDataValues(function.VIReference)[item].Data);

        /// <summary>
        /// The expected bytes of a double in machine byte order: Double(1) is the base64 of eight
        /// bytes.
        /// </summary>
        private static string Double(double value) => Convert.ToBase64String(BitConverter.GetBytes(value));

        [Fact]
        public void Run_OfAVIWithASubVI_PassesValuesThroughTheSubVI_AndReportsCreationStatesAndUnload()
        {
            // Top passes 2.5 into Pass.vi's gain, and Pass copies it to y, so r shows 2.5.
            var top = Write("Top.vi", "indicator r dbl 0\nconst gain dbl 2.5\ncall s Pass.vi\nwire gain s.gain\nwire s.y r\n");

            Assert.True(Session(top).CompileDeployAndRun());

            string output = _output.ToString();
            // Editor names carry the Desktop folder; runtime names do not.
            Assert.Contains(@"executable created: editor name Application::Desktop\Top.gvi, runtime name Application::Top.gvi", output);
            Assert.Contains("state of Application::Top.gvi: Idle -> Running", output);
            // The subVI runs as clone 1, not as the deployed original.
            Assert.Contains(@"clone 1 created: editor name Application::Desktop\Pass.gvi", output);
            Assert.Contains("state of Application::Pass.gvi (clone 1): Running -> Idle", output);
            Assert.Contains("r = 2.5", output);
            // The invalidation must be reported on the line directly before the unload.
            Assert.Contains(@"executable invalidated: Application::Desktop\Top.gvi" + Environment.NewLine + "unloaded: Application::Top.gvi (executable disposed)", output);
        }

        [Fact]
        public void Clones_OneForEachCallSite_KeptForTheNextRun()
        {
            // Two call sites of the reentrant Pass.vi, with gains 1 and 2 feeding a and b.
            var twice = Write("Twice.vi", "indicator a dbl 0\nindicator b dbl 1\nconst one dbl 1\nconst two dbl 2\n" +
                "call p Pass.vi\ncall q Pass.vi\nwire one p.gain\nwire two q.gain\nwire p.y a\nwire q.y b\n");
            var session = Session(twice);
            Assert.True(session.CompileAndDeploy(twice));

            session.Function.Run();
            // A second run must reuse the clones: exactly two exist afterwards, one per call site.
            session.Function.Run();

            var pass = session.Target.GetExecutable(@"Application::Desktop\Pass.gvi", "Application");
            var clones = session.Target.GetAllClones((ITopLevelExecutable)pass).ToList();
            Assert.Equal(2, clones.Count);
            Assert.Equal(Double(1), Value(session.Function, "a"));
            Assert.Equal(Double(2), Value(session.Function, "b"));
        }

        [Fact]
        public void Reload_OfAChangedVI_ReplacesItsExecutableUnderTheSameReference_ButNotWhileItRuns()
        {
            var changed = Write("Changed.vi", "indicator r dbl 0\nconst k dbl 1\nwire k r\n");
            var session = Session(changed);
            Assert.True(session.CompileAndDeploy(changed));
            var first = session.Function;
            var reference = first.VIReference;

            // Redeploys the same VI with k changed from 1 to 7.
            Assert.True(session.CompileAndDeploy(Write("Changed.vi", "indicator r dbl 0\nconst k dbl 7\nwire k r\n")));
            session.Function.Run();

            // The old function is disposed, the new one keeps the same reference and holds the new
            // value 7.
            Assert.True(first.IsDisposed);
            Assert.Equal(reference, session.Function.VIReference);
            Assert.Equal(Double(7), Value(session.Function, "r"));

            // The engine's state report reaches the executable; a VI that runs is not reloaded.
            NativeEngine.Instance.SetExecutionState(reference, ExecutionState.Running, true);
            Assert.True(session.Function.IsRunInProgressAsTopLevel);
            // Deploying while the VI runs fails and writes a message to the output.
            Assert.False(session.CompileAndDeploy(Write("Changed.vi", "indicator r dbl 0\nconst k dbl 8\nwire k r\n")));
            Assert.Contains("Changed.gvi cannot be deployed while it is running", _output.ToString());
        }

        [Fact]
        public void Unload_ClosesTheVIInTheEngine_AndTheDeployerLoadsItAgainOnTheNextDeploy()
        {
            var plain = Write("Plain.vi", "indicator y dbl 0\n");
            var session = Session(plain);
            Assert.True(session.CompileAndDeploy(plain));
            var first = session.Function;
            var reference = first.VIReference;

            session.Unload();

            Assert.True(first.IsDisposed);
            // After the unload the engine no longer finds the VI, and the target holds no
            // executable for it.
            Assert.Null(NativeEngine.Instance.FindVI(reference));
            Assert.Null(session.Target.GetExecutable(@"Application::Desktop\Plain.gvi", "Application"));
            // The unload reached the deployer, which no longer counts the package as deployed.
            session.Services.DeployTarget.DeployAsync(session.Top.Package).GetAwaiter().GetResult();
            var again = (ITopLevelExecutable)session.Target.GetExecutable(@"Application::Desktop\Plain.gvi", "Application");
            Assert.NotNull(again);
            // The second deploy creates a new executable object rather than reviving the disposed
            // one.
            Assert.NotSame(first, again);
        }

        [Fact]
        public void OpenVIReference_CompilesAndDeploysTheNamedVIFromSource_AndAnUnknownNameIsARunError()
        {
            var callee = Write("Callee.vi", "control x i32 0\nindicator y i32 1\nwire x y\n");
            // The name constant feeds terminal 0 of OpenVIReference.
            var opener = Write("Opener.vi", "const name string \"Callee.gvi\"\nprim open OpenVIReference\nwire name open.0\n");
            var missing = Write("Missing.vi", "const name string \"Nowhere.gvi\"\nprim open OpenVIReference\nwire name open.0\n");
            var session = Session(opener, callee, missing);
            Assert.True(session.CompileAndDeploy(opener));
            // Callee is among the session's files but is not deployed until the opener runs.
            Assert.Null(session.Target.GetExecutable(@"Application::Desktop\Callee.gvi", "Application"));

            Assert.Equal(MgErr.NoError, session.RunAndWaitForErrors(session.Function));
            // Running the opener compiled and deployed Callee from source.
            Assert.NotNull(session.Target.GetExecutable(@"Application::Desktop\Callee.gvi", "Application"));

            Assert.True(session.CompileAndDeploy(missing));
            // An unknown name makes the run fail with this code, recorded as exactly one error.
            Assert.Equal(MgErr.TargetCompilerServicesCouldNotDeployVieComponentRef, session.RunAndWaitForErrors(session.Function));
            Assert.Equal(MgErr.TargetCompilerServicesCouldNotDeployVieComponentRef, Assert.Single(session.Errors).NativeErrorCode);
        }

        [Fact]
        public void Run_OfACallerOfASubVIWithAnItemOffItsConnectorPane_CompilesAndPassesTheValues()
        {
            // The string indicator t has no connector index, so it is off the connector pane; the
            // caller must still compile, and 4.5 must still pass through x to y.
            Write("Mid.vi", "control x dbl 0\nindicator y dbl 1\nindicator t string\nconst note string \"mid\"\nwire x y\nwire note t\n");
            var top = Write("Outer.vi", "indicator r dbl 0\nconst k dbl 4.5\ncall m Mid.vi\nwire k m.x\nwire m.y r\n");

            Assert.True(Session(top).CompileDeployAndRun());
            Assert.Contains("r = 4.5", _output.ToString());
        }

        [Fact]
        public void Run_OfAClassMember_DeploysItsClassAndTheParent_ThenRunsIt()
        {
            // Base declares a field; Child derives from Base and owns Pass.vi.
            File.WriteAllText(Path.Combine(_folder, "Base.gcls"), "field n i32 1\n");
            File.WriteAllText(Path.Combine(_folder, "Child.gcls"), "parent Base.gcls\nmember Pass.vi\n");
            var type = ClassFile.Read(Path.Combine(_folder, "Child.gcls"));

            // The session is built from the class's members, with the class set on it.
            Assert.True(new RunSession(_host, type.Members.ToList(), _output) { Class = type }.CompileDeployAndRun());
            string output = _output.ToString();
            // The order is fixed: the member first, then the parent class, then the child class.
            Assert.Contains("deployed: NativeVIDeployedPackage Application::Child.gcls\\Pass.gvi" + Environment.NewLine +
                "class deployed: Application::Base.gcls" + Environment.NewLine + "class deployed: Application::Child.gcls", output);
            Assert.Contains("run ended: noErr", output);
        }

        [Fact]
        public void RunErrors_ALibraryNotAllowedAndAVINotLoaded_ReachTheSourceExecutable_AndFailTheNextDeploy()
        {
            // Lib.vi calls cos from a library that is not on the exported allowed list.
            var lib = Write("Lib.vi", "calllib c /lib/x86_64-linux-gnu/libm.so.6 cos\n");
            Write("Plain.vi", "indicator y dbl 0\n");
            var caller = Write("Caller.vi", "indicator r dbl 0\ncall s Plain.vi\nwire s.y r\n");
            // The tests' part serves a list of allowed libraries (LocalNativeTargetDeployerTests.TestWhitelist); with none, any may be called.
            using (var host = new PluginHost(typeof(NativeCompileSignature).Assembly, hostParts: typeof(RunTests).Assembly))
            {
                var session = new RunSession(host, new[] { lib, caller }, _output);
                Assert.True(session.CompileAndDeploy(lib));
                // The run fails with LibraryNotAllowed, and the error names the function that ran
                // as its source.
                Assert.Equal(MgErr.LibraryNotAllowed, session.RunAndWaitForErrors(session.Function));
                Assert.Same(session.Function, session.Errors.Single().SourceExecutable);
                // A top-level VI whose run failed is not deployed again: the deployer reports the engine's message.
                Assert.False(session.CompileAndDeploy(lib));
                // The deployer's output carries the engine's message with the library path.
                Assert.Contains("deploy failed: The library /lib/x86_64-linux-gnu/libm.so.6 is not on the list", _output.ToString());

                Assert.True(session.CompileAndDeploy(caller));
                // The subVI is unloaded after the caller is deployed, so the call finds it
                // missing.
                session.Unload(@"Application::Desktop\Plain.gvi", "Application");
                Assert.Equal(MgErr.VINotInMemory, session.RunAndWaitForErrors(session.Function));
                // Last is used because the new error is the latest one recorded.
                Assert.Equal(MgErr.VINotInMemory, session.Errors.Last().NativeErrorCode);
            }
        }
    }
}

using System.Collections.Generic;
using System.Threading;
using System.Text;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.NativeTarget.Runtime.Engine;
using Xunit;
using static NationalInstruments.NativeTarget.Tests.Execution.LocalTargetFixture;

namespace NationalInstruments.NativeTarget.Tests.Execution
{
    /// <summary>Loading VIs into the local target: executables made when the engine adds a VI, reloads, unloads.</summary>
    public class LocalNativeExecutionTargetTests
    {
        private static readonly Dictionary<string, int> NoDataItems = new Dictionary<string, int>();

        [Fact]
        public void LoadVIBuffer_CreatesTheExecutableTheEngineAdds_AndUnloadInvalidatesAndClosesIt()
        {
            using (var fixture = new LocalTargetFixture())
            {
                var target = fixture.Target;
                target.Initialize();
                var identity = IdentityOf("Main.vi");
                var created = new List<IExecutable>();
                var invalidated = new List<IExecutable>();
                target.RegisterExecutableLifetimeManagementHandlers(identity.EditorName, identity.ComponentName, (e, isClone) => created.Add(e), invalidated.Add);

                VIReference viReference = target.LoadVIBuffer(Buffer("compiled VI"), identity, true, NoDataItems, new INativeDataItemStorage[0], "panel");

                var function = target.GetLocalNativeExecutableFunction(fixture.IdOf(identity));
                Assert.NotEqual(VIReference.Zero, viReference);
                Assert.True(function.HasSameVIReferenceAs(viReference));
                Assert.Same(function, Assert.Single(created));
                Assert.Equal(identity.RuntimeName, function.RuntimeName);

                target.UnloadFunction(identity.EditorName, identity.ComponentName);

                Assert.Same(function, Assert.Single(invalidated));
                Assert.True(function.IsDisposed);
                Assert.Null(target.GetLocalNativeExecutableFunction(fixture.IdOf(identity)));
                // The close is queued on the engine's thread; a call waited for behind it sees it done.
                NativeCompilerLibrary.Instance.Invoke(() => { });
                Assert.Null(NativeEngine.Instance.FindVI(viReference));
            }
        }

        [Fact]
        public void LoadVIBuffer_ReloadsALoadedVIUnderItsReference_ButNotWhileItRuns()
        {
            using (var fixture = new LocalTargetFixture())
            {
                var target = fixture.Target;
                target.Initialize();
                var identity = IdentityOf("Reloaded.vi");
                VIReference first = target.LoadVIBuffer(Buffer("version 1"), identity, true, NoDataItems, null, "panel");
                var firstFunction = target.GetLocalNativeExecutableFunction(fixture.IdOf(identity));

                VIReference second = target.LoadVIBuffer(Buffer("version 2"), identity, true, NoDataItems, null, "panel");

                var secondFunction = target.GetLocalNativeExecutableFunction(fixture.IdOf(identity));
                Assert.Equal(first, second);
                Assert.True(firstFunction.IsDisposed);
                Assert.True(secondFunction.HasSameVIReferenceAs(second));
                Assert.Equal("version 2", Encoding.UTF8.GetString(NativeEngine.Instance.FindVI(second).Flattened));

                // The engine's state report reaches the executable; a VI that runs is not reloaded.
                NativeEngine.Instance.SetExecutionState(second, ExecutionState.Running, true);
                Assert.True(secondFunction.IsRunInProgressAsTopLevel);
                var error = Assert.Throws<DeployFailedException>(() => target.LoadVIBuffer(Buffer("version 3"), identity, true, NoDataItems, null, "panel"));
                Assert.Contains("Reloaded.vi", error.Message);
            }
        }

        [Fact]
        public void ExecutionError_ReachesTheSourceFunction_WithTheTopLevelFunctionAndTheEngineCode()
        {
            using (var fixture = new LocalTargetFixture())
            {
                var target = fixture.Target;
                target.Initialize();
                var top = IdentityOf("Top.vi");
                var sub = IdentityOf("Sub.vi");
                VIReference topReference = target.LoadVIBuffer(Buffer("top"), top, true, NoDataItems, null, "panel");
                VIReference subReference = target.LoadVIBuffer(Buffer("sub"), sub, true, NoDataItems, null, "panel");
                var subFunction = target.GetLocalNativeExecutableFunction(fixture.IdOf(sub));
                NativeErrorReportedEventArgs reported = null;
                using (var received = new ManualResetEventSlim())
                {
                    subFunction.ErrorReported += (sender, e) =>
                    {
                        reported = (NativeErrorReportedEventArgs)e;
                        received.Set();
                    };

                    var engine = NativeEngine.Instance;
                    engine.FindLifetimeCallbacks(target.LVContext).ExecutionError(
                        engine.MarshallableIdOf(topReference), engine.MarshallableIdOf(subReference), "App::Sub.vi@3", MgErr.FileNotFound, "no such file");

                    Assert.True(received.Wait(5000));
                }
                Assert.Same(target.GetLocalNativeExecutableFunction(fixture.IdOf(top)), reported.TopLevelExecutable);
                Assert.Equal(MgErr.FileNotFound, reported.NativeErrorCode);
                Assert.Equal("no such file", reported.Message);
            }
        }
    }
}

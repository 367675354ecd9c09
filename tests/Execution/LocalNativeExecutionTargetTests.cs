using System.Collections.Generic;
using System.Threading;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.NativeTarget.Runtime.Engine;
using Xunit;
using static NationalInstruments.NativeTarget.Tests.Execution.LocalTargetFixture;

namespace NationalInstruments.NativeTarget.Tests.Execution
{
    /// <summary>The local target: a run-time error the engine reports in a sub-VI reaches that VI's executable.</summary>
    public class LocalNativeExecutionTargetTests
    {
        /// <summary>
        /// This one empty map is passed to every load. No VI here exposes data items.
        /// </summary>
        private static readonly Dictionary<string, int> NoDataItems = new Dictionary<string, int>();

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
                    // The error is reported against the sub-VI's reference, with Top as the
                    // top-level VI. The event is raised on the sub-VI's function.
                    engine.FindLifetimeCallbacks(target.LVContext).ExecutionError(
                        engine.MarshallableIdOf(topReference), engine.MarshallableIdOf(subReference), "App::Sub.vi@3", MgErr.FileNotFound, "no such file");

                    // The event may arrive on another thread, so the test waits up to 5 seconds
                    // for it.
                    Assert.True(received.Wait(5000));
                }
                Assert.Same(target.GetLocalNativeExecutableFunction(fixture.IdOf(top)), reported.TopLevelExecutable);
                Assert.Equal(MgErr.FileNotFound, reported.NativeErrorCode);
                Assert.Equal("no such file", reported.Message);
            }
        }
    }
}

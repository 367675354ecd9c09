using System.Linq;
using NationalInstruments.MocCommon.Execution;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Execution
{
    /// <summary>An application component's execution service: no clone path, no listening to debug events.</summary>
    public class ApplicationComponentExecutionServiceTests
    {
        [Fact]
        public void ApplicationComponent_GetsAnExecutionServiceWithoutClonePathOrDebugListening()
        {
            using (var fixture = new LocalTargetFixture())
            {
                var envoy = new Envoy(new Project(fixture.Host), "ComponentBaseType_Application");
                // An application component envoy must get exactly one execution service, and it
                // must be an ExecutionService.
                var service = Assert.IsAssignableFrom<ExecutionService>(envoy.QueryService<IExecutionService>().Single());
                fixture.Target.Initialize();
                fixture.Target.LoadVIBuffer(LocalTargetFixture.Buffer("vi"), LocalTargetFixture.IdentityOf("Top.vi"), true, null, null, "panel");
                var executable = fixture.Target.GetLocalNativeExecutableFunction(fixture.IdOf(LocalTargetFixture.IdentityOf("Top.vi")));

                // Application components have no clone path, and the debugger they attach is not
                // added to the listened-to set.
                Assert.Null(service.GetClonePathForExecutable(executable));
                var debugger = service.AttachDebugger(new DebugTargetOf(), executable);
                Assert.DoesNotContain(debugger, service.DebuggersListenedTo);
            }
        }

        /// <summary>
        /// This debug target wraps the executable in a LocalNativeDebugVI and does nothing more.
        /// </summary>
        private sealed class DebugTargetOf : ExecutionFramework.IDebugTarget
        {
            public ExecutionFramework.IDebuggableFunction GetDebuggerForFunction(ExecutionFramework.ITopLevelExecutable executableFunction) =>
                new LocalNativeDebugVI((LocalNativeExecutableFunction)executableFunction);
        }
    }
}

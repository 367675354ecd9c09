using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.NativeTarget.Runtime.Engine;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Execution
{
    /// <summary>The target envoy's debug target: one debugger per executable, fed by the engine's callbacks, dropped on unload.</summary>
    public class LocalNativeDebugTargetServiceTests
    {
        [Fact]
        public void DebugTarget_GivesOneDebuggerPerExecutable_ReportsTheEngineShowNode_AndDropsItOnUnload()
        {
            using (var host = new PluginHost(typeof(LocalNativeDebugTargetService).Assembly))
            {
                var target = (LocalNativeExecutionTarget)host.TargetServices.ExecutionTarget;
                var debugTarget = host.TargetEnvoy.QueryService<IDebugTarget>().Single();
                var identity = new LocalTargetFixture.Identity("App::Main.vi", "App", target.TargetName);
                VIReference viReference = target.LoadVIBuffer(LocalTargetFixture.Buffer("main"), identity, true, null, null, "panel");
                var function = target.GetLocalNativeExecutableFunction(identity.EditorName, identity.ComponentName);

                var debugger = debugTarget.GetDebuggerForFunction(function);
                // The debug target caches one debugger per executable function.
                Assert.Same(debugger, debugTarget.GetDebuggerForFunction(function));

                var hits = new List<BreakpointHitEventArgs>();
                debugger.BreakpointHit += (sender, e) => hits.Add(e);
                var engine = NativeEngine.Instance;
                // This fetches the show-node callback the target registered with the engine.
                // Calling it stands for the engine reporting a pending node.
                var showNode = (ShowNodeCallback)engine.FindContext(target.LVContext).Callbacks[nameof(NativeEngine.NCGRegisterShowNodeCallback)];
                // The last argument, true, makes this a break at the node. The debugger raises
                // exactly one BreakpointHit of type Node.
                showNode(engine.MarshallableIdOf(viReference), "App::Main.vi@4", true);
                Assert.Equal("App::Main.vi@4", Assert.Single(hits).PendingNode);
                Assert.Equal(BreakObjectType.Node, hits[0].BreakObjectType);

                // Unloading drops the cached debugger, so the reloaded function gets a new one.
                target.UnloadFunction(identity.EditorName, identity.ComponentName);
                target.LoadVIBuffer(LocalTargetFixture.Buffer("main again"), identity, true, null, null, "panel");
                var reloaded = target.GetLocalNativeExecutableFunction(identity.EditorName, identity.ComponentName);
                Assert.NotSame(debugger, debugTarget.GetDebuggerForFunction(reloaded));
            }
        }
    }
}

using System.Collections.Generic;
using System.Linq;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.NativeTarget.Runtime.Engine;
using NationalInstruments.Restricted.NativeTarget.Runtime;
using Xunit;
using static NationalInstruments.NativeTarget.Tests.Execution.LocalTargetFixture;

namespace NationalInstruments.NativeTarget.Tests.Execution
{
    /// <summary>The debugger of a VI loaded on the local target: the call stack and the highlighting handshake.</summary>
    public class LocalNativeDebugVITests
    {
        private static LocalNativeExecutableFunction Load(LocalTargetFixture fixture, string name)
        {
            var identity = IdentityOf(name);
            fixture.Target.LoadVIBuffer(Buffer(name), identity, true, new Dictionary<string, int>(), null, "panel");
            return fixture.Target.GetLocalNativeExecutableFunction(fixture.IdOf(identity));
        }

        [Fact]
        public void GetCallStack_FollowsTheEngineCallChain_WithTheCallSitesAsEditorIdentifiers()
        {
            using (var fixture = new LocalTargetFixture())
            {
                fixture.Target.Initialize();
                var main = Load(fixture, "Main.vi");
                var sub = Load(fixture, "Sub.vi");
                NativeEngine.Instance.SetCaller(sub.VIReference, main.VIReference, "App::Main.vi@7#2");

                using (var debugger = new LocalNativeDebugVI(sub))
                {
                    var callStack = debugger.GetCallStack();

                    Assert.Equal(new ITopLevelExecutable[] { main, sub }, callStack.Select(e => e.CallStackFunction));
                    Assert.Equal(new[] { "7", null }, callStack.Select(e => e.CallSiteEditorIdentifier));
                    Assert.Same(main, debugger.GetImmediateCaller().CallStackFunction);
                }
            }
        }

        [Fact]
        public void Highlighting_GoesOnWhenEveryListenerIsDone_OrWhenHighlightingIsTurnedOff()
        {
            using (var fixture = new LocalTargetFixture())
            {
                fixture.Target.Initialize();
                var vi = Load(fixture, "Highlighted.vi");
                var engineDebugInfo = NativeEngine.Instance.FindDebugInfo(vi.VIReference);
                var signals = new LocalSignalsDataInfo(new SignalDataInfo[0], fixture.Target.Marshaler);
                using (var debugger = new LocalNativeDebugVI(vi))
                {
                    var waiting = new List<ExecutionPausedForHighlightExecutionEventArgs>();
                    debugger.ExecutionPausedForHighlightExecution += (sender, e) => waiting.Add(e);
                    debugger.SetExecutionHighlighting(true);
                    engineDebugInfo.OpenHighlightCookies.UnionWith(new uint[] { 1, 2 });

                    debugger.OnStartHighlighting(signals, 1);
                    NativeCompilerLibrary.Instance.Invoke(() => { });
                    Assert.Contains(1u, engineDebugInfo.OpenHighlightCookies);
                    waiting[0].Bookkeeper.DoneHandlingExecutionHighlighting();
                    NativeCompilerLibrary.Instance.Invoke(() => { });
                    Assert.DoesNotContain(1u, engineDebugInfo.OpenHighlightCookies);

                    // A listener that never finishes holds execution until highlighting is turned off.
                    debugger.OnStartHighlighting(signals, 2);
                    debugger.SetExecutionHighlighting(false);
                    NativeCompilerLibrary.Instance.Invoke(() => { });
                    Assert.Empty(engineDebugInfo.OpenHighlightCookies);
                    Assert.False(engineDebugInfo.Highlighting);
                }
            }
        }
    }
}

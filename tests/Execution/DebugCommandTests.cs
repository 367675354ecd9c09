using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Runtime;
using NativeTargetExample;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Execution
{
    /// <summary>A debugged run of a VI that calls a sub-VI, through the example host's composition.</summary>
    public class DebugCommandTests : IDisposable
    {
        /// <summary>
        /// Node and wire identifiers are "&lt;component&gt;::&lt;vi&gt;.gvi@" followed by the
        /// run-order index or "w&lt;n&gt;".
        /// </summary>
        private const string Top = "Application::Top.gvi@", Scale = "Application::Scale.gvi@";
        /// <summary>
        /// xUnit builds a new instance for each test, so every test writes its VI files to its own
        /// folder.
        /// </summary>
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "j8-" + Guid.NewGuid().ToString("N"));

        public DebugCommandTests()
        {
            // Top (run order): constants 1, 2, 3, the call of Scale 4, add 5, indicator 0; wires w0 three -> scale.x,
            // w1 two -> scale.gain, w2 scale.y -> add. Scale: controls 0, 1, multiply 3, indicator 2.
            Directory.CreateDirectory(_folder);
            File.WriteAllText(Path.Combine(_folder, "Scale.vi"),
                "control x dbl 0\ncontrol gain dbl 1\nindicator y dbl 2\nprim times Multiply\nwire x times.X\nwire gain times.Y\nwire times.2 y\n");
            File.WriteAllText(Path.Combine(_folder, "Top.vi"),
                "indicator result dbl 0\nconst three dbl 3\nconst two dbl 2\nconst one dbl 1\ncall scale Scale.vi\nprim add Add\n" +
                "wire three scale.x\nwire two scale.gain\nwire scale.y add.X\nwire one add.Y\nwire add.XPlusY result\n");
        }

        private ViFile TopVI => ViFile.Read(Path.Combine(_folder, "Top.vi"));

        /// <summary>
        /// This takes the fifth space-separated field of each BreakpointHit event, which is
        /// expected to be the node identifier.
        /// </summary>
        private static string[] Stops(DebugSession session) =>
            session.Events.Where(e => e.StartsWith("BreakpointHit", StringComparison.Ordinal)).Select(e => e.Split(' ')[4]).ToArray();

        [Fact]
        public void BreakpointInASubVI_StopsThere_WithTheCallStackThroughItsCaller()
        {
            using (var host = CompileCommand.CreateHost())
            {
                var session = new DebugSession(host, TextWriter.Null);
                session.Deploy(TopVI);
                var scale = session.Debuggers["Application::Scale.gvi"];
                var stops = new List<string>();
                IReadOnlyList<CallStackEditorElement> callStack = null;
                CallStackEditorElement caller = null;
                // The handler resumes the run itself. Without that, the run stays paused and
                // RunToEnd only returns at its 30000 ms limit.
                scale.BreakpointHit += (sender, e) =>
                {
                    stops.Add(scale.PendingNodes);
                    callStack = scale.GetCallStack();
                    caller = scale.GetImmediateCaller();
                    scale.Resume();
                };
                // Node 3 of Scale is the multiply.
                scale.SetBreakpointAsync(Scale + "3").GetAwaiter().GetResult();

                Assert.Equal(MgErr.NoError, session.RunToEnd((LocalNativeExecutableFunction)session.Debuggers["Application::Top.gvi"].Executable, 30000));
                Assert.Equal(new[] { "3" }, stops);
                Assert.Equal(new[] { session.Debuggers["Application::Top.gvi"].Executable, scale.Executable }, callStack.Select(c => c.CallStackFunction));
                // Top's frame records call site 4, which is its call of Scale. The innermost frame
                // has no call site.
                Assert.Equal(new[] { "4", null }, callStack.Select(c => c.CallSiteEditorIdentifier));
                Assert.Same(session.Debuggers["Application::Top.gvi"].Executable, caller.CallStackFunction);
            }
        }

        /// <summary>
        /// Every case breaks at Top's call of Scale, node 4. Skipped nodes are stepped past without
        /// a stop. The last case shows that skipping node 4 itself still reports the breakpoint
        /// there.
        /// </summary>
        [Theory]
        [InlineData("in,over,out", null, new[] { Top + "4", Scale + "0", Scale + "1", Top + "5" })]
        [InlineData("over", null, new[] { Top + "4", Top + "5" })]
        [InlineData("in,return", null, new[] { Top + "4", Scale + "0", Top + "5" })]
        [InlineData("in,in", Scale + "0", new[] { Top + "4", Scale + "1", Scale + "3" })]
        [InlineData("in", Top + "4", new[] { Top + "4", Scale + "0" })]
        public void Stepping_StopsAtTheNextNode_InTheSubVI_InThisVI_OrInTheCaller_PassingSkippedNodes(string actions, string skipped, string[] expectedStops)
        {
            var options = new DebugOptions();
            options.Breakpoints.Add(Top + "4");
            options.Actions.AddRange(actions.Split(','));
            options.Skipped.AddRange(new[] { skipped }.Where(s => s != null));
            using (var host = CompileCommand.CreateHost())
            {
                var session = new DebugSession(host, TextWriter.Null);
                Assert.True(session.Debug(TopVI, options));
                Assert.Equal(expectedStops, Stops(session));
            }
        }

        [Fact]
        public void BreakpointInAReentrantSubVI_StopsOnceInTheCloneOfEachCallSite()
        {
            // Pass is pooled reentrant. Re calls it at nodes 4 and 5, so the breakpoint should
            // fire once in each call site's clone.
            File.WriteAllText(Path.Combine(_folder, "Pass.vi"), "reentrancy PooledReentrant\ncontrol x dbl 0\nindicator y dbl 1\nwire x y\n");
            File.WriteAllText(Path.Combine(_folder, "Re.vi"), "indicator a dbl 0\nindicator b dbl 1\nconst one dbl 1\nconst two dbl 2\n" +
                "call p1 Pass.vi\ncall p2 Pass.vi\nwire one p1.x\nwire two p2.x\nwire p1.y a\nwire p2.y b\n");
            var options = new DebugOptions();
            options.Breakpoints.Add("Application::Pass.gvi@1");
            using (var host = CompileCommand.CreateHost())
            {
                var session = new DebugSession(host, TextWriter.Null);
                // The bounded wait keeps a hung debug session from blocking the test run.
                Assert.True(Task.Run(() => session.Debug(ViFile.Read(Path.Combine(_folder, "Re.vi")), options)).Wait(30000));
                // Substring(14) strips the prefix "  call stack: ", which is two spaces plus 12
                // characters.
                Assert.Equal(new[] { @"Application::Desktop\Re.gvi (at 4) > Application::Desktop\Pass.gvi", @"Application::Desktop\Re.gvi (at 5) > Application::Desktop\Pass.gvi" },
                    session.Events.Where(e => e.StartsWith("  call stack: ", StringComparison.Ordinal)).Select(e => e.Substring(14)));
            }
        }

        [Fact]
        public void ClearedBreakpoint_NoLongerStopsTheRun()
        {
            var options = new DebugOptions();
            options.Breakpoints.Add(Scale + "3");
            // The "clear" action removes the breakpoint after its first hit, so the second run
            // finishes without a new stop.
            options.Actions.Add("clear");
            using (var host = CompileCommand.CreateHost())
            {
                var session = new DebugSession(host, TextWriter.Null);
                Assert.True(session.Debug(TopVI, options));
                session.RunToEnd((LocalNativeExecutableFunction)session.Debuggers["Application::Top.gvi"].Executable, 30000);
                Assert.Equal(new[] { Scale + "3" }, Stops(session));
            }
        }

        [Fact]
        public void Probe_ReportsTheValueOnItsWire_AndARetainedValueAtOnce()
        {
            using (var host = CompileCommand.CreateHost())
            {
                var session = new DebugSession(host, TextWriter.Null);
                var top = session.Deploy(TopVI);
                var probed = new List<string>();
                top.ProbeDataAvailable += (sender, e) => probed.Add(e.ProbeId + "=" + e.SignalData);
                top.AddProbe(Top + "w0");
                // With wire values retained, a probe added after the run reports its value at
                // once. Here w1 gives 2 without a second run.
                top.EnableRetainWireValues();
                session.RunToEnd((LocalNativeExecutableFunction)top.Executable, 30000);
                Assert.Equal(new[] { Top + "w0=3" }, probed);

                top.AddProbe(Top + "w1");
                Assert.Equal(new[] { Top + "w0=3", Top + "w1=2" }, probed);
            }
        }

        [Fact]
        public void Highlighting_HandsOverTheNodesInputValues_AndHoldsTheRunUntilTheListenerIsDone()
        {
            using (var host = CompileCommand.CreateHost())
            {
                var session = new DebugSession(host, TextWriter.Null);
                var top = session.Deploy(TopVI);
                var held = new List<ExecutionPausedForHighlightExecutionEventArgs>();
                top.ExecutionPausedForHighlightExecution += (sender, e) =>
                {
                    // Pauses that carry no wires are released straight away, so only the held
                    // pauses are recorded.
                    if (e.WireIdentifiers.Count == 0)
                    {
                        e.Bookkeeper.DoneHandlingExecutionHighlighting();
                        return;
                    }
                    held.Add(e);
                };
                top.SetExecutionHighlighting(true);

                var function = (LocalNativeExecutableFunction)top.Executable;
                // While the call's pause is held, the run should not finish within 1000 ms.
                Assert.Null(session.RunToEnd(function, 1000));
                var call = Assert.Single(held);
                // The call's input wires carry the constants 3 and 2, in wire order.
                Assert.Equal(new object[] { 3.0, 2.0 }, call.WireIdentifiers.Select(call.GetNewWireValue));

                // Done: the run goes on to the add node (wires w2 and w3), where it waits again until highlighting is turned off.
                call.Bookkeeper.DoneHandlingExecutionHighlighting();
                Assert.True(SpinWait.SpinUntil(() => held.Count == 2, 30000));
                Assert.False(function.CurrentSimpleExecutionState.IsIdle());
                top.SetExecutionHighlighting(false);
                Assert.True(SpinWait.SpinUntil(() => function.CurrentSimpleExecutionState.IsIdle(), 30000));
            }
        }

        [Fact]
        public void DebugMaps_OfADeployedVI_NameItsNodesAndWires_InTheOrderTheyRun()
        {
            using (var host = CompileCommand.CreateHost())
            {
                // The maps come from Top's compiled executable, so only Top's identifiers resolve.
                // Scale has no node 4 anyway.
                var maps = ((LocalNativeExecutableFunction)new DebugSession(host, TextWriter.Null).Deploy(TopVI).Executable).DebugMaps;

                Assert.Equal(BlockDiagramObjectType.Node, maps.GetBlockDiagramObjectType(Top + "4"));
                Assert.Equal(BlockDiagramObjectType.Signal, maps.GetBlockDiagramObjectType(Top + "w2"));
                Assert.Equal(BlockDiagramObjectType.NotFound, maps.GetBlockDiagramObjectType("Application::Scale.gvi@4"));
                // In run order, node 3 (the constant one) comes right before the call.
                Assert.Equal(Top + "3", maps.GetPrecedentNodeIdentifier(Top + "4"));
                Assert.Equal(new[] { Top + "w0", Top + "w1" },
                    maps.GetNodeInputSignalIndexes(maps.GetNodeAfterDebugIndex(Top + "4")).Select(maps.GetProbeAndHighlightingIdentifier));
                // The call's output wire w2 shares the debug index that follows node 4.
                Assert.Equal(maps.GetNodeAfterDebugIndex(Top + "4"), maps.GetSignalDebugIndex(Top + "w2"));
            }
        }

        /// <summary>
        /// This deletes the per-test folder and everything written into it.
        /// </summary>
        public void Dispose() => Directory.Delete(_folder, true);
    }
}

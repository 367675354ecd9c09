using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Threading;
using NationalInstruments.Composition;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Runtime;
using NativeEngine = NationalInstruments.NativeTarget.Runtime.Engine;
using NationalInstruments.Restricted.NativeTarget;
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NativeTargetExample
{
    /// <summary>
    /// debug &lt;file.vi&gt; [options]: compiles and deploys a VI file and its sub-VIs, attaches the target envoy's
    /// debugger (IDebugTarget) to each, sets what the options ask, runs the VI and prints each stop.
    /// </summary>
    public static class DebugCommand
    {
        public const string Usage =
            "  debug <file.vi> [--break <node>] [--probe <wire>] [--skip <node>] [--retain] [--highlight] [--pause]\n" +
            "        [--do resume|in|over|out|return|clear|pause|probe=<wire>,...]   debug a run of a VI (nodes, wires: as listed)";

        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: debug <file.vi> [options]");
                return 1;
            }
            var options = new DebugOptions();
            for (int i = 2; i < args.Length; i++)
            {
                string value = i + 1 < args.Length ? args[i + 1] : null;
                switch (args[i])
                {
                    case "--break": options.Breakpoints.Add(value); i++; break;
                    case "--probe": options.Probes.Add(value); i++; break;
                    case "--skip": options.Skipped.Add(value); i++; break;
                    case "--do": options.Actions.AddRange((value ?? string.Empty).Split(',')); i++; break;
                    case "--retain": options.Retain = true; break;
                    case "--highlight": options.Highlight = true; break;
                    case "--pause": options.Pause = true; break;
                    default:
                        Console.Error.WriteLine("unknown option: " + args[i]);
                        return 1;
                }
            }
            ViFile vi;
            try
            {
                vi = ViFile.Read(args[1]);
            }
            catch (Exception e) when (e is FormatException || e is IOException)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            using (var host = CompileCommand.CreateHost())
            {
                return new DebugSession(host, Console.Out).Debug(vi, options) ? 0 : 2;
            }
        }
    }

    /// <summary>What to set on a debugged run and what to do at each stop.</summary>
    public sealed class DebugOptions
    {
        /// <summary>Nodes ("VI name@position") to break at.</summary>
        public List<string> Breakpoints { get; } = new List<string>();

        /// <summary>Wires ("VI name@wposition") to probe.</summary>
        public List<string> Probes { get; } = new List<string>();

        /// <summary>Nodes single-stepping passes over.</summary>
        public List<string> Skipped { get; } = new List<string>();

        /// <summary>One per stop, in order (then resume): resume, in, over, out (forced), return (caller breakpoint), clear (the breakpoint, then resume), pause (resume, pause when possible); probe=&lt;wire&gt; probes the wire, then does the next one at the same stop.</summary>
        public List<string> Actions { get; } = new List<string>();

        public bool Retain { get; set; }

        public bool Highlight { get; set; }

        public bool Pause { get; set; }
    }

    /// <summary>A debugged run: deploys the VIs, attaches their debuggers (and a clone's as the target makes it), runs and prints the debug events.</summary>
    public sealed class DebugSession
    {
        private readonly PluginHost _host;
        private readonly TextWriter _out;
        private readonly Dictionary<string, LocalNativeDebugVI> _debuggers = new Dictionary<string, LocalNativeDebugVI>();
        private readonly Dictionary<string, List<string>> _nodeKinds = new Dictionary<string, List<string>>();
        private Queue<string> _actions;
        private DebugOptions _options = new DebugOptions();

        public DebugSession(PluginHost host, TextWriter output)
        {
            _host = host;
            _out = output;
        }

        /// <summary>The debuggers by the runtime name of their VI.</summary>
        public IReadOnlyDictionary<string, LocalNativeDebugVI> Debuggers => _debuggers;

        /// <summary>The lines printed for the debug events, also kept here.</summary>
        public List<string> Events { get; } = new List<string>();

        private LocalNativeExecutionTarget Target => (LocalNativeExecutionTarget)_host.TargetServices.ExecutionTarget;

        /// <summary>
        /// Compiles and deploys <paramref name="vi"/> (callees first) and takes the target's debugger of each VI; the top VI's
        /// debugger, or null. As the host does, it asks the target for an executable of each clone a VI gets.
        /// </summary>
        public LocalNativeDebugVI Deploy(ViFile vi)
        {
            var results = CompileCommand.Compile(_host, vi);
            foreach (var failed in results.Where(r => !r.Succeeded))
            {
                _out.Write(failed.Describe());
            }
            if (results.Any(r => !r.Succeeded))
            {
                return null;
            }
            var debugTarget = _host.TargetEnvoy.QueryService<IDebugTarget>().Single();
            LocalNativeDebugVI top = null;
            foreach (var result in results)
            {
                _nodeKinds[result.Package.RuntimeEntityIdentity.RuntimeName] = NodeKinds(result.SerializedDfir);
                ((NationalInstruments.Compiler.TargetServices)_host.TargetServices).DeployTarget.DeployAsync(result.Package).GetAwaiter().GetResult();
                var identity = result.Package.RuntimeEntityIdentity;
                Target.RegisterRequestForAllCloneExecutablesToBeCreated(identity.EditorName);
                Target.RegisterExecutableLifetimeManagementHandlers(identity.EditorName, identity.ComponentName, OnExecutableCreated, null);
                var function = Target.GetLocalNativeExecutableFunction(new NativeExecutableId(identity.EditorName, Target.LVContext, identity.ComponentName));
                top = (LocalNativeDebugVI)debugTarget.GetDebuggerForFunction(function);
                _debuggers[function.RuntimeName] = top;
            }
            return top;
        }

        /// <summary>Deploys, sets what <paramref name="options"/> ask, runs and prints each stop; false when something failed.</summary>
        public bool Debug(ViFile vi, DebugOptions options)
        {
            var top = Deploy(vi);
            if (top == null)
            {
                return false;
            }
            _options = options;
            bool ok = true;
            foreach (var pair in _debuggers)
            {
                Attach(pair.Value, (LocalNativeExecutableFunction)pair.Value.Executable);
                var maps = ((LocalNativeExecutableFunction)pair.Value.Executable).DebugMaps;
                var kinds = _nodeKinds[pair.Key];
                _out.WriteLine(pair.Key + ": nodes " + string.Join(", ", Nodes(maps).Select(n => int.Parse(n, CultureInfo.InvariantCulture) < kinds.Count ? n + " " + kinds[int.Parse(n, CultureInfo.InvariantCulture)] : n))
                    + "; wires " + string.Join(", ", Wires(maps)));
            }
            foreach (var node in options.Breakpoints)
            {
                ok &= Check(node, BlockDiagramObjectType.Node, out _);
            }
            foreach (var wire in options.Probes)
            {
                ok &= Check(wire, BlockDiagramObjectType.Signal, out _);
            }
            foreach (var node in options.Skipped)
            {
                ok &= Check(node, BlockDiagramObjectType.Node, out _);
            }
            if (!ok)
            {
                return false;
            }
            foreach (var debugger in _debuggers.Values)
            {
                ok &= Set(debugger);
            }
            if (options.Pause)
            {
                top.PauseWhenPossible();
            }
            if (!ok)
            {
                return false;
            }
            _actions = new Queue<string>(options.Actions);
            var error = RunToEnd((LocalNativeExecutableFunction)top.Executable);
            Print("run ended: " + error);
            return error == MgErr.NoError;
        }

        /// <summary>Runs the VI on a thread of its own (a paused run waits there, the engine's main thread stays free for the debugger) and waits for it to end; null when it did not end in time.</summary>
        public MgErr? RunToEnd(LocalNativeExecutableFunction function, int millisecondsTimeout = Timeout.Infinite)
        {
            WaitForEngine();
            var error = MgErr.NoError;
            var run = new Thread(() => error = function.Run()) { IsBackground = true };
            run.Start();
            return run.Join(millisecondsTimeout) ? error : (MgErr?)null;
        }

        /// <summary>The debugger's settings reach the engine on its main thread: waits until they are all there.</summary>
        private static void WaitForEngine() =>
            NativeExecutionLibrary.Instance.MainNativeThreadDispatcher.Invoke(NationalInstruments.Core.PlatformDispatcher.AsyncOperationAlwaysValid, () => { });

        /// <summary>
        /// The host's part when the target made an executable for a clone: before the run reaches the clone, attaches the
        /// target's debugger of it (as the execution service's AttachDebugger does) and sets on it what the options ask for its VI.
        /// </summary>
        private void OnExecutableCreated(IExecutable executable, bool isClone)
        {
            if (isClone)
            {
                var debugger = (LocalNativeDebugVI)_host.TargetEnvoy.QueryService<IDebugTarget>().Single().GetDebuggerForFunction((ITopLevelExecutable)executable);
                Attach(debugger, (LocalNativeExecutableFunction)executable);
                Set(debugger);
                WaitForEngine();
            }
        }

        /// <summary>Sets on a VI's (or clone's) debugger the breakpoints, probes and skipped nodes of its VI, retained values and highlighting; false when one was not set.</summary>
        private bool Set(LocalNativeDebugVI debugger)
        {
            var function = (LocalNativeExecutableFunction)debugger.Executable;
            bool ok = true;
            foreach (var node in _options.Breakpoints.Where(n => ViName(n) == function.RuntimeName))
            {
                ok &= debugger.SetBreakpointAsync(node).GetAwaiter().GetResult() != null;
            }
            foreach (var wire in _options.Probes.Where(w => ViName(w) == function.RuntimeName))
            {
                ok &= debugger.AddProbe(wire) != null;
            }
            foreach (var node in _options.Skipped.Where(n => ViName(n) == function.RuntimeName))
            {
                function.ClearSingleStepDebugFlag(node);
            }
            if (_options.Retain)
            {
                debugger.EnableRetainWireValues();
            }
            debugger.SetExecutionHighlighting(_options.Highlight);
            return ok;
        }

        private static string ViName(string identifier) => identifier.Substring(0, Math.Max(0, identifier.LastIndexOf('@')));

        private bool Check(string identifier, BlockDiagramObjectType kind, out LocalNativeDebugVI debugger)
        {
            if (_debuggers.TryGetValue(ViName(identifier), out debugger)
                && ((LocalNativeExecutableFunction)debugger.Executable).DebugMaps.GetBlockDiagramObjectType(identifier) == kind)
            {
                return true;
            }
            _out.WriteLine(identifier + ": not a " + (kind == BlockDiagramObjectType.Node ? "node" : "wire") + " of a deployed VI");
            return false;
        }

        /// <summary>What each node of the serialized top diagram is: its kind and its data item, callee or primitive.</summary>
        private static List<string> NodeKinds(string serializedDfir)
        {
            var diagram = ((List<object>)((Dictionary<string, object>)NativeEngine.EngineJson.Parse(serializedDfir))["D"])[0] as Dictionary<string, object>;
            return ((List<object>)diagram["N"]).Cast<Dictionary<string, object>>().Select(node =>
                node["t"] + (node.TryGetValue("n", out var name) || node.TryGetValue("name", out name) || node.TryGetValue("p", out name) ? " " + name : string.Empty)).ToList();
        }

        private static IEnumerable<string> Nodes(IDebugMaps maps)
        {
            for (int index = 1; maps.GetBreakingIdentifier(new DebugIndex(index), BreakObjectType.Node) is string node; index++)
            {
                yield return node.Substring(node.LastIndexOf('@') + 1);
            }
        }

        private static IEnumerable<string> Wires(IDebugMaps maps)
        {
            for (int index = 0; maps.GetProbeAndHighlightingIdentifier(new SignalIndex(index)) is string wire; index++)
            {
                yield return wire.Substring(wire.LastIndexOf('@') + 1);
            }
        }

        private void Attach(LocalNativeDebugVI debugger, LocalNativeExecutableFunction function)
        {
            debugger.BreakpointHit += (sender, e) =>
            {
                Print("BreakpointHit in " + function.RuntimeName + " at " + e.PendingNode + " (" + e.BreakObjectType + ")");
                Print("  pending node: " + debugger.PendingNodes + ", after: " + (function.PrecedentNode(e.PendingNode) ?? "none") + ", debug state: " + debugger.CurrentDebugState);
                Print("  call stack: " + string.Join(" > ", debugger.GetCallStack().Select(c =>
                    c.CallStackFunction.CompiledName + (c.CallSiteEditorIdentifier == null ? string.Empty : " (at " + c.CallSiteEditorIdentifier + ")"))));
                Act(debugger, function, e.PendingNode);
            };
            debugger.ProbeDataAvailable += (sender, e) => Print("ProbeDataAvailable " + e.ProbeId + " = " + Format(e.SignalData));
            debugger.ExecutionPausedForHighlightExecution += (sender, e) =>
            {
                Print("ExecutionPausedForHighlightExecution in " + function.RuntimeName + ": "
                    + (e.WireIdentifiers.Count == 0 ? "no wires" : string.Join(", ", e.WireIdentifiers.Select(w => w + " = " + Format(e.GetNewWireValue(w))))));
                e.Bookkeeper.DoneHandlingExecutionHighlighting();
            };
        }

        /// <summary>Does the next action asked for at a stop (resume when none is left).</summary>
        private void Act(LocalNativeDebugVI debugger, LocalNativeExecutableFunction function, string node)
        {
            string action = _actions.Count > 0 ? _actions.Dequeue() : "resume";
            Print("  do: " + action);
            if (action.StartsWith("probe=", StringComparison.Ordinal))
            {
                // The wire of the VI stopped in is probed in this run of it (this clone), another VI's in that VI.
                string wire = action.Substring("probe=".Length);
                if (Check(wire, BlockDiagramObjectType.Signal, out var owner))
                {
                    (ViName(wire) == function.RuntimeName ? debugger : owner).AddProbe(wire);
                }
                Act(debugger, function, node);
                return;
            }
            switch (action)
            {
                case "in": debugger.StepInHack(); break;
                case "over": debugger.StepOverHack(); break;
                case "out": debugger.ForceStepOut(); break;
                case "return": debugger.StepOutHack(1); break;
                case "clear":
                    debugger.ClearBreakpointAsync(node).ContinueWith(t => debugger.Resume());
                    break;
                case "pause":
                    debugger.Resume();
                    debugger.PauseWhenPossible();
                    break;
                default: debugger.Resume(); break;
            }
        }

        private void Print(string line)
        {
            lock (Events)
            {
                Events.Add(line);
                _out.WriteLine(line);
            }
        }

        private static string Format(object value)
        {
            switch (value)
            {
                case null: return "none";
                case string text: return "\"" + text + "\"";
                case IEnumerable items: return "[" + string.Join(", ", items.Cast<object>().Select(Format)) + "]";
                case IFormattable number: return number.ToString(null, CultureInfo.InvariantCulture);
                default: return value.ToString();
            }
        }
    }
}

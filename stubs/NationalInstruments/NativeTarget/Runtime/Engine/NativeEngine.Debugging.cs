// Stand-in for the runtime engine: breakpoints, probes, stepping, highlighting and debug maps.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>
    /// Debugging exports: per loaded VI, the breakpoints, probes and debug flags it keeps, and the run's
    /// stops. A run (on its own thread) calls <see cref="DebugBeforeNode"/> before each node and
    /// <see cref="DebugSignal"/> for each value a node puts on a wire. Nodes are named as the run names them
    /// (their "S" identifier, else "VI name@position"), wires by their "S", else "VI name@w" and their position.
    /// </summary>
    public sealed partial class NativeEngine
    {
        private readonly Dictionary<VIReference, DebugInfo> _debugInfo = new Dictionary<VIReference, DebugInfo>();
        private readonly object _debugGate = new object();
        private readonly Dictionary<IntPtr, Stepping> _stepping = new Dictionary<IntPtr, Stepping>();
        private uint _nextCookie;

        /// <summary>A step asked for at a stop (one per context): where the run stops next.</summary>
        private sealed class Stepping
        {
            public string Kind;
            public int Depth;
        }

        /// <summary>What the debugger has set on a loaded VI.</summary>
        public sealed class DebugInfo
        {
            public HashSet<string> Breakpoints { get; } = new HashSet<string>();
            public HashSet<string> ProbedSignals { get; } = new HashSet<string>();
            public HashSet<string> SingleStepClearedNodes { get; } = new HashSet<string>();
            public bool RetainWireValues { get; internal set; }
            public bool Highlighting { get; internal set; }
            public bool PauseRequested { get; internal set; }
            public bool CallerTempBreakpoint { get; internal set; }
            public string RunToNode { get; internal set; }
            /// <summary>The step asked for last: "in", "over", "out" or null.</summary>
            public string PendingStep { get; internal set; }
            /// <summary>Highlight cookies handed out and not yet finished.</summary>
            public HashSet<uint> OpenHighlightCookies { get; } = new HashSet<uint>();
            /// <summary>The node the run waits at while paused, else null.</summary>
            public string PendingNode { get; internal set; }
            /// <summary>The last value of each wire, kept while retaining wire values.</summary>
            public Dictionary<string, EngineValue> RetainedValues { get; } = new Dictionary<string, EngineValue>();
            /// <summary>Engine strings handed out for this VI (signal identifiers, nodes), kept while it is loaded.</summary>
            internal Dictionary<string, IntPtr> Strings { get; } = new Dictionary<string, IntPtr>();
            internal DebugView View;
        }

        /// <summary>The nodes and wires of a compiled VI's top diagram as the debugger names them.</summary>
        internal sealed class DebugView
        {
            /// <summary>The nodes in the order the run walks them, and their positions in the diagram.</summary>
            public readonly List<string> Nodes = new List<string>();
            public readonly List<int> Positions = new List<int>();
            public readonly List<string> Wires = new List<string>();
            public readonly List<long> WireSources = new List<long>();
            public readonly List<List<long>> WireSinks = new List<List<long>>();
            /// <summary>The node position of each node terminal.</summary>
            public readonly Dictionary<long, int> TerminalOwners = new Dictionary<long, int>();
            /// <summary>The terminals of each node.</summary>
            public readonly List<List<long>> Terminals = new List<List<long>>();
        }

        /// <summary>The debugging state of a loaded VI or clone, or null when the reference is not loaded.</summary>
        public DebugInfo FindDebugInfo(VIReference reference)
        {
            var vi = FindVIOrCloneOwner(reference, out _);
            lock (_lock)
            {
                if (vi == null)
                {
                    return null;
                }
                if (!_debugInfo.TryGetValue(reference, out var info))
                {
                    _debugInfo[reference] = info = new DebugInfo { View = ViewOf(vi.Name, vi.Flattened) };
                }
                return info;
            }
        }

        private MgErr WithDebugInfo(VIReference reference, Action<DebugInfo> change)
        {
            var info = FindDebugInfo(reference);
            if (info == null)
            {
                return MgErr.MgArgErr;
            }
            lock (_debugGate)
            {
                change(info);
                Monitor.PulseAll(_debugGate);
            }
            return MgErr.NoError;
        }

        /// <summary>Lets a paused run go on, stepping as <paramref name="step"/> says ("in", "over", "out" or null).</summary>
        private MgErr Continue(VIReference reference, string step) => WithDebugInfo(reference, i =>
        {
            if (step != null && i.PendingNode != null)
            {
                _stepping[FindVIOrCloneOwner(reference, out _).Context.Value] = new Stepping { Kind = step, Depth = GetCallStack(reference).Count };
            }
            i.PendingStep = step;
            i.PauseRequested = false;
            i.PendingNode = null;
        });

        public void NCGRegisterShowNodeCallback(NativeLVContext context, ShowNodeCallback callback) => Register(context, nameof(NCGRegisterShowNodeCallback), callback);

        public void NCGRegisterStartHilitingCallback(NativeLVContext context, StartHighlightingCallback callback) => Register(context, nameof(NCGRegisterStartHilitingCallback), callback);

        public NotifierReference NCGRegisterProbeDataAvailableCallback(NativeLVContext context, NotifyProbeDataAvailableCallback callback)
        {
            return Register(context, nameof(NCGRegisterProbeDataAvailableCallback), callback) == MgErr.NoError
                ? (NotifierReference)NextHandle()
                : default(NotifierReference);
        }

        public MgErr NCGQueryDebugState(VIReference reference, out int result)
        {
            var info = FindDebugInfo(reference);
            result = info == null ? 0 : (int)((info.PendingNode != null ? DebugState.Paused : 0)
                | (info.Highlighting ? DebugState.Highlighting : 0) | (info.Breakpoints.Count > 0 ? DebugState.HasBreakpoints : 0));
            return info == null ? MgErr.MgArgErr : MgErr.NoError;
        }

        public MgErr NCGSetBreakpoint(VIReference reference, string identifier) => WithDebugInfo(reference, i => i.Breakpoints.Add(identifier));

        public MgErr NCGClearBreakpoint(VIReference reference, string identifier) => WithDebugInfo(reference, i => i.Breakpoints.Remove(identifier));

        public MgErr NCGSetCallerTempBreakpoint(VIReference reference) => WithDebugInfo(reference, i => i.CallerTempBreakpoint = true);

        /// <summary>Probes a wire; with wire values retained, its last value is reported at once.</summary>
        public MgErr NCGMarkSignalProbed(VIReference reference, string signalIdentifier)
        {
            var error = WithDebugInfo(reference, i => i.ProbedSignals.Add(signalIdentifier));
            var info = FindDebugInfo(reference);
            EngineValue retained = null;
            lock (_debugGate)
            {
                info?.RetainedValues.TryGetValue(signalIdentifier, out retained);
            }
            if (retained != null)
            {
                NotifyProbe(reference, info, signalIdentifier, retained);
            }
            return error;
        }

        public MgErr NCGUnmarkSignalProbed(VIReference reference, string signalIdentifier) => WithDebugInfo(reference, i => i.ProbedSignals.Remove(signalIdentifier));

        public MgErr NCGSetRetainWireValues(VIReference reference, bool set) => WithDebugInfo(reference, i =>
        {
            i.RetainWireValues = set;
            if (!set)
            {
                i.RetainedValues.Clear();
            }
        });

        /// <summary>Turns highlighting on or off; off lets a run waiting for a highlight go on.</summary>
        public void NCGToggleHilite(VIReference reference, bool set) => WithDebugInfo(reference, i =>
        {
            i.Highlighting = set;
            if (!set)
            {
                i.OpenHighlightCookies.Clear();
            }
        });

        public MgErr NCGFinishedHiliting(VIReference reference, uint opaqueCookieArg)
        {
            bool finished = false;
            return WithDebugInfo(reference, i => finished = i.OpenHighlightCookies.Remove(opaqueCookieArg)) == MgErr.NoError && finished ? MgErr.NoError : MgErr.MgArgErr;
        }

        public MgErr NCGSetPaused(VIReference reference) => WithDebugInfo(reference, i => i.PauseRequested = true);

        public MgErr NCGResumeVirtualInstrument(VIReference reference) => Continue(reference, null);

        /// <summary>Goes on and stops before <paramref name="nodeIdentifier"/>; with none, after the VI returns to its caller when a caller breakpoint is set.</summary>
        public MgErr NCGRunAndPause(VIReference reference, string nodeIdentifier)
        {
            var info = FindDebugInfo(reference);
            bool toCaller = info != null && nodeIdentifier == null && info.CallerTempBreakpoint;
            WithDebugInfo(reference, i => { i.RunToNode = nodeIdentifier; i.CallerTempBreakpoint = false; });
            return Continue(reference, toCaller ? "out" : null);
        }

        public MgErr NCGClearSingleStepDebugFlag(VIReference reference, string identifier) => WithDebugInfo(reference, i => i.SingleStepClearedNodes.Add(identifier));

        public MgErr NCGStepIn(VIReference reference) => Continue(reference, "in");

        public MgErr NCGStepOver(VIReference reference) => Continue(reference, "over");

        public MgErr NCGForceStepOutDebugging(VIReference reference) => Continue(reference, "out");

        /// <summary>The node a paused VI waits at; engine memory the caller does not free (zero when not paused).</summary>
        public IntPtr NCGGetPendingNode(VIReference reference)
        {
            var info = FindDebugInfo(reference);
            return info?.PendingNode == null ? IntPtr.Zero : EngineString(info, info.PendingNode);
        }

        /// <summary>The node the run walks before the given one in its VI; engine memory the caller does not free (zero for the first or an unknown node).</summary>
        public IntPtr NCGPrecedentNode(VIReference reference, string identifier)
        {
            var info = FindDebugInfo(reference);
            int position = info?.View.Nodes.IndexOf(identifier) ?? -1;
            return position > 0 ? EngineString(info, info.View.Nodes[position - 1]) : IntPtr.Zero;
        }

        /// <summary>
        /// The run's stop before a node: at a breakpoint, at the node asked to run to, on a pause asked for, or
        /// at the next node a step reaches (in: any; over: not deeper in the call chain; out: in a caller). It
        /// reports the VI paused, calls ShowNode and waits to be resumed or stepped. With highlighting on it then
        /// calls StartHighlighting with the values on the node's input wires and waits for the finished cookie.
        /// </summary>
        public void DebugBeforeNode(VIReference reference, int position, IReadOnlyDictionary<long, EngineValue> signals)
        {
            var info = FindDebugInfo(reference);
            var vi = FindVIOrCloneOwner(reference, out _);
            position = info?.View.Positions.IndexOf(position) ?? -1;
            if (position < 0)
            {
                return;
            }
            string node = info.View.Nodes[position];
            int depth = GetCallStack(reference).Count;
            bool stop;
            lock (_debugGate)
            {
                _stepping.TryGetValue(vi.Context.Value, out var step);
                stop = info.Breakpoints.Contains(node) || info.RunToNode == node || info.PauseRequested
                    || (step != null && !info.SingleStepClearedNodes.Contains(node)
                        && (step.Kind == "in" || (step.Kind == "over" ? depth <= step.Depth : depth < step.Depth)));
                if (stop)
                {
                    _stepping.Remove(vi.Context.Value);
                    info.RunToNode = null;
                    info.PauseRequested = false;
                    info.PendingNode = node;
                }
            }
            if (stop)
            {
                SetExecutionState(reference, ExecutionState.RunningButPaused, depth == 1);
                (Callback(vi, nameof(NCGRegisterShowNodeCallback)) as ShowNodeCallback)?.Invoke(MarshallableIdOf(reference), node, true);
                WaitWhile(() => info.PendingNode != null);
                SetExecutionState(reference, ExecutionState.Running, depth == 1);
            }
            var highlight = Callback(vi, nameof(NCGRegisterStartHilitingCallback)) as StartHighlightingCallback;
            if (info.Highlighting && highlight != null)
            {
                var inputs = Enumerable.Range(0, info.View.Wires.Count)
                    .Where(w => info.View.WireSinks[w].Intersect(info.View.Terminals[position]).Any() && signals.ContainsKey(info.View.WireSources[w]))
                    .Select(w => SignalData(info, info.View.Wires[w], signals[info.View.WireSources[w]])).ToArray();
                uint cookie;
                lock (_debugGate)
                {
                    info.OpenHighlightCookies.Add(cookie = ++_nextCookie);
                }
                highlight(MarshallableIdOf(reference), inputs.Length, inputs, cookie);
                WaitWhile(() => info.OpenHighlightCookies.Contains(cookie));
                Array.ForEach(inputs, s => FreeSignalData(s, FindType(s.DataTdr), true));
            }
        }

        /// <summary>A run of <paramref name="topLevel"/> ended: a step it was asked for and that reached no node ends with it.</summary>
        public void EndOfRun(VIReference topLevel)
        {
            var vi = FindVIOrCloneOwner(topLevel, out _);
            lock (_debugGate)
            {
                _stepping.Remove(vi.Context.Value);
            }
        }

        /// <summary>A node put <paramref name="value"/> on the wire from <paramref name="terminal"/>: kept when retaining, reported when probed.</summary>
        public void DebugSignal(VIReference reference, long terminal, EngineValue value)
        {
            var info = FindDebugInfo(reference);
            int wire = info?.View.WireSources.IndexOf(terminal) ?? -1;
            if (wire < 0)
            {
                return;
            }
            string id = info.View.Wires[wire];
            bool probed;
            lock (_debugGate)
            {
                if (info.RetainWireValues)
                {
                    info.RetainedValues[id] = value;
                }
                probed = info.ProbedSignals.Contains(id);
            }
            if (probed)
            {
                NotifyProbe(reference, info, id, value);
            }
        }

        private void NotifyProbe(VIReference reference, DebugInfo info, string signal, EngineValue value)
        {
            var probe = Callback(FindVIOrCloneOwner(reference, out _), nameof(NCGRegisterProbeDataAvailableCallback)) as NotifyProbeDataAvailableCallback;
            if (probe != null)
            {
                var data = SignalData(info, signal, value);
                var type = FindType(data.DataTdr);
                probe(MarshallableIdOf(reference), data);
                FreeSignalData(data, type, false);
            }
        }

        private Delegate Callback(LoadedVI vi, string export)
        {
            lock (_lock)
            {
                Delegate callback = null;
                FindContext(vi.Context)?.Callbacks.TryGetValue(export, out callback);
                return callback;
            }
        }

        private void WaitWhile(Func<bool> condition)
        {
            lock (_debugGate)
            {
                while (condition())
                {
                    Monitor.Wait(_debugGate);
                }
            }
        }

        /// <summary>A zero-terminated UTF-8 copy of <paramref name="text"/> the engine keeps for the VI (the same pointer each time).</summary>
        private static IntPtr EngineString(DebugInfo info, string text)
        {
            lock (info.Strings)
            {
                if (!info.Strings.TryGetValue(text, out var pointer))
                {
                    byte[] bytes = Encoding.UTF8.GetBytes(text + "\0");
                    pointer = Marshal.AllocHGlobal(bytes.Length);
                    Marshal.Copy(bytes, 0, pointer, bytes.Length);
                    info.Strings[text] = pointer;
                }
                return pointer;
            }
        }

        /// <summary>A signal's value as engine data of a new type reference.</summary>
        private SignalDataInfo SignalData(DebugInfo info, string signal, EngineValue value)
        {
            var tdr = NewType(value.TypeText);
            IntPtr data = DSNewPClr((UIntPtr)(uint)FindType(tdr).Size);
            using (var reader = new BinaryReader(new MemoryStream(value.Data)))
            {
                FindType(tdr).Unflatten(reader, data, this);
            }
            return new SignalDataInfo(EngineString(info, signal), tdr, data);
        }

        /// <summary>Frees a signal's data of <paramref name="type"/> (and its type reference, unless the receiver disposed of it).</summary>
        private void FreeSignalData(SignalDataInfo signal, EngineType type, bool disposeType)
        {
            type.Release(signal.DataPointer, this);
            DSDisposePointer(signal.DataPointer);
            if (disposeType)
            {
                DisposeType(signal.DataTdr);
            }
        }

        /// <summary>The top diagram of a flattened VI: its nodes (in the run's order), wires and their terminals, named as the run names them (under the VI's own name when <paramref name="viName"/> is null).</summary>
        private static DebugView ViewOf(string viName, byte[] flattened)
        {
            var view = new DebugView();
            Dictionary<string, object> dfir;
            try
            {
                using (var reader = new BinaryReader(new MemoryStream(flattened ?? new byte[0]), Encoding.UTF8))
                {
                    dfir = reader.ReadString() == FlattenedVIMagic ? EngineJson.Parse(reader.ReadString()) as Dictionary<string, object> : null;
                }
            }
            catch (Exception e) when (e is EndOfStreamException || e is FormatException)
            {
                return view;
            }
            viName = viName ?? (dfir != null && dfir.TryGetValue("name", out var name) ? name as string : null);
            string Name(Dictionary<string, object> json, string otherwise) => json.TryGetValue("S", out var s) && !string.IsNullOrEmpty(s as string) ? (string)s : otherwise;
            var diagram = Objects(dfir, "D").FirstOrDefault();
            foreach (var node in DataflowOrder(diagram))
            {
                view.Positions.Add((int)(long)node["@"]);
                view.Nodes.Add(Name(node, viName + "@" + node["@"]));
                view.Terminals.Add(TerminalsOf(node).ToList());
                view.Terminals.Last().ForEach(terminal => view.TerminalOwners[terminal] = view.Nodes.Count - 1);
            }
            foreach (var wire in Objects(diagram, "W"))
            {
                var terminals = ((List<object>)wire["T"]).Cast<long>().ToList();
                view.Wires.Add(Name(wire, viName + "@w" + view.Wires.Count));
                view.WireSources.Add(terminals[0]);
                view.WireSinks.Add(terminals.Skip(1).ToList());
            }
            return view;
        }

        private DebugView ViewOf(NativeFlattenedObjectBuffer flattenedVI) =>
            ViewOf(null, flattenedVI.Value == IntPtr.Zero ? null : ReadHandle(flattenedVI.Value));

        /// <summary>Names are the nodes' then the wires' (source uid = position; wires after the nodes).</summary>
        public MgErr NCGGetSourceUidToStringIdentifier(NativeFlattenedObjectBuffer flattenedVI, ref int size, ref IntPtr array)
        {
            var view = ViewOf(flattenedVI);
            var names = view.Nodes.Concat(view.Wires).ToList();
            size = names.Count;
            array = size == 0 ? IntPtr.Zero : Marshal.AllocCoTaskMem(size * IntPtr.Size);
            for (int i = 0; i < size; i++)
            {
                byte[] bytes = Encoding.UTF8.GetBytes(names[i] + "\0");
                IntPtr text = Marshal.AllocCoTaskMem(bytes.Length);
                Marshal.Copy(bytes, 0, text, bytes.Length);
                Marshal.WriteIntPtr(array, i * IntPtr.Size, text);
            }
            return MgErr.NoError;
        }

        /// <summary>Per wire: its uid, its source terminal, the number of nodes it feeds and their uids.</summary>
        public MgErr NCGGetSignalUidToWireInfo(NativeFlattenedObjectBuffer flattenedVI, ref int size, ref IntPtr array)
        {
            var view = ViewOf(flattenedVI);
            return DebugMap(Enumerable.Range(0, view.Wires.Count).SelectMany(w =>
            {
                var fed = view.WireSinks[w].Where(view.TerminalOwners.ContainsKey).Select(t => view.TerminalOwners[t]).Distinct().ToList();
                return new[] { view.Nodes.Count + w, (int)view.WireSources[w], fed.Count }.Concat(fed);
            }), ref size, ref array);
        }

        /// <summary>Debug index d is after node d - 1 and before node d (index 0 is after no node: a uid past the names).</summary>
        public MgErr NCGGetNodeAfterDebugIndexToNodeUid(NativeFlattenedObjectBuffer flattenedVI, ref int size, ref IntPtr array)
        {
            var view = ViewOf(flattenedVI);
            return DebugMap(new[] { view.Nodes.Count + view.Wires.Count }.Concat(Enumerable.Range(0, view.Nodes.Count)), ref size, ref array);
        }

        public MgErr NCGGetUidToBeforeDebugIndex(NativeFlattenedObjectBuffer flattenedVI, ref int size, ref IntPtr array) =>
            DebugMap(Enumerable.Range(0, ViewOf(flattenedVI).Nodes.Count).SelectMany(n => new[] { n, n }), ref size, ref array);

        /// <summary>Per wire (its signal index): its source terminal and the debug index after the node that sets it.</summary>
        public MgErr NCGGetSignalDebugIndexToSignalInfo(NativeFlattenedObjectBuffer flattenedVI, ref int size, ref IntPtr array)
        {
            var view = ViewOf(flattenedVI);
            return DebugMap(view.WireSources.SelectMany(t => new[] { (int)t, view.TerminalOwners.TryGetValue(t, out int n) ? n + 1 : 0 }), ref size, ref array);
        }

        /// <summary>A map handed out as ints in COM task memory, which the plug-in frees (nothing for an empty map).</summary>
        private static MgErr DebugMap(IEnumerable<int> values, ref int size, ref IntPtr array)
        {
            int[] ints = values.ToArray();
            size = ints.Length;
            array = size == 0 ? IntPtr.Zero : Marshal.AllocCoTaskMem(size * 4);
            if (size > 0)
            {
                Marshal.Copy(ints, 0, array, size);
            }
            return MgErr.NoError;
        }
    }
}

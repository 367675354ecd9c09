// Stand-in for the runtime engine: running a loaded VI. The run walks the compiled VI's top diagram one node at a
// time, in the order the plug-in serialized them, and passes each constant's and control's value along the wires it
// feeds; no primitive is computed. Sub-VI calls run the loaded callee (a reentrant one as the clone of that call
// site), a call into a library not on the allowed list (once one was given) or of a VI not loaded stops the run with
// an execution error, and an Open VI Reference node asks the plug-in to deploy the named VI from source.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>Run exports: the values of each VI's data items and the walk over its nodes.</summary>
    public sealed partial class NativeEngine
    {
        private readonly Dictionary<VIReference, Dictionary<string, EngineValue>> _dataValues = new Dictionary<VIReference, Dictionary<string, EngineValue>>();

        /// <summary>A value as the engine passes it along: its type text and its data in the engine's flat form.</summary>
        public sealed class EngineValue
        {
            public EngineValue(string typeText, byte[] data)
            {
                TypeText = typeText;
                Data = data;
            }

            public string TypeText { get; }

            public byte[] Data { get; }
        }

        /// <summary>Called before each node a run walks: the VI or clone and the node (its "S" identifier, else its position).</summary>
        public Action<VIReference, string> BeforeNode { get; set; }

        /// <summary>The values of a VI's or clone's data items by name, as its last run left them (its defaults before).</summary>
        public IReadOnlyDictionary<string, EngineValue> GetDataValues(VIReference reference)
        {
            var vi = FindVIOrCloneOwner(reference, out _);
            return vi == null ? new Dictionary<string, EngineValue>() : DataValuesOf(reference, ReadCompiled(vi.Flattened));
        }

        /// <summary>Runs a loaded VI as the top of a run; its state goes Running, then Idle (ExecutionError when the run failed).</summary>
        public MgErr RunVI(VIReference reference)
        {
            if (FindVIOrCloneOwner(reference, out _) == null)
            {
                return MgErr.MgArgErr;
            }
            SetExecutionState(reference, ExecutionState.Running, true);
            MgErr error = Walk(reference, reference, null);
            EndOfRun(reference); // debugging: a step that reached no node ends with the run (NativeEngine.Debugging.cs)
            SetExecutionState(reference, error == MgErr.NoError ? ExecutionState.Idle : ExecutionState.ExecutionError, false);
            return error;
        }

        /// <summary>A compiled VI read back: its serialized DFIR and its values by index.</summary>
        private sealed class CompiledVI
        {
            public Dictionary<string, object> Dfir;
            public readonly Dictionary<long, EngineValue> Values = new Dictionary<long, EngineValue>();
        }

        /// <summary>The compiled VI in a flattened VI as NCGCompile made it; null for other data.</summary>
        private static CompiledVI ReadCompiled(byte[] flattened)
        {
            var compiled = new CompiledVI();
            using (var reader = new BinaryReader(new MemoryStream(flattened), Encoding.UTF8))
            {
                try
                {
                    if (reader.ReadString() != FlattenedVIMagic)
                    {
                        return null;
                    }
                }
                catch (EndOfStreamException)
                {
                    return null;
                }
                compiled.Dfir = EngineJson.Parse(reader.ReadString()) as Dictionary<string, object>;
                reader.ReadString();
                for (int count = reader.ReadInt32(); count > 0; count--)
                {
                    long index = reader.ReadInt32();
                    string type = reader.ReadString();
                    compiled.Values[index] = new EngineValue(type, reader.ReadBytes(reader.ReadInt32()));
                }
            }
            return compiled;
        }

        private static IEnumerable<Dictionary<string, object>> Objects(Dictionary<string, object> json, string key) =>
            json != null && json.TryGetValue(key, out var list) && list is List<object> items ? items.OfType<Dictionary<string, object>>() : Enumerable.Empty<Dictionary<string, object>>();

        private static long Number(Dictionary<string, object> json, string key, long otherwise = -1) =>
            json.TryGetValue(key, out var value) && value is long number ? number : otherwise;

        private Dictionary<string, EngineValue> DataValuesOf(VIReference reference, CompiledVI compiled)
        {
            lock (_lock)
            {
                if (!_dataValues.TryGetValue(reference, out var values))
                {
                    values = new Dictionary<string, EngineValue>();
                    foreach (var item in Objects(compiled?.Dfir, "I"))
                    {
                        if (compiled.Values.TryGetValue(Number(item, "v"), out var value))
                        {
                            values[(string)item["n"]] = value;
                        }
                    }
                    _dataValues[reference] = values;
                }
                return values;
            }
        }

        /// <summary>Walks the top diagram of a VI or clone; <paramref name="inputs"/> are the caller's values by connector pane index.</summary>
        private MgErr Walk(VIReference reference, VIReference topLevel, Dictionary<long, EngineValue> inputs)
        {
            var vi = FindVIOrCloneOwner(reference, out _);
            var compiled = ReadCompiled(vi.Flattened);
            if (compiled == null)
            {
                return RunError(topLevel, reference, vi.Name, MgErr.InvalidFile, "The VI " + vi.Name + " holds no compiled VI.");
            }
            var values = DataValuesOf(reference, compiled);
            var items = Objects(compiled.Dfir, "I").ToList();
            foreach (var item in items.Where(i => inputs != null && inputs.ContainsKey(Number(i, "i"))))
            {
                values[(string)item["n"]] = inputs[Number(item, "i")];
            }
            var diagram = Objects(compiled.Dfir, "D").FirstOrDefault();
            var sinks = Objects(diagram, "W").Select(w => ((List<object>)w["T"]).Cast<long>().ToList())
                .ToLookup(t => t[0], t => t.Skip(1));
            var signals = new Dictionary<long, EngineValue>();
            void Emit(long terminal, EngineValue value)
            {
                signals[terminal] = value;
                foreach (var sink in sinks[terminal].SelectMany(s => s))
                {
                    signals[sink] = value;
                }
                DebugSignal(reference, terminal, value); // debugging's probes (NativeEngine.Debugging.cs)
            }
            EngineValue Input(Dictionary<string, object> terminal) =>
                signals.TryGetValue(Number(terminal, "I"), out var value) ? value : null;

            foreach (var node in DataflowOrder(diagram))
            {
                string nodeId = node.TryGetValue("S", out var s) && !string.IsNullOrEmpty(s as string) ? (string)s : vi.Name + "@" + node["@"];
                BeforeNode?.Invoke(reference, nodeId);
                DebugBeforeNode(reference, (int)(long)node["@"], signals); // debugging's stops (NativeEngine.Debugging.cs)
                var outputs = Objects(node, "o").ToList();
                var ins = Objects(node, "i").ToList();
                switch (node["t"] as string)
                {
                    case "data" when outputs.Count > 0 && values.TryGetValue((string)node["n"], out var control):
                        Emit(Number(outputs[0], "I"), control);
                        Record(reference, (string)node["n"], control);
                        break;
                    case "data" when ins.Count > 0 && Input(ins[0]) != null:
                        values[(string)node["n"]] = Input(ins[0]);
                        Record(reference, (string)node["n"], Input(ins[0]));
                        break;
                    case "constant" when outputs.Count > 0 && compiled.Values.TryGetValue(Number(node, "v"), out var constant):
                        Emit(Number(outputs[0], "I"), constant);
                        break;
                    case "callLib":
                        string library = node.TryGetValue("l", out var l) ? l as string : null;
                        if (library != null && WhitelistedDlls?.Contains(Path.GetFileName(library), StringComparer.OrdinalIgnoreCase) == false)
                        {
                            return RunError(topLevel, reference, nodeId, MgErr.LibraryNotAllowed, "The library " + library + " is not on the list of libraries VIs may call.");
                        }
                        break;
                    case "subvi":
                        var error = CallSubVI(node, nodeId, reference, topLevel, vi.Context, Input, Emit);
                        if (error != MgErr.NoError)
                        {
                            return error;
                        }
                        break;
                    case "primitive" when Number(node, "p") == Dfir.OpenVIReferencePrimitive.OpenVIReferenceId:
                        var name = ins.Count > 0 ? Input(ins[0]) : null;
                        var opened = OpenVIReferenceByName(vi, name == null ? string.Empty : Encoding.UTF8.GetString(name.Data, 4, name.Data.Length - 4), out _);
                        if (opened != MgErr.NoError)
                        {
                            return RunError(topLevel, reference, nodeId, opened, "Open VI Reference could not open " + (name == null ? "a VI without a name" : "the VI named by the node") + ".");
                        }
                        break;
                }
            }
            return MgErr.NoError;
        }

        /// <summary>The terminals of a node: the objects with an "I" in its "i", "o" and "P" lists (and in those of objects it holds, e.g. "ft").</summary>
        private static IEnumerable<long> TerminalsOf(Dictionary<string, object> node) =>
            new[] { "i", "o", "P" }.SelectMany(key => Objects(node, key)).Select(t => Number(t, "I"))
                .Concat(node.Values.OfType<Dictionary<string, object>>().SelectMany(TerminalsOf));

        /// <summary>
        /// The nodes of a diagram in the order they serialized, each moved after the nodes that feed its wired inputs
        /// (a node whose feeders are never done, e.g. in a cycle, comes in its own place). Each node gets its position as "@".
        /// </summary>
        private static IEnumerable<Dictionary<string, object>> DataflowOrder(Dictionary<string, object> diagram)
        {
            var pending = Objects(diagram, "N").ToList();
            var owner = new Dictionary<long, Dictionary<string, object>>();
            for (int i = 0; i < pending.Count; i++)
            {
                pending[i]["@"] = (long)i;
                TerminalsOf(pending[i]).ToList().ForEach(t => owner[t] = pending[i]);
            }
            var sourceOf = new Dictionary<long, long>();
            foreach (var wire in Objects(diagram, "W").Select(w => ((List<object>)w["T"]).Cast<long>().ToList()))
            {
                wire.Skip(1).ToList().ForEach(sink => sourceOf[sink] = wire[0]);
            }
            bool Ready(Dictionary<string, object> node) => TerminalsOf(node).All(t =>
                !sourceOf.TryGetValue(t, out var source) || !owner.TryGetValue(source, out var feeder) || feeder == node || !pending.Contains(feeder));
            while (pending.Count > 0)
            {
                var next = pending.FirstOrDefault(Ready) ?? pending[0];
                pending.Remove(next);
                yield return next;
            }
        }

        private MgErr CallSubVI(Dictionary<string, object> node, string nodeId, VIReference caller, VIReference topLevel, NativeLVContext context,
            Func<Dictionary<string, object>, EngineValue> input, Action<long, EngineValue> emit)
        {
            string calleeName = node["name"] as string;
            LoadedVI callee;
            lock (_lock)
            {
                callee = _vis.Values.FirstOrDefault(v => v.Name == calleeName && v.Context == context);
            }
            if (callee == null)
            {
                return RunError(topLevel, caller, nodeId, MgErr.VINotInMemory, "The VI " + calleeName + " is not loaded.");
            }
            var calleeCompiled = ReadCompiled(callee.Flattened);
            VIReference running = callee.Reference;
            if (calleeCompiled != null && Number(calleeCompiled.Dfir, "r", 0) != 0)
            {
                int clone = NCGGetCloneNumberForReferencedVIorClone(caller, callee.Reference, nodeId);
                running = callee.Clones[clone];
            }
            var parameters = Objects(node, "P").ToList();
            var inputs = parameters.Where(p => Number(p, "d") == (int)Dfir.Direction.Input && input(p) != null).ToDictionary(p => Number(p, "i"), p => input(p));
            SetCaller(running, caller, nodeId);
            SetExecutionState(running, ExecutionState.Running, false);
            MgErr error = Walk(running, topLevel, inputs);
            SetExecutionState(running, error == MgErr.NoError ? ExecutionState.Idle : ExecutionState.ExecutionError, false);
            ClearCaller(running);
            var calleeValues = DataValuesOf(running, calleeCompiled);
            var byPane = Objects(calleeCompiled?.Dfir, "I").Where(i => calleeValues.ContainsKey((string)i["n"])).ToDictionary(i => Number(i, "i"), i => calleeValues[(string)i["n"]]);
            foreach (var output in parameters.Where(p => Number(p, "d") == (int)Dfir.Direction.Output && byPane.ContainsKey(Number(p, "i"))))
            {
                emit(Number(output, "I"), byPane[Number(output, "i")]);
            }
            return error;
        }

        /// <summary>Asks the plug-in (the VI server callback of the context) for the VI named <paramref name="viName"/> in the caller's component.</summary>
        private MgErr OpenVIReferenceByName(LoadedVI caller, string viName, out VIReference opened)
        {
            opened = VIReference.Zero;
            Delegate callback;
            lock (_lock)
            {
                FindContext(caller.Context).Callbacks.TryGetValue(nameof(NCGSetVIServerCallbacks), out callback);
            }
            if (callback == null)
            {
                return MgErr.MgArgErr;
            }
            var arguments = new object[] { viName, RuntimeNameHelper.GetComponentNameFromRuntimeString(caller.Name), true, true, null };
            var error = (MgErr)callback.DynamicInvoke(arguments);
            opened = arguments[4] is VIReference reference ? reference : VIReference.Zero;
            return error == MgErr.NoError && opened == VIReference.Zero ? MgErr.MgArgErr : error;
        }

        /// <summary>Records a run's error and tells the plug-in through its context's callbacks.</summary>
        private MgErr RunError(VIReference topLevel, VIReference source, string nodeId, MgErr code, string message)
        {
            var vi = FindVIOrCloneOwner(source, out _);
            vi.ErrorMessage = message;
            FindLifetimeCallbacks(vi.Context)?.ExecutionError?.Invoke(MarshallableIdOf(topLevel), MarshallableIdOf(source), nodeId, code, message);
            return code;
        }
    }
}

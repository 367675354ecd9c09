// Stand-in for the runtime engine: the lifetime callbacks of a context, the execution state of
// loaded VIs and clones, their call chains and the shared libraries running VIs may call.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>Lifetime, state and call-chain exports.</summary>
    public sealed partial class NativeEngine
    {
        private readonly Dictionary<IntPtr, LifetimeCallbacks> _lifetimeCallbacks = new Dictionary<IntPtr, LifetimeCallbacks>();
        private readonly Dictionary<VIReference, ExecutionState> _executionStates = new Dictionary<VIReference, ExecutionState>();
        private readonly Dictionary<VIReference, KeyValuePair<VIReference, string>> _callers = new Dictionary<VIReference, KeyValuePair<VIReference, string>>();
        private HashSet<string> _whitelistedDlls;

        /// <summary>The callbacks by which the engine tells the runtime's side about the VIs of a context.</summary>
        public sealed class LifetimeCallbacks
        {
            /// <summary>The managed executable of a VI, or null.</summary>
            public Func<MarshallableExecutableId, object> GetExecutable { get; set; }

            /// <summary>A run met an error: top-level VI, VI where it happened, node, code, message.</summary>
            public Action<MarshallableExecutableId, MarshallableExecutableId, string, MgErr, string> ExecutionError { get; set; }

            /// <summary>A VI or clone was loaded.</summary>
            public Action<VIReference, MarshallableExecutableId> AddedToTestSet { get; set; }

            /// <summary>The engine is done with a VI's or clone's data.</summary>
            public Action<MarshallableExecutableId> RemovedFromTestSet { get; set; }

            /// <summary>A VI's or clone's state changed; true when it runs as the top of the run.</summary>
            public Action<MarshallableExecutableId, ExecutionState, bool> ExecutionStateChanged { get; set; }

            /// <summary>Whether errors no one wired are to be reported (null: not asked for).</summary>
            public Func<bool> AutomaticErrorHandling { get; set; }
        }

        public MgErr NCGRegisterLifetimeCallbacks(NativeLVContext context, LifetimeCallbacks callbacks)
        {
            if (FindContext(context) == null)
            {
                return MgErr.MgArgErr;
            }
            lock (_lock)
            {
                _lifetimeCallbacks[context.Value] = callbacks;
            }
            return MgErr.NoError;
        }

        public MgErr NCGUnregisterLifetimeCallbacks(NativeLVContext context)
        {
            lock (_lock)
            {
                return _lifetimeCallbacks.Remove(context.Value) ? MgErr.NoError : MgErr.MgArgErr;
            }
        }

        /// <summary>The lifetime callbacks registered on a context, or null.</summary>
        public LifetimeCallbacks FindLifetimeCallbacks(NativeLVContext context)
        {
            lock (_lock)
            {
                return _lifetimeCallbacks.TryGetValue(context.Value, out var found) ? found : null;
            }
        }

        /// <summary>The loaded VI a reference names (the VI itself or one of its clones) and the clone number (0: the VI).</summary>
        public LoadedVI FindVIOrCloneOwner(VIReference reference, out int cloneNumber)
        {
            lock (_lock)
            {
                cloneNumber = 0;
                if (_vis.TryGetValue(reference, out var vi))
                {
                    return vi;
                }
                foreach (var owner in _vis.Values)
                {
                    foreach (var clone in owner.Clones.Where(c => c.Value == reference))
                    {
                        cloneNumber = clone.Key;
                        return owner;
                    }
                }
                return null;
            }
        }

        /// <summary>How the engine names the VI or clone of a reference in its callbacks.</summary>
        public MarshallableExecutableId MarshallableIdOf(VIReference reference)
        {
            var vi = FindVIOrCloneOwner(reference, out int cloneNumber);
            return vi == null
                ? default(MarshallableExecutableId)
                : new MarshallableExecutableId(vi.Name, cloneNumber, vi.Context, RuntimeNameHelper.GetComponentNameFromRuntimeString(vi.Name));
        }

        public int NCGGetExecutionState(VIReference reference)
        {
            lock (_lock)
            {
                return _executionStates.TryGetValue(reference, out var state) ? (int)state : (int)ExecutionState.Idle;
            }
        }

        /// <summary>Records a VI's or clone's state and tells the runtime's side through its context's callbacks.</summary>
        public void SetExecutionState(VIReference reference, ExecutionState state, bool asTopLevel)
        {
            var vi = FindVIOrCloneOwner(reference, out _);
            lock (_lock)
            {
                _executionStates[reference] = state;
            }
            var callbacks = vi == null ? null : FindLifetimeCallbacks(vi.Context);
            callbacks?.ExecutionStateChanged?.Invoke(MarshallableIdOf(reference), state, asTopLevel);
        }

        public MgErr NCGAbortVirtualInstrument(VIReference reference)
        {
            if (FindVIOrCloneOwner(reference, out _) == null)
            {
                return MgErr.MgArgErr;
            }
            SetExecutionState(reference, ExecutionState.Idle, false);
            return MgErr.NoError;
        }

        /// <summary>Drops the state and caller of a VI or clone (call under the lock).</summary>
        private void ForgetExecutionState(VIReference reference)
        {
            _executionStates.Remove(reference);
            _callers.Remove(reference);
        }

        /// <summary>Records that <paramref name="caller"/> called <paramref name="callee"/> from the node <paramref name="callSite"/>.</summary>
        public void SetCaller(VIReference callee, VIReference caller, string callSite)
        {
            lock (_lock)
            {
                _callers[callee] = new KeyValuePair<VIReference, string>(caller, callSite);
            }
        }

        /// <summary>Forgets who called <paramref name="callee"/> (its call returned).</summary>
        public void ClearCaller(VIReference callee)
        {
            lock (_lock)
            {
                _callers.Remove(callee);
            }
        }

        /// <summary>
        /// The call chain that leads to a VI or clone, outermost first and the VI itself last; each
        /// entry names the node of its caller that called it.
        /// </summary>
        public IReadOnlyList<CallStackEntry> GetCallStack(VIReference reference)
        {
            var entries = new List<CallStackEntry>();
            var seen = new HashSet<VIReference>();
            for (VIReference current = reference; current != VIReference.Zero && seen.Add(current);)
            {
                var vi = FindVIOrCloneOwner(current, out int cloneNumber);
                if (vi == null)
                {
                    break;
                }
                KeyValuePair<VIReference, string> caller;
                bool called;
                lock (_lock)
                {
                    called = _callers.TryGetValue(current, out caller);
                }
                entries.Insert(0, new CallStackEntry(vi.Name, called ? caller.Value : null, cloneNumber,
                    RuntimeNameHelper.GetComponentNameFromRuntimeString(vi.Name)));
                current = called ? caller.Key : VIReference.Zero;
            }
            return entries;
        }

        public void NCGAddWhitelistedDlls(string[] libraryNames, int count)
        {
            lock (_lock)
            {
                (_whitelistedDlls = _whitelistedDlls ?? new HashSet<string>(StringComparer.OrdinalIgnoreCase)).UnionWith(libraryNames.Take(count));
            }
        }

        public void NCGResetWhitelistedDlls()
        {
            lock (_lock)
            {
                _whitelistedDlls = null;
            }
        }

        /// <summary>The shared libraries running VIs may call; null while no list was given, when they may call any.</summary>
        public IReadOnlyCollection<string> WhitelistedDlls
        {
            get
            {
                lock (_lock)
                {
                    return _whitelistedDlls?.ToList();
                }
            }
        }

        /// <summary>The reference external code uses for the application instance of a context: the context's handle.</summary>
        public IntPtr NCGGetApplicationReference(NativeLVContext context) => FindContext(context) == null ? IntPtr.Zero : context.Value;
    }
}

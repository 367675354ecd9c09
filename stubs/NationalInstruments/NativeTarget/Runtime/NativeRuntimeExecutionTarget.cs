// Stand-in for the runtime engine's managed side: the runtime's half of a native execution target.
// It holds the map of deployed executables and the context, and creates clone executables.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Runtime.Marshaling;
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>
    /// The runtime's half of a native execution target: the executables deployed to it by id, and
    /// the engine context. An id that is not in the map is created when <see cref="CreateNativeExecutable"/>
    /// can make it (a clone of a loaded VI); the creation is announced through <see cref="ExecutableCreatedEventHandler"/>.
    /// </summary>
    public abstract class NativeRuntimeExecutionTarget : IRuntimeExecutionTarget
    {
        private static readonly Dictionary<IntPtr, INativeRuntimeExecutionTarget> _targetContextMap = new Dictionary<IntPtr, INativeRuntimeExecutionTarget>();
        private readonly Dictionary<NativeExecutableId, NativeTopLevelPanelExecutable> _executables = new Dictionary<NativeExecutableId, NativeTopLevelPanelExecutable>();
        private readonly IJsonTypeSerialization _serializer;
        private NativeMarshal _marshaler;

        protected NativeRuntimeExecutionTarget(ICompositionHost host, IJsonTypeSerialization serializer)
        {
            Host = host;
            _serializer = serializer;
        }

        public ICompositionHost Host { get; }

        /// <summary>The engine context of the target.</summary>
        public NativeLVContext LVContext { get; set; }

        /// <summary>Moves values between managed objects and engine data of the target's context.</summary>
        public NativeMarshal Marshaler
        {
            get
            {
                if (_marshaler == null || _marshaler.Context != LVContext)
                {
                    _marshaler = new NativeMarshal(NativeRuntimeExecutionLibrary.Instance, _serializer, LVContext);
                }
                return _marshaler;
            }
        }

        /// <summary>Raised when the runtime created an executable by itself.</summary>
        public event EventHandler<ExecutableCreatedEventArgs> ExecutableCreatedEventHandler;

        /// <summary>Records the target that owns a context.</summary>
        public void AddToTargetContextMap(IntPtr context, INativeRuntimeExecutionTarget target)
        {
            lock (_targetContextMap)
            {
                _targetContextMap[context] = target;
            }
        }

        public void RemoveFromTargetContextMap(IntPtr context)
        {
            lock (_targetContextMap)
            {
                _targetContextMap.Remove(context);
            }
        }

        /// <summary>Puts the executable in the map; gives the one it replaced, or null.</summary>
        public NativeTopLevelPanelExecutable AddExecutable(NativeExecutableId id, NativeTopLevelPanelExecutable executable)
        {
            lock (_executables)
            {
                _executables.TryGetValue(id, out var previous);
                _executables[id] = executable;
                return ReferenceEquals(previous, executable) ? null : previous;
            }
        }

        public void RemoveExecutable(NativeExecutableId id)
        {
            lock (_executables)
            {
                _executables.Remove(id);
            }
        }

        public NativeTopLevelPanelExecutable TryGetNativeExecutable(NativeExecutableId id)
        {
            lock (_executables)
            {
                return _executables.TryGetValue(id, out var executable) ? executable : null;
            }
        }

        public IEnumerable<ITopLevelExecutable> FindExecutable(Func<ITopLevelExecutable, bool> predicate)
        {
            lock (_executables)
            {
                return _executables.Values.Where(predicate).ToList();
            }
        }

        /// <summary>Runs the action on the map under its lock; gives the executables the action took out.</summary>
        public IEnumerable<NativeTopLevelPanelExecutable> PerformActionOnExecutableMap(ExecutionVIMapDisposer action)
        {
            var disposeList = new List<NativeTopLevelPanelExecutable>();
            lock (_executables)
            {
                action(_executables, disposeList);
            }
            return disposeList;
        }

        /// <summary>The executable of the id; made when the runtime can make it, else null.</summary>
        public NativeTopLevelPanelExecutable TryGetOrCreateNativeExecutableSynchronous(NativeExecutableId id)
        {
            NativeTopLevelPanelExecutable created;
            lock (_executables)
            {
                if (_executables.TryGetValue(id, out var existing))
                {
                    return existing;
                }
                created = CreateNativeExecutable(id);
                if (created == null)
                {
                    return null;
                }
                _executables[id] = created;
            }
            ExecutableCreatedEventHandler?.Invoke(this, new ExecutableCreatedEventArgs(created, id.IsClone));
            return created;
        }

        /// <summary>As <see cref="TryGetOrCreateNativeExecutableSynchronous"/>; reports an error when nothing could be made.</summary>
        public NativeTopLevelPanelExecutable GetOrCreateNativeExecutableSynchronous(NativeExecutableId id)
        {
            var executable = TryGetOrCreateNativeExecutableSynchronous(id);
            if (executable == null)
            {
                Log.ReportError(0u, "No executable can be made for " + id);
            }
            return executable;
        }

        public NativeTopLevelPanelExecutable GetOrCreateNativeExecutable(NativeExecutableId id) => GetOrCreateNativeExecutableSynchronous(id);

        public NativeTopLevelPanelExecutable DeprecatedGetNativeExecutable(NativeExecutableId id) => GetOrCreateNativeExecutableSynchronous(id);

        public Task<NativeTopLevelPanelExecutable> GetOrCreateNativeExecutableAsync(NativeExecutableId id) =>
            Task.FromResult(TryGetOrCreateNativeExecutableSynchronous(id));

        /// <summary>Makes the executable of an id that is not in the map, or gives null.</summary>
        protected abstract NativeTopLevelPanelExecutable CreateNativeExecutable(NativeExecutableId id);

        /// <summary>Forgets the executables.</summary>
        public virtual void Uninitialize()
        {
            lock (_executables)
            {
                _executables.Clear();
            }
        }
    }
}

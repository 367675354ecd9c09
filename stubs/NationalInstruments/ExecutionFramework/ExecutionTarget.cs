// Stand-in for the host framework's ExecutionTarget: where deployed items run; tells listeners when
// executables are created and invalidated.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Composition;
using NationalInstruments.DataTypes;

namespace NationalInstruments.ExecutionFramework
{
    /// <summary>
    /// A target that runs deployed executables. Lifetime handlers are registered per compiled name
    /// and component; creations and invalidations are reported to the handlers of each name given.
    /// </summary>
    public abstract class ExecutionTarget : IExecutionTarget
    {
        private readonly Dictionary<Tuple<string, string>, List<Tuple<Action<IExecutable, bool>, Action<IExecutable>>>> _lifetimeHandlers =
            new Dictionary<Tuple<string, string>, List<Tuple<Action<IExecutable, bool>, Action<IExecutable>>>>();
        private readonly HashSet<string> _cloneRequests = new HashSet<string>();

        protected ExecutionTarget(IRuntimeExecutionTarget runtimeExecutionTarget)
        {
            RuntimeExecutionTarget = runtimeExecutionTarget;
        }

        /// <summary>The runtime's side of this target.</summary>
        protected IRuntimeExecutionTarget RuntimeExecutionTarget { get; }

        public abstract ICompositionHost Host { get; }

        public abstract IApplicationReferenceProvider ApplicationReferenceProvider { get; }

        public abstract ITargetTypeSerializer TargetTypeSerializer { get; }

        public abstract bool IsSimulationTarget { get; }

        public abstract IEnumerable<CallStackEntry> GetClonePath(ITopLevelExecutable executable);

        public abstract IEnumerable<ITopLevelExecutable> GetAllClones(ITopLevelExecutable masterExecutable);

        public abstract Task<IEnumerable<ITopLevelExecutable>> GetAllClonesAsync(ITopLevelExecutable masterExecutable);

        public abstract ITopLevelExecutable GetStatelessFunctionClone(ITopLevelExecutable executable, int cloneNumber);

        public abstract ITopLevelExecutable GetStatefulFunctionClone(ITopLevelExecutable caller, ITopLevelExecutable callee,
            string callIdentifier, out int? cloneNumberOut);

        public abstract ITopLevelExecutable GetRunningFunctionCloneFromCaller(ITopLevelExecutable caller, ITopLevelExecutable callee,
            uint modelIdentifier, out int? cloneNumberOut);

        /// <summary>Unloads the function and its clones.</summary>
        public abstract void UnloadFunction(string functionName, string compiledComponentName);

        /// <summary>Tears the target down.</summary>
        public virtual void Uninitialize()
        {
        }

        /// <summary>The executable deployed under the name in the component (a clone for a clone number above 0), or null.</summary>
        public IExecutable GetExecutable(string executableName, string compiledComponentName, int cloneNumber = 0) =>
            TryGetExecutable(executableName, compiledComponentName, cloneNumber);

        protected abstract IExecutable TryGetExecutable(string executableName, string compiledComponentName, int cloneNumber);

        /// <summary>Asks that executables be created for all clones of the document as the runtime makes them.</summary>
        public void RegisterRequestForAllCloneExecutablesToBeCreated(string documentName)
        {
            lock (_cloneRequests)
            {
                _cloneRequests.Add(documentName);
            }
        }

        /// <summary>True when clones of the document have been asked for.</summary>
        protected bool HasRequestsForAllCloneExecutablesToBeCreated(string documentName)
        {
            lock (_cloneRequests)
            {
                return documentName != null && _cloneRequests.Contains(documentName);
            }
        }

        public void RegisterExecutableLifetimeManagementHandlers(string compiledName, string compiledComponentName,
            Action<IExecutable, bool> created, Action<IExecutable> invalidated)
        {
            lock (_lifetimeHandlers)
            {
                var key = Tuple.Create(compiledName, compiledComponentName ?? string.Empty);
                if (!_lifetimeHandlers.TryGetValue(key, out var handlers))
                {
                    handlers = new List<Tuple<Action<IExecutable, bool>, Action<IExecutable>>>();
                    _lifetimeHandlers[key] = handlers;
                }
                handlers.Add(Tuple.Create(created, invalidated));
            }
        }

        public void UnregisterExecutableLifetimeManagementHandlers(string compiledName, string compiledComponentName,
            Action<IExecutable, bool> created, Action<IExecutable> invalidated)
        {
            lock (_lifetimeHandlers)
            {
                var key = Tuple.Create(compiledName, compiledComponentName ?? string.Empty);
                if (_lifetimeHandlers.TryGetValue(key, out var handlers))
                {
                    handlers.RemoveAll(h => Equals(h.Item1, created) && Equals(h.Item2, invalidated));
                    if (handlers.Count == 0)
                    {
                        _lifetimeHandlers.Remove(key);
                    }
                }
            }
        }

        /// <summary>Tells the handlers of each of <paramref name="names"/> that the executable was created.</summary>
        protected void OnExecutableCreated(IExecutable executable, IEnumerable<string> names, bool containsExecutionSystems)
        {
            foreach (var handler in HandlersOf(executable, names))
            {
                handler.Item1?.Invoke(executable, containsExecutionSystems);
            }
        }

        /// <summary>Tells the handlers of each of <paramref name="names"/> that the executable is no longer valid.</summary>
        protected void OnExecutableInvalidated(IExecutable executable, IEnumerable<string> names)
        {
            foreach (var handler in HandlersOf(executable, names))
            {
                handler.Item2?.Invoke(executable);
            }
        }

        private List<Tuple<Action<IExecutable, bool>, Action<IExecutable>>> HandlersOf(IExecutable executable, IEnumerable<string> names)
        {
            lock (_lifetimeHandlers)
            {
                var component = executable?.CompiledComponentName ?? string.Empty;
                return names.Where(n => n != null).Distinct()
                    .SelectMany(n => _lifetimeHandlers.TryGetValue(Tuple.Create(n, component), out var handlers) ? handlers : Enumerable.Empty<Tuple<Action<IExecutable, bool>, Action<IExecutable>>>())
                    .ToList();
            }
        }
    }
}

// Stand-in for the runtime engine's managed side: the runtime's half of the execution target of the
// engine in this process. It passes the plug-in's lifetime callbacks to the engine and takes the
// engine's state reports into the executables.
using System;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Runtime.Engine;
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>The managed executable of a VI or class the engine names, or null.</summary>
    public delegate NativeExecutable GetExecutableCallback(MarshallableExecutableId executableId);

    /// <summary>A run of <paramref name="topLevelId"/> met an error in <paramref name="sourceId"/> at the node <paramref name="sourceNode"/>.</summary>
    public delegate void ExecutionErrorCallback(MarshallableExecutableId topLevelId, MarshallableExecutableId sourceId, string sourceNode, MgErr errorCode, string message);

    /// <summary>The engine loaded a VI or clone.</summary>
    public delegate void AddedToTestSetCallback(VIReference viReference, MarshallableExecutableId executableId);

    /// <summary>The engine is done with a VI's or clone's data.</summary>
    public delegate void RemovedFromTestSetCallback(MarshallableExecutableId executableId);

    /// <summary>
    /// The runtime's half of the execution target of this process's engine. Clones of a loaded VI are
    /// made from the VI's executable with the clone's engine reference.
    /// </summary>
    public class LocalNativeRuntimeExecutionTarget : NativeRuntimeExecutionTarget
    {
        private readonly Func<bool> _getAutomaticErrorHandlingUserSetting;
        private GetExecutableCallback _getExecutable;

        public LocalNativeRuntimeExecutionTarget(ICompositionHost host, IJsonTypeSerialization serializer, Func<bool> getAutomaticErrorHandlingUserSetting)
            : base(host, serializer)
        {
            _getAutomaticErrorHandlingUserSetting = getAutomaticErrorHandlingUserSetting;
        }

        private static NativeEngine Engine => NativeRuntimeExecutionLibrary.Instance.NativeInstance.Engine;

        /// <summary>
        /// Registers the lifetime callbacks on the context; with <paramref name="handleUnwiredErrors"/>
        /// the engine also asks the user setting whether errors no one wired are reported.
        /// </summary>
        public void Initialize(NativeLVContext context, GetExecutableCallback getExecutable, ExecutionErrorCallback onExecutionError,
            AddedToTestSetCallback onAddedToTestSet, RemovedFromTestSetCallback onRemovedFromTestSet, bool handleUnwiredErrors)
        {
            LVContext = context;
            _getExecutable = getExecutable;
            Engine.NCGRegisterLifetimeCallbacks(context, new NativeEngine.LifetimeCallbacks
            {
                GetExecutable = id => getExecutable(id),
                ExecutionError = (top, source, node, code, message) => onExecutionError(top, source, node, code, message),
                AddedToTestSet = (reference, id) => onAddedToTestSet(reference, id),
                RemovedFromTestSet = id => onRemovedFromTestSet(id),
                ExecutionStateChanged = OnExecutionStateChanged,
                AutomaticErrorHandling = handleUnwiredErrors ? _getAutomaticErrorHandlingUserSetting : null,
            });
        }

        private void OnExecutionStateChanged(MarshallableExecutableId id, ExecutionState state, bool asTopLevel)
        {
            var executable = _getExecutable?.Invoke(id) as NativeTopLevelPanelExecutable;
            executable?.SetExecutionState(DetailedExecutionState.FromState(state), asTopLevel);
        }

        protected override NativeTopLevelPanelExecutable CreateNativeExecutable(NativeExecutableId id)
        {
            if (!id.IsClone)
            {
                return null;
            }
            var master = TryGetNativeExecutable(new NativeExecutableId(id.Name, 0, id.Context, id.CompiledComponentName)) as LocalNativeRuntimeExecutableFunction;
            if (master == null)
            {
                return null;
            }
            var clone = NativeRuntimeExecutionLibrary.Instance.GetAllClones(master.RuntimeName, master.LVContext)
                .FirstOrDefault(c => c.CloneNumber == id.CloneNumber);
            return clone.VIReference == VIReference.Zero ? null : master.CloneNativeExecutable(id, clone.VIReference);
        }
    }
}

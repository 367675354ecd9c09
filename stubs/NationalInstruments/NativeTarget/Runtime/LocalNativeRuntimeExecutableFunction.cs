// Stand-in for the runtime engine's managed side: a VI (or clone) loaded in the engine of this
// process: its reference, its data, its call stack and its run-time errors.
using System;
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.LabVIEW.Compiler.Interfaces;
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>
    /// A VI or clone loaded in the engine of this process. The call stack comes from the engine's
    /// call chain; each entry becomes the executable the derived class names for it.
    /// </summary>
    public abstract class LocalNativeRuntimeExecutableFunction : NativeTopLevelPanelExecutable
    {
        protected LocalNativeRuntimeExecutableFunction(VIReference viReference, string compiledName, string runtimeName,
            ExecutionTarget executionTarget, PlatformDispatcher dispatcher, NativeDataspace dataspace, string panel)
            : base(executionTarget, dispatcher, compiledName, runtimeName, (executionTarget as INativeRuntimeExecutionTarget)?.LVContext ?? NativeLVContext.NullContext)
        {
            VIReference = viReference;
            Dataspace = dataspace;
            Panel = panel;
        }

        /// <summary>A clone of <paramref name="original"/>: the same code with its own data and reference.</summary>
        protected LocalNativeRuntimeExecutableFunction(LocalNativeRuntimeExecutableFunction original, NativeDataspace dataspace, VIReference cloneReference)
            : base(original.Target, original.Dispatcher, original.CompiledName, original.RuntimeName, original.LVContext)
        {
            VIReference = cloneReference;
            Dataspace = dataspace;
            Panel = original.Panel;
        }

        /// <summary>The engine's reference to the VI or clone (zero once released).</summary>
        public VIReference VIReference { get; private set; }

        /// <summary>The data it runs with.</summary>
        public NativeDataspace Dataspace { get; private set; }

        /// <summary>The compiled front panel.</summary>
        public string Panel { get; private set; }

        /// <summary>True when it was built from the source as saved.</summary>
        public virtual bool MatchesUnmodifiedSource => true;

        /// <summary>True when the engine asked that it be purged when its window closes.</summary>
        public bool ShouldBePurgedWhenWindowClosed { get; private set; }

        /// <summary>Raised when a run of it meets an error.</summary>
        public event EventHandler<ErrorReportedEventArgs> ErrorReported;

        /// <summary>Sets the data and panel of a function made without them.</summary>
        public void Initialize(NativeDataspace dataspace, string panel)
        {
            Dataspace = dataspace;
            Panel = panel;
        }

        /// <summary>A clone of this function for the engine's clone <paramref name="cloneReference"/>.</summary>
        public abstract LocalNativeRuntimeExecutableFunction CloneNativeExecutable(NativeExecutableId id, VIReference cloneReference);

        /// <summary>The data for a clone, made from this function's data.</summary>
        public IDataspace CloneDataspace(VIReference cloneReference) => Dataspace?.Clone(cloneReference);

        protected void ClearVIReference()
        {
            VIReference = VIReference.Zero;
        }

        public void SetShouldBePurgedWhenWindowClosed()
        {
            ShouldBePurgedWhenWindowClosed = true;
        }

        /// <summary>Reports a run-time error of this function to the listeners of <see cref="ErrorReported"/>.</summary>
        public void OnExecutionError(ErrorReportedEventArgs e)
        {
            ErrorReported?.Invoke(this, e);
        }

        public override void Abort()
        {
            ThrowIfDisposed();
            var error = NativeRuntimeExecutionLibrary.Instance.NativeInstance.Engine.NCGAbortVirtualInstrument(VIReference);
            if (error != MgErr.NoError)
            {
                throw new ExecutionException("Unable to abort " + CompiledName + ": " + error);
            }
        }

        /// <summary>Runs it in the engine as the top of a run and waits for the run; the error it ended with (NoError when none).</summary>
        public MgErr Run()
        {
            ThrowIfDisposed();
            return NativeRuntimeExecutionLibrary.Instance.NativeInstance.Engine.RunVI(VIReference);
        }

        public override IEnumerable<CallStackEntry> GetClonePath(QualifiedName targetName) =>
            NativeRuntimeExecutionLibrary.Instance.NativeInstance.Engine.GetCallStack(VIReference);

        /// <summary>The executables of the call chain that leads here, outermost first and this one last.</summary>
        public IReadOnlyList<CallStackRuntimeElement> GetCallStack()
        {
            var entries = NativeRuntimeExecutionLibrary.Instance.NativeInstance.Engine.GetCallStack(VIReference);
            var target = Target as INativeRuntimeExecutionTarget;
            var result = new List<CallStackRuntimeElement>();
            for (int i = 0; i < entries.Count; i++)
            {
                var executable = i == entries.Count - 1
                    ? this
                    : target?.TryGetOrCreateNativeExecutableSynchronous(CallStackEntryToNativeExecutableId(entries[i]));
                result.Add(new CallStackRuntimeElement(executable, i + 1 < entries.Count ? entries[i + 1].CallerIdentifier : null));
            }
            return result;
        }

        /// <summary>The id of the executable a call stack entry names.</summary>
        protected abstract NativeExecutableId CallStackEntryToNativeExecutableId(CallStackEntry entry);
    }
}

using NationalInstruments.Core;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.PlatformFramework;
using NationalInstruments.Restricted;
using NationalInstruments.Restricted.NativeTarget;
using NationalInstruments.Restricted.NativeTarget.EventTracing;
using NationalInstruments.SourceModel.Envoys;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// Service that provides a debugger for a native target.
    /// </summary>
    public abstract class NativeDebugTargetService : EnvoyService, IDebugTarget
    {
        /// <summary>
        /// Counts GetDebuggerForFunction registrations for each (CompiledName,
        /// CompiledComponentName) pair. The handlers are registered when a pair is first seen and
        /// unregistered when its count reaches zero.
        /// </summary>
        private IDictionary<Tuple<string, string>, int> _lifetimeHandlerRefCount = new Dictionary<Tuple<string, string>, int>();

        /// <summary>
        /// Protected constructor.
        /// </summary>
        protected NativeDebugTargetService() { }

        /// <summary>
        /// Creation needs no action, and this handler exists only to fill the register and
        /// unregister signature.
        /// </summary>
        private void OnExecutableCreated(IExecutable function, bool isClone)
        {
        }

        private void OnExecutableInvalidated(IExecutable executable)
        {
            // The debugger is removed before the handlers are released, so a later lookup builds a
            // fresh debugger instead of returning a stale one.
            RemoveDebuggerFromMap(executable);
            TryUnregisterLifetimeHandlers(executable);
        }

        private void TryUnregisterLifetimeHandlers(IExecutable executable)
        {
            Tuple<string, string> key = Tuple.Create(executable.CompiledName, executable.CompiledComponentName);
            lock (_lifetimeHandlerRefCount)
            {
                // A key that is not counted still unregisters, so invalidations with no matching
                // registration do not leave handlers behind.
                if (!_lifetimeHandlerRefCount.ContainsKey(key))
                {
                    UnregisterLifetimeHandlers(executable);
                }
                else
                {
                    _lifetimeHandlerRefCount[key]--;
                    int count = _lifetimeHandlerRefCount[key];
                    // A negative count is reported but still handled below as zero, so the entry
                    // is removed rather than left negative.
                    if (count < 0)
                    {
                        Log.ReportErrorInternal(0u, $"Ref count should be non-negative but is {count} for {"IExecutable"} \"{executable.CompiledName}\" under component \"{executable.CompiledComponentName}\"");
                    }
                    if (count <= 0)
                    {
                        UnregisterLifetimeHandlers(executable);
                        _lifetimeHandlerRefCount.Remove(key);
                    }
                }
            }
        }

        private void UnregisterLifetimeHandlers(IExecutable executable)
        {
            executable.ExecutionTarget.UnregisterExecutableLifetimeManagementHandlers(
                executable.CompiledName, executable.CompiledComponentName, OnExecutableCreated, OnExecutableInvalidated);
        }

        /// <summary>
        /// Given an executable function that was retrieved via IExecutionTarget.GetExecutionEntryPoints or an
        /// IEnvoyService of type <see cref="IExecutableFunctionImplementationProvider"/> that has retrieved is how we can
        /// retrieve an IEnvoyService of type <see cref="IDebuggableFunction" /> which can be used to set breakpoints,
        /// set execution highlighting, and receive <see cref="ReadyToDebugEventArgs"/> events, which is fired when
        /// the function is ready to set breakpoints, etc.
        /// </summary>
        /// <param name="executableFunction">Executable function, usually retrieved from <see cref="IExecutableFunctionImplementationProvider"/> or <see cref="IExecutionTarget.GetExecutionEntryPoints(string,string)"/>.</param>
        public IDebuggableFunction GetDebuggerForFunction(ITopLevelExecutable executableFunction)
        {
            NativeTargetEventSource.Log.GetDebuggerForFunction(executableFunction);

            // A cached debugger is returned as is, even if it points to another instance with the
            // same name. The mismatch is only reported.
            if (TryGetDebugger(executableFunction, out IDebuggableFunction existingDebugger))
            {
                if (existingDebugger.Executable != executableFunction)
                {
                    Log.ReportError(0u, string.Format("Trying to get a debugger for {0} but our debuggableMap has a stale debugger that references a different instance with the same name.", executableFunction.CompiledName));
                }
                return existingDebugger;
            }

            IDebuggableFunction newDebugger =
                CreateDebuggerAndAddToMap(executableFunction);
            // Registration comes after the debugger is added to the map, so an invalidation fired
            // by registration finds an entry to remove.
            RegisterLifetimeHandlers(executableFunction);
            return newDebugger;
        }

        private void RegisterLifetimeHandlers(ITopLevelExecutable executableFunction)
        {
            Tuple<string, string> key = Tuple.Create(executableFunction.CompiledName, executableFunction.CompiledComponentName);
            lock (_lifetimeHandlerRefCount)
            {
                if (!_lifetimeHandlerRefCount.ContainsKey(key))
                {
                    // The target registration happens only on the first use of a key. Later calls
                    // just increment, so the handlers are never registered twice.
                    _lifetimeHandlerRefCount[key] = 0;
                    executableFunction.ExecutionTarget.RegisterExecutableLifetimeManagementHandlers(
                        executableFunction.CompiledName, executableFunction.CompiledComponentName, OnExecutableCreated,
                        OnExecutableInvalidated);
                }
                _lifetimeHandlerRefCount[key]++;
            }
        }

        /// <summary>
        /// Removes the given executable gets the debugger IDebuggableFunction.
        /// </summary>
        /// <param name="executable">The native executable</param>
        protected abstract void RemoveDebuggerFromMap(IExecutable executable);

        /// <summary>
        /// Creates the given executable a debugger IDebuggableFunction.
        /// </summary>
        /// <param name="executable">An instance of a local/remote native executable</param>
        protected abstract IDebuggableFunction CreateDebuggerAndAddToMap(ITopLevelExecutable executable);

        /// <summary>
        /// Tries to get the debugger IDebuggableFunction that was created for the given executable.
        /// </summary>
        /// <param name="executable">The executable</param>
        /// <param name="existingDebugger">This value is set to the debugger IDebuggableFunction that was created for the given executable if one exists.</param>
        protected abstract bool TryGetDebugger(ITopLevelExecutable executable, out IDebuggableFunction existingDebugger);
    }
}

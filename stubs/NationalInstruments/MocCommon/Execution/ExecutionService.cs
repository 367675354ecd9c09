// Stand-in for the host framework's ExecutionService: the envoy service that compiles an item with its callees,
// deploys them and hands back the deployed package of the item.
using System;
using System.Collections.Generic;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.SourceModel.Envoys;

namespace NationalInstruments.MocCommon.Execution
{
    public class ExecutionService : EnvoyService, IExecutionService
    {
        private readonly Func<IDeployedPackage> _compileAndDeploy;

        /// <summary>A service that compiles and deploys nothing by itself.</summary>
        protected ExecutionService()
        {
        }

        /// <param name="compileAndDeploy">Compiles the item's hierarchy and deploys it; returns the item's deployed package.</param>
        public ExecutionService(Func<IDeployedPackage> compileAndDeploy)
        {
            _compileAndDeploy = compileAndDeploy;
        }

        /// <summary>Compiles and deploys the item with its callees and waits for it; null when that failed.</summary>
        public IDeployedPackage CompileAndDeployHierarchySynchronous() => _compileAndDeploy?.Invoke();

        /// <summary>The chain of calls that leads to the executable (a clone), as its target gives it.</summary>
        public virtual ClonePath GetClonePathForExecutable(ITopLevelExecutable executable) =>
            executable.ExecutionTarget is ExecutionTarget target ? new ClonePath(target.GetClonePath(executable)) : null;

        /// <summary>Asks the target to make executables for all clones of the document as the runtime makes them.</summary>
        public void RegisterRequestForAllCloneExecutablesToBeCreated(ExecutionTarget target, string documentName) =>
            target.RegisterRequestForAllCloneExecutablesToBeCreated(documentName);

        /// <summary>Attaches the target's debugger of the executable and makes sure the document listens to its events.</summary>
        public IDebuggableFunction AttachDebugger(IDebugTarget debugTarget, ITopLevelExecutable executable)
        {
            var debuggable = debugTarget.GetDebuggerForFunction(executable);
            AssureDocumentListeningToDebugEvents(debuggable);
            return debuggable;
        }

        /// <summary>The debuggers whose events the document listens to.</summary>
        public ICollection<IDebuggableFunction> DebuggersListenedTo { get; } = new HashSet<IDebuggableFunction>();

        /// <summary>Makes the document listen to the debugger's events.</summary>
        protected virtual void AssureDocumentListeningToDebugEvents(IDebuggableFunction debuggable)
        {
            DebuggersListenedTo.Add(debuggable);
        }
    }
}

using NationalInstruments.MocCommon.Execution;
using NationalInstruments.ExecutionFramework;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// This service is responsible for reporting on the executables in the chain (SEGs, Nested Veds) 
    /// Execution service for the chain.
    /// </summary>    
    internal class ApplicationComponentExecutionService : ExecutionService
    {
        /// <summary>
        /// Return null clone path since application component is target agnostic and can not chain to something that isn't target agnostic.
        /// </summary>
        /// <param name="executable"></param>
        /// <returns></returns>
        public override ClonePath GetClonePathForExecutable(ITopLevelExecutable executable)
        {
            // Callers must handle a null clone path for application components.
            return null;
        }

        /// <summary>
        /// Does not register for debug events.
        /// </summary>
        /// <param name="debuggable"></param>
        protected override void AssureDocumentListeningToDebugEvents(IDebuggableFunction debuggable)
        {
        }
    }
}

// Stand-in for the runtime engine's managed side: a VI with a panel loaded in the engine.
using NationalInstruments.ExecutionFramework;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>A VI with a front panel loaded in the runtime engine.</summary>
    public abstract class NativeTopLevelPanelExecutable : ITopLevelExecutable
    {
        /// <summary>The name the VI was compiled under.</summary>
        public abstract string CompiledName { get; }
    }
}

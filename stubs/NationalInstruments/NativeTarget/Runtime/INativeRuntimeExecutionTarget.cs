// Stand-in for the runtime engine's managed side: what the runtime asks of a plug-in's execution target.
using NationalInstruments.NativeTarget.Runtime.Marshaling;
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>A plug-in's execution target, as the runtime's side sees it.</summary>
    public interface INativeRuntimeExecutionTarget
    {
        /// <summary>The engine context the target loads into.</summary>
        NativeLVContext LVContext { get; }

        /// <summary>Moves values between managed objects and engine data of the target's context.</summary>
        NativeMarshal Marshaler { get; }

        /// <summary>The executable of the id, created when the runtime can create it, else null.</summary>
        NativeTopLevelPanelExecutable TryGetOrCreateNativeExecutableSynchronous(NativeExecutableId nativeExecutableId);
    }
}

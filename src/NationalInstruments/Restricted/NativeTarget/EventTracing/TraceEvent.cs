using System.Linq;

namespace NationalInstruments.Restricted.NativeTarget.EventTracing
{
    /// <summary>
    /// Defines the set of events that can be traced in the back end compiler
    /// </summary>
    public enum TraceEvent
    {
        /// <summary>
        /// Default event that tells us nothing
        /// </summary>
        None = 0,

        /// <summary>
        /// Adjust the current debug state
        /// </summary>
        SetCurrentDebugState,

        /// <summary>
        /// Pause execution at the next possible clock tick
        /// </summary>
        PauseWhenPossible,

        /// <summary>
        /// Resume execution after having stopped just one clock tick earlier (forcing a step deep, only needed on the RT engine).
        /// </summary>
        Resume,

        /// <summary>
        /// Step in when hacks are needed and enabled
        /// </summary>
        StepInHack,

        /// <summary>
        /// Step over when hacks are needed and enabled
        /// </summary>
        StepOverHack,

        /// <summary>
        /// Add a probe on a wire
        /// </summary>
        AddProbe,

        /// <summary>
        /// Remove a probe from a wire
        /// </summary>
        RemoveProbe,

        /// <summary>
        /// Clear a breakpoint
        /// </summary>
        ClearBreakpoint,

        /// <summary>
        /// Switch execution highlighting
        /// </summary>
        SetExecutionHighlighting,

        /// <summary>
        /// On Show Node event happened
        /// </summary>
        OnShowNode,

        /// <summary>
        /// On StartHighlighting event happened
        /// </summary>
        OnStartHighlighting,

        /// <summary>
        /// LabVIEW received new probe data
        /// </summary>
        OnProbeDataAvailable,

        /// <summary>
        /// Received a new request for debugging the function with the given class name and function name.
        /// </summary>
        GetDebuggerForFunction,

        /// <summary>
        /// Notice that a native debug VI has been created
        /// </summary>
        NativeDebugVICreated,

        /// <summary>
        /// Beginning to open a VI
        /// </summary>
        NcgOpenVirtualInstrument,

        /// <summary>
        /// Beginning to load a class
        /// </summary>
        NcgLoadClass,

        /// <summary>
        /// Beginning to unload a class
        /// </summary>
        NcgUnloadClass,

        /// <summary>
        /// Beginning to load an interactive component
        /// </summary>
        NcgLoadInteractiveComponent,

        /// <summary>
        /// Beginning to unload an interactive component
        /// </summary>
        NcgUnloadInteractiveComponent,

        /// <summary>
        /// Beginning to reload an interactive component (caused by an unlock)
        /// </summary>
        NcgReloadInteractiveComponent,

        /// <summary>
        /// Beginning to allocate a LabVIEW Context
        /// </summary>
        NcgAllocateLVContext,

        /// <summary>
        /// Beginning to dispose of a LabVIEW context
        /// </summary>
        NcgDisposeLVContext,

        /// <summary>
        /// Beginning to reload an instrument
        /// </summary>
        NcgReloadVirtualInstrument,

        /// <summary>
        /// Beginning to close an instrument
        /// </summary>
        NcgCloseVirtualInstrument,

        /// <summary>
        /// Beginning to unlock an instrument
        /// </summary>
        NcgResumeVirtualInstrument,

        /// <summary>
        /// Setting a breakpoint
        /// </summary>
        SetBreakpoint,

        /// <summary>
        /// Occurs when an instance is added to the test set
        /// </summary>
        OnAddedToTestSet,

        /// <summary>
        /// Occurs when an instance is removed from the test set
        /// </summary>
        OnRemovedFromTestSet,
    }
}

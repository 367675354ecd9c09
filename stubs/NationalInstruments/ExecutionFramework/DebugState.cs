// Stand-in for the host framework's execution framework: the debug state flags of a running VI.
using System;

namespace NationalInstruments.ExecutionFramework
{
    /// <summary>Debug state flags of a running VI, as the runtime engine reports them.</summary>
    [Flags]
    public enum DebugState
    {
        NotDebugging = 0,
        CodeGenerationInProgress = 0x1,
        Paused = 0x2,
        Highlighting = 0x4,
        HasBreakpoints = 0x8,
    }
}

// Stand-in for the runtime engine's managed side: maps between debug identifiers and the engine's indexes.
using System.Collections.Generic;
using NationalInstruments.ExecutionFramework;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>Maps a compiled VI's debug identifiers (nodes, signals) to the engine's code and signal indexes.</summary>
    public interface IDebugMaps
    {
        BlockDiagramObjectType GetBlockDiagramObjectType(string identifier);

        DebugIndex GetNodeBeforeDebugIndex(string identifier);

        DebugIndex GetNodeAfterDebugIndex(string identifier);

        DebugIndex GetSignalDebugIndex(string identifier);

        SignalIndex GetSignalIndex(string identifier);

        string GetBreakingIdentifier(DebugIndex debugIndex, BreakObjectType breakObjectType);

        string GetProbeAndHighlightingIdentifier(SignalIndex signalIndex);

        IReadOnlyList<SignalIndex> GetNodeInputSignalIndexes(DebugIndex nodeDebugIndex);

        string GetPrecedentNodeIdentifier(string identifier);
    }
}

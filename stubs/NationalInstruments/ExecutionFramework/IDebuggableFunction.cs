// Stand-in for the host framework's execution framework: the debugger of one executable.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NationalInstruments.SourceModel;

namespace NationalInstruments.ExecutionFramework
{
    /// <summary>Debugs one executable: breakpoints, probes, pausing, stepping and the call stack.</summary>
    public interface IDebuggableFunction
    {
        ITopLevelExecutable Executable { get; }

        DebugState CurrentDebugState { get; }

        bool IsPaused { get; }

        IDetailedExecutionState CurrentDetailedExecutionState { get; }

        /// <summary>The editor's identifier of the node that runs next ("id" or "id#subpart"), or null.</summary>
        string PendingNodes { get; }

        event EventHandler<BreakpointHitEventArgs> BreakpointHit;

        event EventHandler<AboutToEmitDebugEventEventArgs> AboutToEmitDebugEvent;

        event EventHandler<CurrentStateChangedEventArgs<IDetailedExecutionState>> CurrentDetailedExecutionStateChanged;

        event EventHandler<EventArgs> Detached;

        Task<string> SetBreakpointAsync(string locationIdentifier);

        Task<string> ClearBreakpointAsync(string locationIdentifier);

        string AddProbe(string node);

        string RemoveProbe(string node);

        void SetExecutionHighlighting(bool enabled);

        void EnableRetainWireValues();

        void DisableRetainWireValues();

        void PauseWhenPossible();

        void Resume();

        bool CanStepIn(Definition self);

        void StepIn(Definition self);

        bool CanStepOver(Definition self);

        void StepOver(Definition self);

        bool CanStepOut(Definition self, int levels);

        void StepOut(Definition self, int levels);

        IReadOnlyList<CallStackEditorElement> GetCallStack();

        CallStackEditorElement GetImmediateCaller();

        bool GetLatestProbeValue(string probeId, out object currentValue, out DateTime lastUpdate);
    }
}

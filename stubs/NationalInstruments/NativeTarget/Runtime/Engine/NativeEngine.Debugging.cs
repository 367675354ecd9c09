// Stand-in for the runtime engine: breakpoints, probes, stepping, highlighting and debug maps.
using System;
using NationalInstruments.ExecutionFramework;
using System.Collections.Generic;
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>Debugging exports: per loaded VI, the breakpoints, probes and debug flags it keeps.</summary>
    public sealed partial class NativeEngine
    {
        private readonly Dictionary<VIReference, DebugInfo> _debugInfo = new Dictionary<VIReference, DebugInfo>();

        /// <summary>What the debugger has set on a loaded VI.</summary>
        public sealed class DebugInfo
        {
            public HashSet<string> Breakpoints { get; } = new HashSet<string>();
            public HashSet<string> ProbedSignals { get; } = new HashSet<string>();
            public HashSet<string> SingleStepClearedNodes { get; } = new HashSet<string>();
            public bool RetainWireValues { get; internal set; }
            public bool Highlighting { get; internal set; }
            public bool PauseRequested { get; internal set; }
            public bool CallerTempBreakpoint { get; internal set; }
            public string RunToNode { get; internal set; }
            /// <summary>The step asked for last: "in", "over", "out" or null.</summary>
            public string PendingStep { get; internal set; }
            /// <summary>The debug state flags the engine reports.</summary>
            public int State { get; internal set; }
            /// <summary>Highlight cookies handed out and not yet finished.</summary>
            public HashSet<uint> OpenHighlightCookies { get; } = new HashSet<uint>();
        }

        /// <summary>The debugging state of a loaded VI, or null when the reference is not loaded.</summary>
        public DebugInfo FindDebugInfo(VIReference reference)
        {
            lock (_lock)
            {
                if (!_vis.ContainsKey(reference))
                {
                    return null;
                }
                if (!_debugInfo.TryGetValue(reference, out var info))
                {
                    _debugInfo[reference] = info = new DebugInfo();
                }
                return info;
            }
        }

        private MgErr WithDebugInfo(VIReference reference, Action<DebugInfo> change)
        {
            var info = FindDebugInfo(reference);
            if (info == null)
            {
                return MgErr.MgArgErr;
            }
            lock (_lock)
            {
                change(info);
            }
            return MgErr.NoError;
        }

        public void NCGRegisterShowNodeCallback(NativeLVContext context, ShowNodeCallback callback) => Register(context, nameof(NCGRegisterShowNodeCallback), callback);

        public void NCGRegisterStartHilitingCallback(NativeLVContext context, StartHighlightingCallback callback) => Register(context, nameof(NCGRegisterStartHilitingCallback), callback);

        public NotifierReference NCGRegisterProbeDataAvailableCallback(NativeLVContext context, NotifyProbeDataAvailableCallback callback)
        {
            return Register(context, nameof(NCGRegisterProbeDataAvailableCallback), callback) == MgErr.NoError
                ? (NotifierReference)NextHandle()
                : default(NotifierReference);
        }

        public MgErr NCGQueryDebugState(VIReference reference, out int result)
        {
            var info = FindDebugInfo(reference);
            result = info?.State ?? 0;
            return info == null ? MgErr.MgArgErr : MgErr.NoError;
        }

        public MgErr NCGSetBreakpoint(VIReference reference, string identifier) => WithDebugInfo(reference, i => i.Breakpoints.Add(identifier));

        public MgErr NCGClearBreakpoint(VIReference reference, string identifier) => WithDebugInfo(reference, i => i.Breakpoints.Remove(identifier));

        public MgErr NCGSetCallerTempBreakpoint(VIReference reference) => WithDebugInfo(reference, i => i.CallerTempBreakpoint = true);

        public MgErr NCGMarkSignalProbed(VIReference reference, string signalIdentifier) => WithDebugInfo(reference, i => i.ProbedSignals.Add(signalIdentifier));

        public MgErr NCGUnmarkSignalProbed(VIReference reference, string signalIdentifier) => WithDebugInfo(reference, i => i.ProbedSignals.Remove(signalIdentifier));

        public MgErr NCGSetRetainWireValues(VIReference reference, bool set) => WithDebugInfo(reference, i => i.RetainWireValues = set);

        public void NCGToggleHilite(VIReference reference, bool set) => WithDebugInfo(reference, i => i.Highlighting = set);

        public MgErr NCGFinishedHiliting(VIReference reference, uint opaqueCookieArg)
        {
            var info = FindDebugInfo(reference);
            lock (_lock)
            {
                return info != null && info.OpenHighlightCookies.Remove(opaqueCookieArg) ? MgErr.NoError : MgErr.MgArgErr;
            }
        }

        public MgErr NCGSetPaused(VIReference reference) => WithDebugInfo(reference, i => i.PauseRequested = true);

        public MgErr NCGResumeVirtualInstrument(VIReference reference) => WithDebugInfo(reference, i => { i.PauseRequested = false; i.PendingStep = null; });

        public MgErr NCGRunAndPause(VIReference reference, string nodeIdentifier) => WithDebugInfo(reference, i => i.RunToNode = nodeIdentifier);

        public MgErr NCGClearSingleStepDebugFlag(VIReference reference, string identifier) => WithDebugInfo(reference, i => i.SingleStepClearedNodes.Add(identifier));

        public MgErr NCGStepIn(VIReference reference) => WithDebugInfo(reference, i => i.PendingStep = "in");

        public MgErr NCGStepOver(VIReference reference) => WithDebugInfo(reference, i => i.PendingStep = "over");

        public MgErr NCGForceStepOutDebugging(VIReference reference) => WithDebugInfo(reference, i => i.PendingStep = "out");

        /// <summary>The node a paused VI waits at; engine memory the caller does not free. None here.</summary>
        public IntPtr NCGGetPendingNode(VIReference reference) => IntPtr.Zero;

        /// <summary>The node before the given one; engine memory the caller does not free. None here.</summary>
        public IntPtr NCGPrecedentNode(VIReference reference, string identifier) => IntPtr.Zero;

        public MgErr NCGGetSourceUidToStringIdentifier(NativeFlattenedObjectBuffer flattenedVI, ref int size, ref IntPtr array) => NoDebugMap(ref size);

        public MgErr NCGGetSignalUidToWireInfo(NativeFlattenedObjectBuffer flattenedVI, ref int size, ref IntPtr array) => NoDebugMap(ref size);

        public MgErr NCGGetNodeAfterDebugIndexToNodeUid(NativeFlattenedObjectBuffer flattenedVI, ref int size, ref IntPtr array) => NoDebugMap(ref size);

        public MgErr NCGGetUidToBeforeDebugIndex(NativeFlattenedObjectBuffer flattenedVI, ref int size, ref IntPtr array) => NoDebugMap(ref size);

        public MgErr NCGGetSignalDebugIndexToSignalInfo(NativeFlattenedObjectBuffer flattenedVI, ref int size, ref IntPtr array) => NoDebugMap(ref size);

        /// <summary>
        /// A compiled VI here carries no debug maps until the compile records them, so each map is
        /// empty (size 0, nothing to free). A map that is not empty is handed out in COM task memory
        /// (its strings too), which the plug-in frees with Marshal.FreeCoTaskMem.
        /// </summary>
        private static MgErr NoDebugMap(ref int size)
        {
            size = 0;
            return MgErr.NoError;
        }
    }
}

// Stand-in for the host framework's execution framework: a running VI stopped at a node or wire.
using System;

namespace NationalInstruments.ExecutionFramework
{
    /// <summary>Says where a running VI stopped.</summary>
    public class BreakpointHitEventArgs : EventArgs
    {
        public BreakpointHitEventArgs(string pendingNode, BreakObjectType breakObjectType, object details)
        {
            PendingNode = pendingNode;
            BreakObjectType = breakObjectType;
            Details = details;
        }

        /// <summary>The identifier of the node or wire stopped at.</summary>
        public string PendingNode { get; }

        public BreakObjectType BreakObjectType { get; }

        public object Details { get; }
    }
}

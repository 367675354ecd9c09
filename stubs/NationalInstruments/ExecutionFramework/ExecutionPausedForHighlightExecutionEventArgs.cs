// Stand-in for the host framework's execution framework: execution waits while a node is highlighted.
using System;
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.ExecutionFramework
{
    /// <summary>
    /// Execution waits while a node is highlighted; each listener tells <see cref="Bookkeeper"/> when it
    /// is done, and execution goes on once all are.
    /// </summary>
    public abstract class ExecutionPausedForHighlightExecutionEventArgs : EventArgs
    {
        protected ExecutionPausedForHighlightExecutionEventArgs(IEnumerable<string> wireIdentifiers, IHighlightExecutionEventBookkeeper bookkeeper)
        {
            WireIdentifiers = wireIdentifiers.ToList();
            Bookkeeper = bookkeeper;
        }

        /// <summary>The wires of the node whose values are given.</summary>
        public IReadOnlyList<string> WireIdentifiers { get; }

        public IHighlightExecutionEventBookkeeper Bookkeeper { get; }

        /// <summary>The value a wire carries now.</summary>
        public abstract object GetNewWireValue(string wireIdentifier);
    }
}

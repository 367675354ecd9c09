// Stand-in for the host framework's execution framework: a model element that decides itself how it is stepped through.
using System.Collections.Generic;
using NationalInstruments.Linking;

namespace NationalInstruments.ExecutionFramework
{
    public interface IOverrideDebugging
    {
        bool CanStepIn(ExtendedQualifiedName pendingNode);

        /// <summary>Steps in; gives the nodes whose debug trap is to be cleared (skipped).</summary>
        IEnumerable<ExtendedQualifiedName> StepIn(ExtendedQualifiedName pendingNode);

        bool CanStepOver(ExtendedQualifiedName pendingNode);

        /// <summary>Steps over; gives the nodes whose debug trap is to be cleared (skipped).</summary>
        IEnumerable<ExtendedQualifiedName> StepOver(ExtendedQualifiedName pendingNode);

        bool CanStepOut(ExtendedQualifiedName pendingNode, int levels);

        /// <summary>The node to step out to (empty: none).</summary>
        ExtendedQualifiedName StepOut(ExtendedQualifiedName pendingNode, int levels);

        /// <summary>Every debug identifier of the element.</summary>
        IEnumerable<ExtendedQualifiedName> AllDebugIds();
    }
}

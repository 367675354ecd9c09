// Stand-in for the host framework's execution framework: a debugger that pauses with the others of its group.
namespace NationalInstruments.ExecutionFramework
{
    public interface IAggregatableDebuggable
    {
        /// <summary>Another debugger of the group (or none) paused; this one pauses too.</summary>
        void OnAggregatedItemPaused(IAggregatableDebuggable fellowDebugger, ExecutionStateChangeReason reason);
    }
}

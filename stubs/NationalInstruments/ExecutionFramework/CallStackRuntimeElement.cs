// Stand-in for the host framework's execution framework: one frame of a call stack as the runtime names it.
namespace NationalInstruments.ExecutionFramework
{
    /// <summary>One function of a call stack and the node in it where the next one is called (runtime identifier).</summary>
    public class CallStackRuntimeElement
    {
        public CallStackRuntimeElement(ITopLevelExecutable callStackFunction, string callSiteRuntimeIdentifier)
        {
            CallStackFunction = callStackFunction;
            CallSiteRuntimeIdentifier = callSiteRuntimeIdentifier;
        }

        public ITopLevelExecutable CallStackFunction { get; }

        /// <summary>Null for the last function of the stack.</summary>
        public string CallSiteRuntimeIdentifier { get; }
    }
}

// Stand-in for the host framework's execution framework: one frame of a call stack as the editor names it.
namespace NationalInstruments.ExecutionFramework
{
    /// <summary>One function of a call stack and the editor's identifier of the node where the next one is called.</summary>
    public class CallStackEditorElement
    {
        public ITopLevelExecutable CallStackFunction { get; set; }

        public string CallSiteEditorIdentifier { get; set; }
    }
}

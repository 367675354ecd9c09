// Stand-in for the host framework's execution framework: how a listener of highlighted execution says it is done.
namespace NationalInstruments.ExecutionFramework
{
    public interface IHighlightExecutionEventBookkeeper
    {
        /// <summary>A listener finished showing the highlighted node.</summary>
        void DoneHandlingExecutionHighlighting();
    }
}

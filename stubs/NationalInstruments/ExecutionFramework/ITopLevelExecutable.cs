// Stand-in for the host framework's execution framework: an executable the user can run directly.
namespace NationalInstruments.ExecutionFramework
{
    /// <summary>An executable that can be run on its own (a VI with a panel).</summary>
    public interface ITopLevelExecutable : IExecutable
    {
        /// <summary>The name the runtime engine knows it by.</summary>
        string RuntimeName { get; }
    }
}

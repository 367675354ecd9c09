// Stand-in for the host framework's execution framework: what execution stopped at.
namespace NationalInstruments.ExecutionFramework
{
    /// <summary>What a break stopped at.</summary>
    public enum BreakObjectType
    {
        Node,
        Wire,
    }
}

// Stand-in for the host framework's execution framework: what a debug identifier names.
namespace NationalInstruments.ExecutionFramework
{
    /// <summary>What a debug identifier names on a block diagram.</summary>
    public enum BlockDiagramObjectType
    {
        NotFound,
        Node,
        Signal,
    }
}

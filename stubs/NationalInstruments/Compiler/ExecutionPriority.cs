// Stand-in for the host framework's ExecutionPriority: the priority a compiled function runs at.
namespace NationalInstruments.Compiler
{
    public enum ExecutionPriority
    {
        Default,
        Normal,
    }
}

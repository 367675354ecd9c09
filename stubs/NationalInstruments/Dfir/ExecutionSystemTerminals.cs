// Stand-in for the host framework's ExecutionSystemTerminals: terminal names of a timed loop's execution system node.
namespace NationalInstruments.Dfir
{
    public static class ExecutionSystemTerminals
    {
        public const string Priority = "Priority";
        public const string Processor = "Processor";
    }
}

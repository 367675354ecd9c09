// Stand-in for the host framework's TimingSourceTerminals: terminal names of a timed loop's timing source node.
namespace NationalInstruments.Dfir
{
    public static class TimingSourceTerminals
    {
        public const string Period = "Period";
        public const string Source = "Source";
        public const string Structure = "Structure";
        public const string Deadline = "Deadline";
        public const string Offset = "Offset";
        public const string Timeout = "Timeout";
        public const string Mode = "Mode";
    }
}

// Stand-in for the host framework's TimingStatisticsTerminals: terminal names of a timed loop's timing statistics node.
namespace NationalInstruments.Dfir
{
    public static class TimingStatisticsTerminals
    {
        public const string FinishedLate = "FinishedLate";
        public const string ExpectedEnd = "ExpectedEnd";
        public const string ActualEnd = "ActualEnd";
        public const string GlobalEndTime = "GlobalEndTime";
        public const string IterationDuration = "IterationDuration";
        public const string ExpectedStart = "ExpectedStart";
        public const string ActualStart = "ActualStart";
        public const string GlobalStartTime = "GlobalStartTime";
        public const string WakeupReason = "WakeupReason";
    }
}

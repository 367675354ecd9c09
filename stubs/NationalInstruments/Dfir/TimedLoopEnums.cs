// Stand-in for the host framework's TimedLoopEnums: names of the built-in timing sources.
namespace NationalInstruments.Dfir
{
    public static class TimedLoopEnums
    {
        public const string TimingSource1kHzName = "1 kHz Clock";
    }
}

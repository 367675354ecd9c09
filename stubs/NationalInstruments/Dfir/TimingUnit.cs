// Stand-in for the host framework's TimingUnit: the unit a timing node counts in.
namespace NationalInstruments.Dfir
{
    public enum TimingUnit
    {
        Ticks,
        MicroSeconds,
        MilliSeconds,
    }
}

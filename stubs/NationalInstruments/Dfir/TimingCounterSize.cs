// Stand-in for the host framework's TimingCounterSize: the width of a timing node's counter.
namespace NationalInstruments.Dfir
{
    public enum TimingCounterSize
    {
        Bits8,
        Bits16,
        Bits32,
    }
}

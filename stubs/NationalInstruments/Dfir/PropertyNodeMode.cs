// Stand-in for the host framework's PropertyNodeMode.
namespace NationalInstruments.Dfir
{
    public enum PropertyNodeMode
    {
        Default,
        Bundle,
        Unbundle,
    }
}

// Stand-in for the host framework's DFIR: how a VI may be called reentrantly.
namespace NationalInstruments.Dfir
{
    /// <summary>How a VI may run in several calls at once.</summary>
    public enum Reentrancy
    {
        NotReentrant,
        PooledReentrant,
    }
}

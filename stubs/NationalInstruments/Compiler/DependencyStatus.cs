// Stand-in for the host framework's DependencyStatus: the state of a dependency recorded in a cache entry.
namespace NationalInstruments.Compiler
{
    public enum DependencyStatus
    {
        UpToDate,
        NotSignificant,
        Preresolved,
        OutOfDate,
    }
}

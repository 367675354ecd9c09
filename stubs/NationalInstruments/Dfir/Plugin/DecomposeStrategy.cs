// Stand-in for the host framework's DecomposeStrategy: when a node is decomposed into simpler nodes.
namespace NationalInstruments.Dfir.Plugin
{
    public enum DecomposeStrategy
    {
        NotDecomposable,
        DecomposeDuringParallelTransformOnly,
        AlwaysDecompose,
    }
}

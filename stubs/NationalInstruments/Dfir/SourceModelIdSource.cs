// Stand-in for the host framework's SourceModelIdSource: where the source model ids of a new wire come from.
namespace NationalInstruments.Dfir
{
    public enum SourceModelIdSource
    {
        NoSourceModelId,
        FCI,
        PD,
    }
}

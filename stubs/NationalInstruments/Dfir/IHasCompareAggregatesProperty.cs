// Stand-in for the host framework's IHasCompareAggregatesProperty: a primitive with a setting of whether arrays and clusters compare as wholes (true) or element by element.
namespace NationalInstruments.Dfir
{
    public interface IHasCompareAggregatesProperty
    {
        bool CompareAggregates { get; }
    }
}

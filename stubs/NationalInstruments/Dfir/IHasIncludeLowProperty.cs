// Stand-in for the host framework's IHasIncludeLowProperty: a primitive with a setting of whether an in-range check includes the lower limit.
namespace NationalInstruments.Dfir
{
    public interface IHasIncludeLowProperty
    {
        bool IncludeLow { get; }
    }
}

// Stand-in for the host framework's IHasIncludeHighProperty: a primitive with a setting of whether an in-range check includes the upper limit.
namespace NationalInstruments.Dfir
{
    public interface IHasIncludeHighProperty
    {
        bool IncludeHigh { get; }
    }
}

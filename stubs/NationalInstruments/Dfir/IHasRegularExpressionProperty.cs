// Stand-in for the host framework's IHasRegularExpressionProperty: a primitive with a setting of whether a search pattern is a regular expression.
namespace NationalInstruments.Dfir
{
    public interface IHasRegularExpressionProperty
    {
        bool IsRegularExpression { get; }
    }
}

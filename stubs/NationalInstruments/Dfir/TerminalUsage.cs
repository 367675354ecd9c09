// Stand-in for the host framework's TerminalUsage: what a terminal is used for.
namespace NationalInstruments.Dfir
{
    public enum TerminalUsage
    {
        Unknown,
        Control,
        Indicator,
        SearchIndexAfter,
        StaticCallDefaultValue,
    }
}

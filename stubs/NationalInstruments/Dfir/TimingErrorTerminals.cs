// Stand-in for the host framework's TimingErrorTerminals: terminal names of a timed loop's error node.
namespace NationalInstruments.Dfir
{
    public static class TimingErrorTerminals
    {
        public const string Error = "Error";
    }
}

// Stand-in for the host framework's TerminalInfo: the input and the output terminal that pass one
// parameter of a call (either may be null).
namespace NationalInstruments.Dfir
{
    public struct TerminalInfo
    {
        public TerminalInfo(Terminal first, Terminal second)
        {
            First = first;
            Second = second;
        }

        public Terminal First { get; }

        public Terminal Second { get; }
    }
}

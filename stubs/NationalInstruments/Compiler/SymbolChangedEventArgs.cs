// Stand-in for the host framework's symbol change notice (NationalInstruments.Compiler).
using System;

namespace NationalInstruments.Compiler
{
    public class SymbolChangedEventArgs : EventArgs
    {
    }
}

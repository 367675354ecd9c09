// Stand-in for the host framework's read-only symbol table (NationalInstruments.Compiler).
using System.Collections.Generic;

namespace NationalInstruments.Compiler
{
    public interface IReadOnlySymbolTable : IEnumerable<Symbol>
    {
        /// <summary>Finds the symbol of this name (names compare ordinally).</summary>
        bool TryGetSymbol(string name, out Symbol symbol);
    }
}

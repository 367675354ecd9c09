// Stand-in for the host framework's read-only symbol table (NationalInstruments.Compiler.ReadOnlySymbolTable).
using System.Collections;
using System.Collections.Generic;

namespace NationalInstruments.Compiler
{
    /// <summary>Symbols by name, in the order they were added.</summary>
    public class ReadOnlySymbolTable : IReadOnlySymbolTable
    {
        /// <summary>The table without symbols.</summary>
        public static readonly IReadOnlySymbolTable Empty = new ReadOnlySymbolTable();

        protected readonly List<Symbol> Symbols = new List<Symbol>();

        public bool TryGetSymbol(string name, out Symbol symbol)
        {
            symbol = Symbols.Find(s => s.Name == name);
            return symbol != null;
        }

        public IEnumerator<Symbol> GetEnumerator() => Symbols.GetEnumerator();

        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();
    }
}

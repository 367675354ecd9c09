// Stand-in for the host framework's symbol table (NationalInstruments.Compiler.SymbolTable).
using System;

namespace NationalInstruments.Compiler
{
    /// <summary>A symbol table that symbols are added to.</summary>
    public sealed class SymbolTable : ReadOnlySymbolTable
    {
        private SymbolTable()
        {
        }

        public static SymbolTable Create() => new SymbolTable();

        /// <summary>Adds a symbol; a second symbol of the same name throws.</summary>
        public void Add(Symbol symbol)
        {
            if (TryGetSymbol(symbol.Name, out _))
            {
                throw new ArgumentException($"Symbol {symbol.Name} is already defined.", nameof(symbol));
            }
            Symbols.Add(symbol);
        }
    }
}

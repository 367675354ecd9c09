// Stand-in for the host framework's ReadOnlySymbolTable: named symbols (build symbols) that can be looked up.
using System.Collections.Generic;

namespace NationalInstruments.Compiler
{
    public class ReadOnlySymbolTable
    {
        private readonly Dictionary<string, object> _symbols;

        public ReadOnlySymbolTable(IDictionary<string, object> symbols)
        {
            _symbols = new Dictionary<string, object>(symbols);
        }

        public static readonly ReadOnlySymbolTable Empty = new ReadOnlySymbolTable(new Dictionary<string, object>());

        public bool TryGetSymbol(string name, out object value) => _symbols.TryGetValue(name, out value);
    }
}

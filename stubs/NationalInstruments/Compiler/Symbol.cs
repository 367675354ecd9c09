// Stand-in for the host framework's build symbol (NationalInstruments.Compiler.Symbol).
namespace NationalInstruments.Compiler
{
    /// <summary>A named build symbol and its value.</summary>
    public sealed class Symbol
    {
        public Symbol(string name, string value, SymbolType type)
        {
            Name = name;
            Value = value;
            Type = type;
        }

        public string Name { get; }

        public string Value { get; }

        public SymbolType Type { get; }
    }
}

// Stand-in for the host framework's symbol table provider levels (NationalInstruments.Compiler).
namespace NationalInstruments.Compiler
{
    /// <summary>Where a provider's symbols sit in the lookup order.</summary>
    public enum SymbolTableProviderLevel
    {
        /// <summary>Symbols of the system a target runs on.</summary>
        BaseSystem,
    }
}

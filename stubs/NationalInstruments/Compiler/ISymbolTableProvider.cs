// Stand-in for the host framework's symbol table provider (NationalInstruments.Compiler.ISymbolTableProvider):
// an envoy service that supplies build symbols (conditional disable symbols) to an envoy and its children.
using System;

namespace NationalInstruments.Compiler
{
    public interface ISymbolTableProvider
    {
        event EventHandler<SymbolChangedEventArgs> SymbolChanged;

        SymbolTableProviderLevel Level { get; }

        IReadOnlySymbolTable SymbolTableForChildren { get; }

        IReadOnlySymbolTable SymbolTableForAssociatedEnvoy { get; }
    }
}

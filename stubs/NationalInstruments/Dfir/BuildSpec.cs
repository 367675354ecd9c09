// Stand-in for the host framework's BuildSpec: how and by which target compiler an item is built
// (its source name, output name, target, component type and compiler symbols).
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Linking;

namespace NationalInstruments.Dfir
{
    public class BuildSpec
    {
        public BuildSpec(TargetCompiler targetCompiler)
        {
            TargetCompiler = targetCompiler;
            CompilerSymbols = ReadOnlySymbolTable.Empty;
        }

        /// <summary>A top-level build spec of <paramref name="topLevelName"/>, built by <paramref name="targetCompiler"/>.</summary>
        public BuildSpec(ExtendedQualifiedName buildSpecSourceName, string componentTypeIdentifier, IReadOnlySymbolTable compilerSymbols,
            TargetCompiler targetCompiler, ExtendedQualifiedName topLevelName)
        {
            BuildSpecSourceName = buildSpecSourceName?.Name ?? QualifiedName.Empty;
            ComponentTypeIdentifier = componentTypeIdentifier;
            CompilerSymbols = compilerSymbols ?? ReadOnlySymbolTable.Empty;
            TargetCompiler = targetCompiler;
            OutputName = topLevelName;
            Contents = new[] { topLevelName };
        }

        /// <summary>A child build spec of <paramref name="parent"/> for <paramref name="childName"/>; it keeps the parent's target and symbols.</summary>
        public BuildSpec(BuildSpec parent, ExtendedQualifiedName childName, IEnumerable<ExtendedQualifiedName> contents)
        {
            Parent = parent;
            BuildSpecSourceName = parent.BuildSpecSourceName;
            ComponentTypeIdentifier = parent.ComponentTypeIdentifier;
            CompilerSymbols = parent.CompilerSymbols;
            TargetCompiler = parent.TargetCompiler;
            OutputName = childName;
            Contents = contents.ToList();
        }

        public TargetCompiler TargetCompiler { get; }

        public BuildSpec Parent { get; }

        /// <summary>The name of the source of the build spec.</summary>
        public QualifiedName BuildSpecSourceName { get; } = QualifiedName.Empty;

        /// <summary>What kind of component the spec builds.</summary>
        public string ComponentTypeIdentifier { get; }

        /// <summary>The name of what the spec outputs.</summary>
        public ExtendedQualifiedName OutputName { get; }

        public IEnumerable<ExtendedQualifiedName> Contents { get; } = Enumerable.Empty<ExtendedQualifiedName>();

        public IReadOnlySymbolTable CompilerSymbols { get; }

        /// <summary>The name of the target whose compiler builds with this spec.</summary>
        public QualifiedName TargetName => (TargetCompiler as DelegatingTargetCompiler)?.TargetName ?? QualifiedName.Empty;

        public bool TryGetSymbol(string name, out Symbol symbol) => CompilerSymbols.TryGetSymbol(name, out symbol);
    }
}

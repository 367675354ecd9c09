// Stand-in for the host framework's ExportedFunctionCompileHelper: the entry point attribute of a root and the
// signature of an entry point.
using System;
using System.Runtime.CompilerServices;
using NationalInstruments.Compiler;
using NationalInstruments.Dfir;

namespace NationalInstruments.MocCommon.Components.Compiler
{
    public static class ExportedFunctionCompileHelper
    {
        private static readonly ConditionalWeakTable<DfirRoot, BuiltComponentEntryPointFunctionAttribute> _attributes =
            new ConditionalWeakTable<DfirRoot, BuiltComponentEntryPointFunctionAttribute>();

        /// <summary>The entry point attribute the host set on the root; throws when it has none.</summary>
        public static BuiltComponentEntryPointFunctionAttribute GetBuiltComponentEntryPointFunctionAttribute(DfirRoot targetDfir) =>
            _attributes.TryGetValue(targetDfir, out var attribute) ? attribute : throw new InvalidOperationException("The root is not an entry point of a built component.");

        public static void SetBuiltComponentEntryPointFunctionAttribute(DfirRoot targetDfir, BuiltComponentEntryPointFunctionAttribute attribute)
        {
            _attributes.Remove(targetDfir);
            _attributes.Add(targetDfir, attribute);
        }

        /// <summary>The signature of the entry point <paramref name="targetDfir"/>.</summary>
        public static CompileSignature GenerateCompileSignature(DfirRoot targetDfir, int argumentsHashCode, Version entryPointVersion, bool isVoidReturn) =>
            new EntryPointCompileSignature(targetDfir.Name, targetDfir.Reentrancy, argumentsHashCode, entryPointVersion, isVoidReturn);
    }
}

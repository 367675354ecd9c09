// Stand-in for the host framework's GllInterfaceCompileHelper: the built component attribute of a GLL interface root.
using System;
using System.Runtime.CompilerServices;
using NationalInstruments.Dfir;

namespace NationalInstruments.MocCommon.Components.Compiler
{
    public static class GllInterfaceCompileHelper
    {
        private static readonly ConditionalWeakTable<DfirRoot, BuiltComponentFunctionAttribute> _attributes =
            new ConditionalWeakTable<DfirRoot, BuiltComponentFunctionAttribute>();

        /// <summary>The attribute the host set on the root; throws when it has none.</summary>
        public static BuiltComponentFunctionAttribute GetBuiltComponentFunctionAttribute(DfirRoot targetDfir) =>
            _attributes.TryGetValue(targetDfir, out var attribute) ? attribute : throw new InvalidOperationException("The root is not a built component.");

        public static void SetBuiltComponentFunctionAttribute(DfirRoot targetDfir, BuiltComponentFunctionAttribute attribute)
        {
            _attributes.Remove(targetDfir);
            _attributes.Add(targetDfir, attribute);
        }
    }
}

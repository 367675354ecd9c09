// Stand-in for the host framework's TypeDefinitionHelper: what a type root (class or typedef) defines; the host
// sets it when it builds the root.
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;

namespace NationalInstruments.Compiler
{
    public static class TypeDefinitionHelper
    {
        private static readonly ConditionalWeakTable<DfirRoot, TypeDefinition> _definitions = new ConditionalWeakTable<DfirRoot, TypeDefinition>();

        /// <summary>Records what the type root <paramref name="root"/> defines.</summary>
        public static void SetTypeDefinition(DfirRoot root, NIType type, object defaultValue, IDictionary<string, NIType> functions, SpecAndQName parentClass)
        {
            _definitions.Remove(root);
            _definitions.Add(root, new TypeDefinition { Type = type, DefaultValue = defaultValue, Functions = new Dictionary<string, NIType>(functions ?? new Dictionary<string, NIType>()), ParentClass = parentClass });
        }

        public static NIType GetTypeDefinitionDfirRootType(DfirRoot root) => Get(root).Type;

        /// <summary>The default value of the type, or null when it has none.</summary>
        public static object GetTypeDefinitionDefaultValue(DfirRoot root) => Get(root).DefaultValue;

        /// <summary>The member functions of a class, by name.</summary>
        public static Dictionary<string, NIType> GetTypeDefinitionFunctions(DfirRoot root) => Get(root).Functions;

        /// <summary>The parent class of a class, or null.</summary>
        public static SpecAndQName GetParentClassSpecAndQName(DfirRoot root) => Get(root).ParentClass;

        private static TypeDefinition Get(DfirRoot root) => _definitions.TryGetValue(root, out var definition) ? definition : new TypeDefinition();

        private sealed class TypeDefinition
        {
            public NIType Type;
            public object DefaultValue;
            public Dictionary<string, NIType> Functions = new Dictionary<string, NIType>();
            public SpecAndQName ParentClass;
        }
    }
}

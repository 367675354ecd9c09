// Stand-in for the host framework's typedef helpers of its data management layer.
using System.Linq;
using NationalInstruments.DataTypes;

namespace NationalInstruments.DataManagement.SourceModel
{
    /// <summary>Helpers for types defined by a type definition.</summary>
    public static class TypeDefinitionDataHelpers
    {
        /// <summary>The type without its typedef name, unless the definition encapsulates its data (a class).</summary>
        public static NIType RemoveNonEncapsulatedTypeDefinition(NIType type)
        {
            return type.IsTypedef() && !type.IsClass() ? type.With(d => { d.IsTypedef = false; d.Name = null; }) : type;
        }

        /// <summary>The type with every typedef name inside it removed, classes (which encapsulate their data) left as they are.</summary>
        public static NIType RemoveAllNonEncapsulatedTypeDefinitions(this NIType type)
        {
            if (type.IsClass() || type.IsUnset())
            {
                return type;
            }
            return RemoveNonEncapsulatedTypeDefinition(type).With(d =>
            {
                d.Inner = d.Inner.RemoveAllNonEncapsulatedTypeDefinitions();
                d.Children = d.Children.Select(c => c.RemoveAllNonEncapsulatedTypeDefinitions()).ToArray();
            });
        }
    }
}

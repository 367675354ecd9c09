// Stand-in for the host framework's typedef helpers of its data management layer.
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
    }
}

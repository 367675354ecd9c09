using System.Collections.Generic;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Compiler.Dfir;

namespace NationalInstruments.NativeTarget.Compiler.Dfir
{
    /// <summary>
    /// Defines extension methods which transform a plugin primitive <see cref="Node"/>
    /// to a <see cref="LegacyPrimitive"/>
    /// </summary>
    public static class LegacyPrimitiveNodeExtensions
    {
        /// <summary>
        /// Create a <see cref="LegacyPrimitive"/> from a <see cref="Node"/>
        /// </summary>        
        /// <param name="node">The node from which to transforms</param>
        /// <param name="diagram">The diagram of the <see cref="LegacyPrimitive"/></param>
        /// <param name="terminalAssociator">A terminal mapping for the Methods Supplement data</param>
        /// <param name="typeSpecificData">The type specific data for the Methods Supplement</param>
        /// <param name="terminalData">The terminal datas for the Methods supplement</param>
        /// <param name="resourceId">the resource id</param>
        /// <returns>The newly created <see cref="LegacyPrimitive"/></returns>
        public static LegacyPrimitive CreateLegacyPrimitiveFromPluginPrimitive(
            this Node node,
            Diagram diagram,
            DecompositionTerminalAssociator terminalAssociator,
            TypeSpecificPrimitiveData typeSpecificData,
            IList<TypeSpecificTerminalData> terminalData,
            int resourceId
            )
        {
            // The resource name from the type-specific data becomes the node's Name, not its
            // resource. The native resource is identified only by resourceId.
            var primitive = LegacyPrimitive.Create(
                diagram,
                typeSpecificData.ResourceName,
                resourceId,
                typeSpecificData.Functional,
                typeSpecificData.Async,
                typeSpecificData.NumTerminals);

            // terminalData and node.Terminals must each hold at least NumTerminals entries, or
            // indexing throws. Terminal i of the source node maps to terminal i of the primitive.
            for (int i = 0; i < typeSpecificData.NumTerminals; i++)
            {
                var terminalAttribute = terminalData[i];
                var terminal = primitive.Terminals[i];

                // The constructor leaves terminals untyped and undirected, so each one takes its
                // type and direction from the matching terminal of the plugin node.
                terminal.DataType = node.Terminals[i].DataType;
                terminal.Direction = node.Terminals[i].Direction;

                // Each terminal is registered by its name from the type-specific data, so later
                // lookups resolve the plugin's terminal names to the new primitive.
                terminalAssociator.AssociateTerminalByName(terminalAttribute.Name, terminal);
            }

            return primitive;
        }
    }
}

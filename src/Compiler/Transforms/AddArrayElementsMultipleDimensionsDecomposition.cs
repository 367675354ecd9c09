/*
 * Handles the multi-dimensional case of the same decomposition. It reuses the base class's checks
 * and template update but names the _ND template, and it requires a rank above one, so this class
 * and its base never both claim the same node.
 */
using NationalInstruments.DataTypes;
using NationalInstruments.DataTypes.Attributes;
using NationalInstruments.Diagnostics;
using NationalInstruments.Dfir;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    public class AddArrayElementsMultipleDimensionsDecomposition : AddArrayElementsDecomposition
    {
        public AddArrayElementsMultipleDimensionsDecomposition(INumericProfiler numericProfiler) : base(numericProfiler) {}

        public override string VITemplateNameString => @"node_template_AddArrayElements_ND.gvi";

        protected override bool IsDecomposable(AddArrayElementsPrimitive prim)
        {
            return prim.NumericArrayTerminal.DataType.GetRank() > 1 && ShouldDecompose(prim);
        }
    }
}

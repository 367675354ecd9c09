// Stand-in for the host framework's ArrayElementsOperationDecompositionHelper: fits the template of an
// array elements operation to the primitive it replaces.
using System.Linq;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir.Transforms
{
    public static class ArrayElementsOperationDecompositionHelper
    {
        /// <summary>Gives the adders of the Add Array Elements template the type and modes of the primitive's sum.</summary>
        public static void UpdateAddElementsImplementation(AddArrayElementsPrimitive primitive, DfirRoot implementation)
        {
            var sum = primitive.SumTerminal;
            var adders = implementation.BlockDiagram.GetAllNodes().Where(n =>
                n is AddPrimitive || (n is CompoundArithmeticNode compound && compound.Mode == CompoundArithmeticNodeMode.Add));
            foreach (var adder in adders.ToList())
            {
                adder.OutputTerminals.First().Override(sum.DataType, sum.GetOverflowMode(), sum.GetQuantizationMode());
            }
        }
    }
}

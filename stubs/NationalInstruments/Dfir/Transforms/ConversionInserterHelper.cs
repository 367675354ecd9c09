// Stand-in for the host framework's ConversionInserterHelper: makes the node converting a value to a type.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir.Transforms
{
    public static class ConversionInserterHelper
    {
        /// <summary>
        /// Makes, on <paramref name="diagram"/>, a conversion to <paramref name="type"/>: To Fixed-Point for
        /// fixed-point types, a numeric conversion for other numbers. Gives no nodes for other types.
        /// </summary>
        public static IEnumerable<Node> InsertConversionPrimitive(Diagram diagram, NIType type, SourceModelIdCollection sourceModelIds, out Terminal inputTerminal, out Terminal outputTerminal)
        {
            inputTerminal = null;
            outputTerminal = null;
            Node node;
            if (type.IsAnyFixedPoint())
            {
                var toFixedPoint = ToFixedPointPrimitive.Create(diagram);
                inputTerminal = toFixedPoint.NumberTerminal;
                outputTerminal = toFixedPoint.FixedPointTerminal;
                node = toFixedPoint;
            }
            else if (type.IsNumeric())
            {
                var conversion = ConversionPrimitive.Create(diagram);
                inputTerminal = conversion.XTerminal;
                outputTerminal = conversion.ResultTerminal;
                node = conversion;
            }
            else
            {
                return Enumerable.Empty<Node>();
            }
            outputTerminal.DataType = type;
            node.SetSourceModelId(sourceModelIds);
            return new[] { node };
        }
    }
}

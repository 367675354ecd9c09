// Stand-in for the host framework's VIRefnumJsonSerializationHelpers: the numbers the runtime engine
// reads for connector pane patterns and terminal positions.
using System.Globalization;
using System.Linq;

namespace NationalInstruments.DataTypes
{
    public static class VIRefnumJsonSerializationHelpers
    {
        /// <summary>The pattern of a connector pane of the given size: height in the high 16 bits, width in the low.</summary>
        public static string EncodeConnectorPaneSize(int height, int width) => ((height << 16) | (width & 0xFFFF)).ToString(CultureInfo.InvariantCulture);

        /// <summary>The position of a connector pane terminal, from the digits its name ends with; -1 when it has none.</summary>
        public static string EncodeConnectorPanePositionValue(string terminalName)
        {
            var digits = new string((terminalName ?? string.Empty).Reverse().TakeWhile(char.IsDigit).Reverse().ToArray());
            return digits.Length == 0 ? "-1" : int.Parse(digits, CultureInfo.InvariantCulture).ToString(CultureInfo.InvariantCulture);
        }

        /// <summary>The PTab flags of a parameter from its passing rules: 1 for an input, 2 for an output.</summary>
        public static int GetPtabValue(NIType parameter) => (parameter.IsInputParameter() ? 1 : 0) | (parameter.IsOutputParameter() ? 2 : 0);
    }
}

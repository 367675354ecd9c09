// Stand-in for the host framework's ParameterCallIndex: the connector pane order of a method's
// parameters, kept as an attribute of the method type (parameter name to call index).
using System.Collections.Generic;

namespace NationalInstruments.DataTypes
{
    public static class ParameterCallIndex
    {
        public const string CallIndexAttributeName = "NI.CallIndex";

        public static bool ContainsCallIndexAttribute(NIType methodType) => methodType.TryGetAttributeValue(CallIndexAttributeName) != null;

        /// <summary>The call index of <paramref name="parameter"/>, from the attribute of <paramref name="callIndexType"/>; its position when not listed.</summary>
        public static int GetCallIndex(NIType callIndexType, NIType parameter)
        {
            var indices = callIndexType.GetAttributeValue(CallIndexAttributeName).Value as IDictionary<string, int>;
            return indices != null && indices.TryGetValue(parameter.GetName(), out var index) ? index : callIndexType.GetParameters().IndexOf(parameter);
        }
    }
}

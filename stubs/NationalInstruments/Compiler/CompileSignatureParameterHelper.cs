// Stand-in for the host framework's CompileSignatureParameterHelper: converts method types and connector pane data
// items into signature parameters.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;

namespace NationalInstruments.Compiler
{
    public static class CompileSignatureParameterHelper
    {
        /// <summary>The parameters of a method (function) type, in order.</summary>
        public static IEnumerable<CompileSignatureParameter> GetCompileParameters(this NIType methodType) =>
            methodType.GetParameters().Select((p, i) => new CompileSignatureParameter(p.GetName(), p.GetName(), p.GetDataType(),
                p.GetInputParameterPassingRule(), p.GetOutputParameterPassingRule(), i)).ToList();

        /// <summary>The parameters of a root's connector pane: its data items that are not hidden, inputs first, each by call index.</summary>
        public static List<CompileSignatureParameter> GetParameters(DfirRoot dfirRoot) =>
            OrderByDirectionThenByCallIndex(dfirRoot.DataItems.Where(d => d.ConnectorPaneConfiguration != DataItemConnectorPaneConfiguration.Hidden))
                .Select(ConvertToParameter).ToList();

        /// <summary>The data items with inputs (controls) before outputs (indicators), each group by call index.</summary>
        public static IEnumerable<DataItem> OrderByDirectionThenByCallIndex(IEnumerable<DataItem> dataItems) =>
            dataItems.OrderBy(d => d.IsOutput ? 1 : 0).ThenBy(d => d.ConnectorPaneIndex).ToList();

        /// <summary>The parameter of a connector pane data item; an indicator passes its value out, any other item in.</summary>
        public static CompileSignatureParameter ConvertToParameter(DataItem dataItem) =>
            new CompileSignatureParameter(dataItem.ConnectorPaneName, dataItem.Name, dataItem.DataType,
                dataItem.IsOutput ? NIParameterPassingRule.NotAllowed : dataItem.ConnectorPaneInputPassingRule,
                dataItem.IsOutput ? dataItem.ConnectorPaneOutputPassingRule : NIParameterPassingRule.NotAllowed,
                dataItem.ConnectorPaneIndex);
    }
}

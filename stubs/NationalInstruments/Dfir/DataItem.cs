// Stand-in for the host framework's DataItem: a control or indicator of a DfirRoot, read and written
// on the diagram through data accessors and, when on the connector pane, passed by callers.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class DataItem
    {
        private readonly List<DataAccessor> _accessors = new List<DataAccessor>();
        private string _connectorPaneName;

        private DataItem(DfirRoot root, string name, NIType dataType, int connectorPaneIndex, DataItemConnectorPaneConfiguration configuration)
        {
            DfirRoot = root;
            Name = name;
            DataType = dataType;
            ConnectorPaneIndex = connectorPaneIndex;
            ConnectorPaneConfiguration = configuration;
            AdaptToDiagramType = true;
            root.AddDataItem(this);
        }

        /// <summary>Adds a data item to <paramref name="root"/> (connector pane index -1 when not on the pane).</summary>
        public static DataItem Create(DfirRoot root, string name, NIType dataType, int connectorPaneIndex, DataItemConnectorPaneConfiguration configuration) =>
            new DataItem(root, name, dataType, connectorPaneIndex, configuration);

        public DfirRoot DfirRoot { get; }

        public string Name { get; set; }

        public NIType DataType { get; set; }

        /// <summary>The item's name as compiled code names it.</summary>
        public string CompiledName => Compiler.CompileHelper.ConvertToValidCompiledName(Name);

        public int ConnectorPaneIndex { get; set; }

        /// <summary>Whether the item has a place on the connector pane.</summary>
        public bool IsOnConnectorPane => ConnectorPaneIndex >= 0;

        public DataItemConnectorPaneConfiguration ConnectorPaneConfiguration { get; set; }

        /// <summary>The position name of the item on the connector pane (its own name unless set).</summary>
        public string ConnectorPaneName
        {
            get { return _connectorPaneName ?? Name; }
            set { _connectorPaneName = value; }
        }

        public NIParameterPassingRule ConnectorPaneInputPassingRule { get; set; } = NIParameterPassingRule.Optional;

        public NIParameterPassingRule ConnectorPaneOutputPassingRule { get; set; } = NIParameterPassingRule.Optional;

        /// <summary>What the item is bound to outside the VI.</summary>
        public System.Collections.Generic.IList<DataItemBindingInfo> BindingInfo { get; } = new System.Collections.Generic.List<DataItemBindingInfo>();

        /// <summary>The number of values kept for a buffered item (0 when not buffered).</summary>
        public int BufferSize { get; set; }

        /// <summary>Whether a Boolean control latches (returns to its default once read).</summary>
        public bool IsLatched { get; set; }

        /// <summary>Whether the item takes the type of what is wired to it on the diagram.</summary>
        public bool AdaptToDiagramType { get; set; }

        public bool IsOutput => ConnectorPaneConfiguration == DataItemConnectorPaneConfiguration.Indicator;

        /// <summary>The item's default value, or null for the type's default.</summary>
        public object DefaultValue { get; set; }

        public IEnumerable<DataAccessor> DataAccessors => _accessors.Where(a => a.ParentNode != null && a.DfirRoot == DfirRoot).ToList();

        internal void AddAccessor(DataAccessor accessor) => _accessors.Add(accessor);

        public override string ToString() => "DataItem " + Name;
    }
}

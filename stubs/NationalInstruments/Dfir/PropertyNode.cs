// Stand-in for the host framework's DFIR PropertyNode: reads or writes fields of an instance (a
// cluster, class or refnum). Terminals: instance in, instance out, then one per property item.
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class PropertyNode : Node, IPropertyNode
    {
        private readonly List<PropertyItemTerminalWrapper> _items = new List<PropertyItemTerminalWrapper>();

        private PropertyNode(Diagram parentDiagram, NIType instanceType)
            : base(parentDiagram)
        {
            Instance = new PropertyNodeInstance(instanceType, PropertyNodeMode.Default);
            CreateTerminal(Direction.Input, instanceType);
            CreateTerminal(Direction.Output, instanceType);
        }

        private PropertyNode(Diagram newParentDiagram, PropertyNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
            Instance = nodeToCopy.Instance;
            foreach (var item in nodeToCopy._items)
            {
                _items.Add(new PropertyItemTerminalWrapper(this, item.Property, copyInfo.GetMappingFor(item.Terminal), item.Action));
            }
        }

        public static PropertyNode Create(Diagram parentDiagram, NIType instanceType) => new PropertyNode(parentDiagram, instanceType);

        public static PropertyNode Create(Diagram parentDiagram, NIType instanceType, bool hasErrorTerminals) => new PropertyNode(parentDiagram, instanceType);

        public PropertyNodeInstance Instance { get; set; }

        /// <summary>Adds a property item with a new terminal (an output for reads, an input for writes).</summary>
        public PropertyItemTerminalWrapper AddPropertyItem(NIFieldAccessPolicies action, NIType dataType, PropertyPath path)
        {
            var terminal = CreateTerminal(PropertyNodeInterfaceHelpers.GetPropertyItemDirectionFromAction(action), dataType, path.ToString());
            var item = new PropertyItemTerminalWrapper(this, new PropertyItem(path), terminal, action);
            _items.Add(item);
            return item;
        }

        public NIType InstanceDataType
        {
            get { return Instance.Type; }
            set { Instance = new PropertyNodeInstance(value, Instance.Mode); }
        }

        public NIType CallingScopeDeclaringType => DfirRoot.GetDeclaringType();
        public bool HasInstanceInTerminal => true;
        public bool HasInstanceOutTerminal => true;
        public Terminal InstanceInTerminal => Terminals[0];
        public Terminal InstanceOutTerminal => Terminals[1];
        /// <summary>The index of the first property item terminal.</summary>
        public int PropertyItemsTerminalOffset => 2;
        public bool HasSubItemTerminal { get; set; }
        public Terminal SubItemTerminal => null;
        public bool HasErrorTerminals { get; set; }
        public Terminal ErrorInTerminal => null;
        public Terminal ErrorOutTerminal => null;
        public bool PullInstanceTypeFromConnectedTerminal => false;
        public NIFieldAccessPolicies Action => this.ComputeAction();
        public PropertyNodeMode Mode => Instance.Mode;
        public EnumerableView<PropertyItemTerminalWrapper> PropertyItems => new EnumerableView<PropertyItemTerminalWrapper>(_items.Where(i => i.Terminal.ParentNode == this).ToList());
        public bool IsPlaceholder => false;
        public bool AdaptPropertiesToType { get; set; }

        public NIType? ValidateInstanceType(NIType instanceType) => null;

        public void ToggleHasSubItemTerminal(bool hasSubItemTerminal, NIType terminalType) => HasSubItemTerminal = hasSubItemTerminal;

        public override bool IsFunctionallyEquivalentTo(Node compareAgainst) =>
            base.IsFunctionallyEquivalentTo(compareAgainst) && this.PropertyNodeInterfaceFieldsFunctionallyEquivalent((PropertyNode)compareAgainst);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitPropertyNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new PropertyNode((Diagram)newParentNode, this, copyInfo);
    }
}

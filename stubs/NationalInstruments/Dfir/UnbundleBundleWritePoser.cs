// Stand-in for the host framework's UnbundleBundleWritePoser: the border node of an in-place element
// structure bundling the fields back into the cluster; paired with its read poser. Its property items
// name the fields.
using System.Collections.Generic;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class UnbundleBundleWritePoser : BorderNode, IPropertyNode
    {
        private readonly List<PropertyItemTerminalWrapper> _items = new List<PropertyItemTerminalWrapper>();

        private UnbundleBundleWritePoser(Structure parentStructure, UnbundleBundleReadPoser readPoser, NIType clusterType)
            : base(parentStructure)
        {
            Direction = Direction.Output;
            CreateStandardTerminals(Direction.Output, 1, 1, clusterType);
            ReadPoser = readPoser;
            InstanceDataType = clusterType;
        }

        private UnbundleBundleWritePoser(Structure newParentStructure, UnbundleBundleWritePoser nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
            ReadPoser = (UnbundleBundleReadPoser)copyInfo.GetMappingFor(nodeToCopy.ReadPoser);
            InstanceDataType = nodeToCopy.InstanceDataType;
            foreach (var item in nodeToCopy._items)
            {
                _items.Add(new PropertyItemTerminalWrapper(this, item.Property, copyInfo.GetMappingFor(item.Terminal), item.Action));
            }
        }

        /// <summary>Makes the read poser and this write poser on <paramref name="parentStructure"/> for a cluster of <paramref name="clusterType"/>.</summary>
        public static UnbundleBundleWritePoser Create(Structure parentStructure, NIType clusterType) =>
            new UnbundleBundleWritePoser(parentStructure, UnbundleBundleReadPoser.Create(parentStructure), clusterType);

        /// <summary>The read poser paired with this one.</summary>
        public UnbundleBundleReadPoser ReadPoser { get; }

        /// <summary>Adds the field at <paramref name="path"/>, with its inner input terminal.</summary>
        public PropertyItemTerminalWrapper AddPropertyItem(NIType dataType, PropertyPath path)
        {
            var terminal = AddInnerTerminal(ParentStructure.Diagram, Direction.Input, dataType, path.ToString());
            var item = new PropertyItemTerminalWrapper(this, new PropertyItem(path), terminal, NIFieldAccessPolicies.Write);
            _items.Add(item);
            return item;
        }

        public NIType InstanceDataType { get; set; }
        public NIType CallingScopeDeclaringType => DfirRoot.GetDeclaringType();
        public bool HasInstanceInTerminal => false;
        public bool HasInstanceOutTerminal => true;
        public Terminal InstanceInTerminal => null;
        public Terminal InstanceOutTerminal => GetOuterTerminal(0);
        public bool HasSubItemTerminal { get; set; }
        public Terminal SubItemTerminal => null;
        public bool HasErrorTerminals { get; set; }
        public Terminal ErrorInTerminal => null;
        public Terminal ErrorOutTerminal => null;
        public bool PullInstanceTypeFromConnectedTerminal => false;
        public NIFieldAccessPolicies Action => NIFieldAccessPolicies.Write;
        public PropertyNodeMode Mode => PropertyNodeMode.Default;
        public EnumerableView<PropertyItemTerminalWrapper> PropertyItems => new EnumerableView<PropertyItemTerminalWrapper>(_items);
        public bool IsPlaceholder => false;
        public bool AdaptPropertiesToType { get; set; }

        public NIType? ValidateInstanceType(NIType instanceType) => null;

        public void ToggleHasSubItemTerminal(bool hasSubItemTerminal, NIType terminalType) => HasSubItemTerminal = hasSubItemTerminal;

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitUnbundleBundleWritePoser(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new UnbundleBundleWritePoser((Structure)newParentNode, this, copyInfo);
    }
}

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

        /// <summary>The read poser paired with this one.</summary>
        public UnbundleBundleReadPoser ReadPoser { get; }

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

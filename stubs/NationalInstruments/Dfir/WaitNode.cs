// Stand-in for the host framework's WaitNode: the wait timing node.
namespace NationalInstruments.Dfir
{
    public class WaitNode : TimingNodeBase
    {
        private WaitNode(Diagram parentDiagram, TimingUnit units, TimingCounterSize counterSize)
            : base(parentDiagram, units, counterSize, "in:time to wait", "out:value")
        {
        }

        private WaitNode(Diagram newParentDiagram, WaitNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static WaitNode Create(Diagram parentDiagram, TimingUnit units, TimingCounterSize counterSize) => new WaitNode(parentDiagram, units, counterSize);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new WaitNode((Diagram)newParentNode, this, copyInfo);
    }
}

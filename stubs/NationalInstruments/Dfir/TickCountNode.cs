// Stand-in for the host framework's TickCountNode: the tick count timing node.
namespace NationalInstruments.Dfir
{
    public class TickCountNode : TimingNodeBase
    {
        private TickCountNode(Diagram parentDiagram, TimingUnit units, TimingCounterSize counterSize)
            : base(parentDiagram, units, counterSize, "out:value")
        {
        }

        private TickCountNode(Diagram newParentDiagram, TickCountNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static TickCountNode Create(Diagram parentDiagram, TimingUnit units, TimingCounterSize counterSize) => new TickCountNode(parentDiagram, units, counterSize);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new TickCountNode((Diagram)newParentNode, this, copyInfo);
    }
}

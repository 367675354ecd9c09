// Stand-in for the host framework's LoopTimerNode: the loop timer timing node.
namespace NationalInstruments.Dfir
{
    public class LoopTimerNode : TimingNodeBase
    {
        private LoopTimerNode(Diagram parentDiagram, TimingUnit units, TimingCounterSize counterSize)
            : base(parentDiagram, units, counterSize, "in:time to wait", "out:value")
        {
        }

        private LoopTimerNode(Diagram newParentDiagram, LoopTimerNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static LoopTimerNode Create(Diagram parentDiagram, TimingUnit units, TimingCounterSize counterSize) => new LoopTimerNode(parentDiagram, units, counterSize);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new LoopTimerNode((Diagram)newParentNode, this, copyInfo);
    }
}

// Stand-in for the host framework's WaitUntilNextMultipleNode: the wait until next multiple timing node.
namespace NationalInstruments.Dfir
{
    public class WaitUntilNextMultipleNode : TimingNodeBase
    {
        private WaitUntilNextMultipleNode(Diagram parentDiagram, TimingUnit units, TimingCounterSize counterSize)
            : base(parentDiagram, units, counterSize, "in:multiple to wait", "out:value")
        {
        }

        private WaitUntilNextMultipleNode(Diagram newParentDiagram, WaitUntilNextMultipleNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static WaitUntilNextMultipleNode Create(Diagram parentDiagram, TimingUnit units, TimingCounterSize counterSize) => new WaitUntilNextMultipleNode(parentDiagram, units, counterSize);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new WaitUntilNextMultipleNode((Diagram)newParentNode, this, copyInfo);
    }
}

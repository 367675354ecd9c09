// Stand-in for the host framework's ExecutionSystemBorderNode: the node setting (right, inner) or giving the priority and processor.
namespace NationalInstruments.Dfir
{
    public class ExecutionSystemBorderNode : TimedLoopBorderNode
    {
        private ExecutionSystemBorderNode(Structure newParent, ExecutionSystemBorderNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParent, nodeToCopy, copyInfo)
        {
        }

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ExecutionSystemBorderNode((Structure)newParentNode, this, copyInfo);
    }
}

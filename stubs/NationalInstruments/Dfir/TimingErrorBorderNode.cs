// Stand-in for the host framework's TimingErrorBorderNode: the right outer node giving the loop's error.
namespace NationalInstruments.Dfir
{
    public class TimingErrorBorderNode : TimedLoopBorderNode
    {
        private TimingErrorBorderNode(Structure newParent, TimingErrorBorderNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParent, nodeToCopy, copyInfo)
        {
        }

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new TimingErrorBorderNode((Structure)newParentNode, this, copyInfo);
    }
}

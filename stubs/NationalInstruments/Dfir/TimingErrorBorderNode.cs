// Stand-in for the host framework's TimingErrorBorderNode: the right outer node giving the loop's error.
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class TimingErrorBorderNode : TimedLoopBorderNode
    {
        private TimingErrorBorderNode(TimedLoop loop)
            : base(loop, Direction.Output)
        {
            AddOuterTerminal(TimingErrorTerminals.Error, PFTypes.Error);
        }

        private TimingErrorBorderNode(Structure newParent, TimingErrorBorderNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParent, nodeToCopy, copyInfo)
        {
        }

        public static TimingErrorBorderNode Create(TimedLoop loop) => new TimingErrorBorderNode(loop);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new TimingErrorBorderNode((Structure)newParentNode, this, copyInfo);
    }
}

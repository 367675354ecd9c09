// Stand-in for the host framework's TimingStatisticsBorderNode: the left inner node giving the timing of the previous iteration.
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class TimingStatisticsBorderNode : TimedLoopBorderNode
    {
        private TimingStatisticsBorderNode(TimedLoop loop)
            : base(loop, Direction.Input)
        {
            AddInnerTerminal(TimingStatisticsTerminals.FinishedLate, PFTypes.Boolean);
            AddInnerTerminal(TimingStatisticsTerminals.ExpectedEnd, PFTypes.UInt64);
            AddInnerTerminal(TimingStatisticsTerminals.ActualEnd, PFTypes.UInt64);
            AddInnerTerminal(TimingStatisticsTerminals.GlobalEndTime, PFTypes.UInt64);
            AddInnerTerminal(TimingStatisticsTerminals.IterationDuration, PFTypes.UInt64);
            AddInnerTerminal(TimingStatisticsTerminals.ExpectedStart, PFTypes.UInt64);
            AddInnerTerminal(TimingStatisticsTerminals.ActualStart, PFTypes.UInt64);
            AddInnerTerminal(TimingStatisticsTerminals.GlobalStartTime, PFTypes.UInt64);
            AddInnerTerminal(TimingStatisticsTerminals.WakeupReason, PFTypes.UInt32);
        }

        private TimingStatisticsBorderNode(Structure newParent, TimingStatisticsBorderNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParent, nodeToCopy, copyInfo)
        {
        }

        public static TimingStatisticsBorderNode Create(TimedLoop loop) => new TimingStatisticsBorderNode(loop);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new TimingStatisticsBorderNode((Structure)newParentNode, this, copyInfo);
    }
}

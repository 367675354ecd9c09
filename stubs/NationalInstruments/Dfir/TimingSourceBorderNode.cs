// Stand-in for the host framework's TimingSourceBorderNode: the left input node of a timed loop with its
// timing source settings (period, source, structure name, deadline, offset, timeout, mode).
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class TimingSourceBorderNode : TimedLoopBorderNode
    {
        internal TimingSourceBorderNode(TimedLoop loop, string alarmName, string defaultTimingSourceName, string defaultTimingSourceType)
            : base(loop, Direction.Input)
        {
            AlarmName = alarmName;
            DefaultTimingSourceName = defaultTimingSourceName;
            DefaultTimingSourceType = defaultTimingSourceType;
            AddOuterTerminal(TimingSourceTerminals.Period, PFTypes.Int64);
            AddOuterTerminal(TimingSourceTerminals.Source, PFTypes.String);
            AddOuterTerminal(TimingSourceTerminals.Structure, PFTypes.String);
            AddOuterTerminal(TimingSourceTerminals.Deadline, PFTypes.Int64);
            AddOuterTerminal(TimingSourceTerminals.Offset, PFTypes.Int64);
            AddOuterTerminal(TimingSourceTerminals.Timeout, PFTypes.Int32);
            AddOuterTerminal(TimingSourceTerminals.Mode, PFTypes.UInt32);
        }

        private TimingSourceBorderNode(Structure newParent, TimingSourceBorderNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParent, nodeToCopy, copyInfo)
        {
            AlarmName = nodeToCopy.AlarmName;
            DefaultTimingSourceName = nodeToCopy.DefaultTimingSourceName;
            DefaultTimingSourceType = nodeToCopy.DefaultTimingSourceType;
        }

        public string AlarmName { get; }

        public string DefaultTimingSourceName { get; }

        public string DefaultTimingSourceType { get; }

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo)
        {
            var copy = new TimingSourceBorderNode((Structure)newParentNode, this, copyInfo);
            if (newParentNode is TimedLoop loop)
            {
                loop.LeftTimingSourceBorderNode = copy;
            }
            return copy;
        }
    }
}

// Stand-in for the host framework's DFIR TimedLoop: a loop timed by a timing source. It always has a
// timing source border node on its left; timing statistics, execution system and error border nodes
// are added as needed.
namespace NationalInstruments.Dfir
{
    public class TimedLoop : Loop
    {
        private TimedLoop(Diagram parentDiagram, string alarmName, string defaultTimingSourceName, string defaultTimingSourceType)
            : base(parentDiagram)
        {
            LeftTimingSourceBorderNode = new TimingSourceBorderNode(this, alarmName, defaultTimingSourceName, defaultTimingSourceType);
        }

        private TimedLoop(Diagram newParentDiagram, TimedLoop loopToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, loopToCopy, copyInfo)
        {
        }

        public static TimedLoop Create(Diagram parentDiagram, string alarmName, string defaultTimingSourceName, string defaultTimingSourceType) =>
            new TimedLoop(parentDiagram, alarmName, defaultTimingSourceName, defaultTimingSourceType);

        public TimingSourceBorderNode LeftTimingSourceBorderNode { get; internal set; }

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo)
        {
            var loop = new TimedLoop((Diagram)newParentNode, this, copyInfo);
            loop.CloneDiagrams(this, copyInfo);
            loop.CloneBorderNodes(this, copyInfo);
            loop.CopyContents(this, copyInfo);
            return loop;
        }
    }
}

// Stand-in for the host framework's ScanFromStringNode: scans values from a string.
namespace NationalInstruments.Dfir
{
    public class ScanFromStringNode : Node
    {
        private ScanFromStringNode(Diagram parentDiagram, int count)
            : base(parentDiagram)
        {
            CreateTerminal(Direction.Input, "input string");
            CreateTerminal(Direction.Input, "format string");
            CreateTerminal(Direction.Input, "initial scan location");
            CreateTerminal(Direction.Input, "error in");
            CreateTerminal(Direction.Output, "remaining string");
            CreateTerminal(Direction.Output, "offset past scan");
            CreateTerminal(Direction.Output, "error out");
            for (int i = 0; i < count; i++)
            {
                CreateTerminal(Direction.Output, "output " + i);
            }
        }

        private ScanFromStringNode(Diagram newParentDiagram, ScanFromStringNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        /// <summary>Makes the node with <paramref name="count"/> output terminals.</summary>
        public static ScanFromStringNode Create(Diagram parentDiagram, int count) => new ScanFromStringNode(parentDiagram, count);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitScanFromStringNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ScanFromStringNode((Diagram)newParentNode, this, copyInfo);
    }
}

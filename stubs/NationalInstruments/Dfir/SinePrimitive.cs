// Stand-in for the host framework's SinePrimitive: the Sine primitive (in:X, out:SinOfX).
namespace NationalInstruments.Dfir
{
    public class SinePrimitive : Primitive
    {
        private SinePrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1101, "Sine", "in:X", "out:SinOfX")
        {
        }

        private SinePrimitive(Diagram newParentDiagram, SinePrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static SinePrimitive Create(Diagram parentDiagram) => new SinePrimitive(parentDiagram);

        public Terminal XTerminal => Named("X");

        public Terminal SinOfXTerminal => Named("SinOfX");

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new SinePrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

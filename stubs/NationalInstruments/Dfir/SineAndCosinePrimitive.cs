// Stand-in for the host framework's SineAndCosinePrimitive: the Sine & Cosine primitive (in:X, out:SinOfX, out:CosOfX).
namespace NationalInstruments.Dfir
{
    public class SineAndCosinePrimitive : Primitive
    {
        private SineAndCosinePrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1103, "Sine & Cosine", "in:X", "out:SinOfX", "out:CosOfX")
        {
        }

        private SineAndCosinePrimitive(Diagram newParentDiagram, SineAndCosinePrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static SineAndCosinePrimitive Create(Diagram parentDiagram) => new SineAndCosinePrimitive(parentDiagram);

        public Terminal XTerminal => Named("X");

        public Terminal SinOfXTerminal => Named("SinOfX");

        public Terminal CosOfXTerminal => Named("CosOfX");

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new SineAndCosinePrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

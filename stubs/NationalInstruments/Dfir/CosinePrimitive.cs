// Stand-in for the host framework's CosinePrimitive: the Cosine primitive (in:X, out:CosOfX).
namespace NationalInstruments.Dfir
{
    public class CosinePrimitive : Primitive
    {
        private CosinePrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1102, "Cosine", "in:X", "out:CosOfX")
        {
        }

        private CosinePrimitive(Diagram newParentDiagram, CosinePrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static CosinePrimitive Create(Diagram parentDiagram) => new CosinePrimitive(parentDiagram);

        public Terminal XTerminal => Named("X");

        public Terminal CosOfXTerminal => Named("CosOfX");

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new CosinePrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

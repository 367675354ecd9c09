// Stand-in for the host framework's ReciprocalPrimitive: the Reciprocal primitive (in:X, out:OneDividedByX).
namespace NationalInstruments.Dfir
{
    public class ReciprocalPrimitive : Primitive
    {
        private ReciprocalPrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1111, "Reciprocal", "in:X", "out:OneDividedByX")
        {
        }

        private ReciprocalPrimitive(Diagram newParentDiagram, ReciprocalPrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static ReciprocalPrimitive Create(Diagram parentDiagram) => new ReciprocalPrimitive(parentDiagram);

        public Terminal XTerminal => Named("X");

        public Terminal OneDividedByXTerminal => Named("OneDividedByX");

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ReciprocalPrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

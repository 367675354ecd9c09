// Stand-in for the host framework's MultiplyPrimitive: the Multiply primitive (in:X, in:Y, out:XTimesY).
namespace NationalInstruments.Dfir
{
    public class MultiplyPrimitive : Primitive
    {
        private MultiplyPrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1115, "Multiply", "in:X", "in:Y", "out:XTimesY")
        {
        }

        private MultiplyPrimitive(Diagram newParentDiagram, MultiplyPrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static MultiplyPrimitive Create(Diagram parentDiagram) => new MultiplyPrimitive(parentDiagram);

        public Terminal XTerminal => Named("X");

        public Terminal YTerminal => Named("Y");

        public Terminal XTimesYTerminal => Named("XTimesY");

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new MultiplyPrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

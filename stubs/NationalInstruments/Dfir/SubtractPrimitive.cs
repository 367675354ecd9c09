// Stand-in for the host framework's SubtractPrimitive: the Subtract primitive (in:X, in:Y, out:XMinusY).
namespace NationalInstruments.Dfir
{
    public class SubtractPrimitive : Primitive
    {
        private SubtractPrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1114, "Subtract", "in:X", "in:Y", "out:XMinusY")
        {
        }

        private SubtractPrimitive(Diagram newParentDiagram, SubtractPrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static SubtractPrimitive Create(Diagram parentDiagram) => new SubtractPrimitive(parentDiagram);

        public Terminal XTerminal => Named("X");

        public Terminal YTerminal => Named("Y");

        public Terminal XMinusYTerminal => Named("XMinusY");

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new SubtractPrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

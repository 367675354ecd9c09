// Stand-in for the host framework's DecrementPrimitive: the Decrement primitive (in:X, out:XMinus1).
namespace NationalInstruments.Dfir
{
    public class DecrementPrimitive : Primitive
    {
        private DecrementPrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1117, "Decrement", "in:X", "out:XMinus1")
        {
        }

        private DecrementPrimitive(Diagram newParentDiagram, DecrementPrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static DecrementPrimitive Create(Diagram parentDiagram) => new DecrementPrimitive(parentDiagram);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new DecrementPrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

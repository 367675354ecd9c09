// Stand-in for the host framework's IncrementPrimitive: the Increment primitive (in:X, out:XPlus1).
namespace NationalInstruments.Dfir
{
    public class IncrementPrimitive : Primitive
    {
        private IncrementPrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1116, "Increment", "in:X", "out:XPlus1")
        {
        }

        private IncrementPrimitive(Diagram newParentDiagram, IncrementPrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static IncrementPrimitive Create(Diagram parentDiagram) => new IncrementPrimitive(parentDiagram);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new IncrementPrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

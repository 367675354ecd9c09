// Stand-in for the host framework's AddPrimitive: the Add primitive (in:X, in:Y, out:XPlusY).
namespace NationalInstruments.Dfir
{
    public class AddPrimitive : Primitive
    {
        private AddPrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1113, "Add", "in:X", "in:Y", "out:XPlusY")
        {
        }

        private AddPrimitive(Diagram newParentDiagram, AddPrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static AddPrimitive Create(Diagram parentDiagram) => new AddPrimitive(parentDiagram);

        public Terminal XTerminal => Named("X");

        public Terminal YTerminal => Named("Y");

        public Terminal XPlusYTerminal => Named("XPlusY");

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new AddPrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

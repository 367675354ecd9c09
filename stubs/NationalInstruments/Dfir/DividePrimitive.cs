// Stand-in for the host framework's DividePrimitive: the Divide primitive (in:X, in:Y, out:XOrY).
namespace NationalInstruments.Dfir
{
    public class DividePrimitive : Primitive
    {
        private DividePrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1112, "Divide", "in:X", "in:Y", "out:XOrY")
        {
        }

        private DividePrimitive(Diagram newParentDiagram, DividePrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static DividePrimitive Create(Diagram parentDiagram) => new DividePrimitive(parentDiagram);

        public Terminal XTerminal => Named("X");

        public Terminal YTerminal => Named("Y");

        public Terminal XOrYTerminal => Named("XOrY");

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new DividePrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

// Stand-in for the host framework's ReOrImToComplexPrimitive: the Re/Im To Complex primitive (in:X, in:Y, out:XPlusIY).
namespace NationalInstruments.Dfir
{
    public class ReOrImToComplexPrimitive : Primitive
    {
        private ReOrImToComplexPrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1109, "Re/Im To Complex", "in:X", "in:Y", "out:XPlusIY")
        {
        }

        private ReOrImToComplexPrimitive(Diagram newParentDiagram, ReOrImToComplexPrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static ReOrImToComplexPrimitive Create(Diagram parentDiagram) => new ReOrImToComplexPrimitive(parentDiagram);

        public Terminal XTerminal => Named("X");

        public Terminal YTerminal => Named("Y");

        public Terminal XPlusIYTerminal => Named("XPlusIY");

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ReOrImToComplexPrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

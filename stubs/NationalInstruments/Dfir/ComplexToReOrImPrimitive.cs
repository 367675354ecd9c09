// Stand-in for the host framework's ComplexToReOrImPrimitive: the Complex To Re/Im primitive (in:XPlusIY, out:X, out:Y).
namespace NationalInstruments.Dfir
{
    public class ComplexToReOrImPrimitive : Primitive
    {
        private ComplexToReOrImPrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1108, "Complex To Re/Im", "in:XPlusIY", "out:X", "out:Y")
        {
        }

        private ComplexToReOrImPrimitive(Diagram newParentDiagram, ComplexToReOrImPrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static ComplexToReOrImPrimitive Create(Diagram parentDiagram) => new ComplexToReOrImPrimitive(parentDiagram);

        public Terminal XPlusIYTerminal => Named("XPlusIY");

        public Terminal XTerminal => Named("X");

        public Terminal YTerminal => Named("Y");

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ComplexToReOrImPrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

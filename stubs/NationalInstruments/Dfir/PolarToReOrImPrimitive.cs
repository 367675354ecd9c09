// Stand-in for the host framework's PolarToReOrImPrimitive: the Polar To Re/Im primitive (in:R, in:Theta, out:X, out:Y).
namespace NationalInstruments.Dfir
{
    public class PolarToReOrImPrimitive : Primitive
    {
        private PolarToReOrImPrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1106, "Polar To Re/Im", "in:R", "in:Theta", "out:X", "out:Y")
        {
        }

        private PolarToReOrImPrimitive(Diagram newParentDiagram, PolarToReOrImPrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static PolarToReOrImPrimitive Create(Diagram parentDiagram) => new PolarToReOrImPrimitive(parentDiagram);

        public Terminal RTerminal => Named("R");

        public Terminal ThetaTerminal => Named("Theta");

        public Terminal XTerminal => Named("X");

        public Terminal YTerminal => Named("Y");

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new PolarToReOrImPrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

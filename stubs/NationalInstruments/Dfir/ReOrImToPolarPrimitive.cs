// Stand-in for the host framework's ReOrImToPolarPrimitive: the Re/Im To Polar primitive (in:X, in:Y, out:R, out:Theta).
namespace NationalInstruments.Dfir
{
    public class ReOrImToPolarPrimitive : Primitive
    {
        private ReOrImToPolarPrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1107, "Re/Im To Polar", "in:X", "in:Y", "out:R", "out:Theta")
        {
        }

        private ReOrImToPolarPrimitive(Diagram newParentDiagram, ReOrImToPolarPrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static ReOrImToPolarPrimitive Create(Diagram parentDiagram) => new ReOrImToPolarPrimitive(parentDiagram);

        public Terminal XTerminal => Named("X");

        public Terminal YTerminal => Named("Y");

        public Terminal RTerminal => Named("R");

        public Terminal ThetaTerminal => Named("Theta");

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ReOrImToPolarPrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

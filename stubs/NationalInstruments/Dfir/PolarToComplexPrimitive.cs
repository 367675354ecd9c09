// Stand-in for the host framework's PolarToComplexPrimitive: the Polar To Complex primitive (in:R, in:Theta, out:RTimesEToTheITimesTheta).
namespace NationalInstruments.Dfir
{
    public class PolarToComplexPrimitive : Primitive
    {
        private PolarToComplexPrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1105, "Polar To Complex", "in:R", "in:Theta", "out:RTimesEToTheITimesTheta")
        {
        }

        private PolarToComplexPrimitive(Diagram newParentDiagram, PolarToComplexPrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static PolarToComplexPrimitive Create(Diagram parentDiagram) => new PolarToComplexPrimitive(parentDiagram);

        public Terminal RTerminal => Named("R");

        public Terminal ThetaTerminal => Named("Theta");

        public Terminal RTimesEToTheITimesThetaTerminal => Named("RTimesEToTheITimesTheta");

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new PolarToComplexPrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

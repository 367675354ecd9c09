// Stand-in for the host framework's ComplexToPolarPrimitive: the Complex To Polar primitive (in:RTimesEToTheITimesTheta, out:R, out:Theta).
namespace NationalInstruments.Dfir
{
    public class ComplexToPolarPrimitive : Primitive
    {
        private ComplexToPolarPrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1104, "Complex To Polar", "in:RTimesEToTheITimesTheta", "out:R", "out:Theta")
        {
        }

        private ComplexToPolarPrimitive(Diagram newParentDiagram, ComplexToPolarPrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static ComplexToPolarPrimitive Create(Diagram parentDiagram) => new ComplexToPolarPrimitive(parentDiagram);

        public Terminal RTimesEToTheITimesThetaTerminal => Named("RTimesEToTheITimesTheta");

        public Terminal RTerminal => Named("R");

        public Terminal ThetaTerminal => Named("Theta");

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ComplexToPolarPrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

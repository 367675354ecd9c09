// Stand-in for the host framework's numeric conversion primitives (To Double, To I32, ...): converts X to the type of Result.
namespace NationalInstruments.Dfir
{
    public class ConversionPrimitive : Primitive
    {
        private ConversionPrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1127, "Conversion", "in:X", "out:Result")
        {
        }

        private ConversionPrimitive(Diagram newParentDiagram, ConversionPrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static ConversionPrimitive Create(Diagram parentDiagram) => new ConversionPrimitive(parentDiagram);

        public Terminal XTerminal => Named("X");

        public Terminal ResultTerminal => Named("Result");

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ConversionPrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

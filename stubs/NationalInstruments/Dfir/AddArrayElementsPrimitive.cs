// Stand-in for the host framework's AddArrayElementsPrimitive: the Add Array Elements primitive (in:NumericArray, out:Sum).
namespace NationalInstruments.Dfir
{
    public class AddArrayElementsPrimitive : Primitive
    {
        private AddArrayElementsPrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1121, "Add Array Elements", "in:NumericArray", "out:Sum")
        {
        }

        private AddArrayElementsPrimitive(Diagram newParentDiagram, AddArrayElementsPrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static AddArrayElementsPrimitive Create(Diagram parentDiagram) => new AddArrayElementsPrimitive(parentDiagram);

        public Terminal NumericArrayTerminal => Named("NumericArray");

        public Terminal SumTerminal => Named("Sum");

        /// <summary>Takes arrays as they are (not element by element).</summary>
        public override bool TakesArrays => true;

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new AddArrayElementsPrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

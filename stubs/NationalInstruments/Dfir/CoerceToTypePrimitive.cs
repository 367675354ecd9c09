// Stand-in for the host framework's CoerceToTypePrimitive: the Coerce To Type primitive (in:X, out:Y),
// converting X to the type of Y.
namespace NationalInstruments.Dfir
{
    public class CoerceToTypePrimitive : Primitive
    {
        private CoerceToTypePrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1800, "CoerceToType", "in:X", "out:Y")
        {
        }

        private CoerceToTypePrimitive(Diagram newParentDiagram, CoerceToTypePrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static CoerceToTypePrimitive Create(Diagram parentDiagram) => new CoerceToTypePrimitive(parentDiagram);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new CoerceToTypePrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

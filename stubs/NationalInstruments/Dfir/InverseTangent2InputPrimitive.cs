// Stand-in for the host framework's InverseTangent2InputPrimitive: the Inverse Tangent (2 Input) primitive (in:Y, in:X, out:Atan2).
namespace NationalInstruments.Dfir
{
    public class InverseTangent2InputPrimitive : Primitive
    {
        private InverseTangent2InputPrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1110, "Inverse Tangent (2 Input)", "in:Y", "in:X", "out:Atan2")
        {
        }

        private InverseTangent2InputPrimitive(Diagram newParentDiagram, InverseTangent2InputPrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static InverseTangent2InputPrimitive Create(Diagram parentDiagram) => new InverseTangent2InputPrimitive(parentDiagram);

        public Terminal YTerminal => Named("Y");

        public Terminal XTerminal => Named("X");

        public Terminal Atan2Terminal => Named("Atan2");

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new InverseTangent2InputPrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

// Stand-in for the host framework's TypeCastPrimitive: the Type Cast primitive (in:X, in:Type, out:Typecast).
namespace NationalInstruments.Dfir
{
    public class TypeCastPrimitive : Primitive
    {
        private TypeCastPrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1125, "Type Cast", "in:X", "in:Type", "out:Typecast")
        {
        }

        private TypeCastPrimitive(Diagram newParentDiagram, TypeCastPrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static TypeCastPrimitive Create(Diagram parentDiagram) => new TypeCastPrimitive(parentDiagram);

        public Terminal XTerminal => Named("X");

        public Terminal TypeTerminal => Named("Type");

        public Terminal TypecastTerminal => Named("Typecast");

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new TypeCastPrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

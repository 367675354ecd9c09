// Stand-in for the host framework's ReinterpretNumber: the Reinterpret Number primitive (in:DataIn, in:Type, out:DataOut).
namespace NationalInstruments.Dfir
{
    public class ReinterpretNumber : Primitive
    {
        private ReinterpretNumber(Diagram parentDiagram)
            : base(parentDiagram, 1126, "Reinterpret Number", "in:DataIn", "in:Type", "out:DataOut")
        {
        }

        private ReinterpretNumber(Diagram newParentDiagram, ReinterpretNumber nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static ReinterpretNumber Create(Diagram parentDiagram) => new ReinterpretNumber(parentDiagram);

        public Terminal DataInTerminal => Named("DataIn");

        public Terminal TypeTerminal => Named("Type");

        public Terminal DataOutTerminal => Named("DataOut");

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ReinterpretNumber((Diagram)newParentNode, this, copyInfo);
    }
}

// Stand-in for the host framework's CaseSelector: the border node that takes a case structure's selector value (one outer input).
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class CaseSelector : BorderNode
    {
        internal CaseSelector(CaseStructure parent)
            : base(parent)
        {
            Direction = Direction.Input;
            CreateOuterTerminal(Direction.Input, NIType.Unset, "selector");
        }

        private CaseSelector(Structure newParent, CaseSelector nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParent, nodeToCopy, copyInfo)
        {
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitCaseSelector(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo)
        {
            var copy = new CaseSelector((Structure)newParentNode, this, copyInfo);
            ((CaseStructure)newParentNode).Selector = copy;
            return copy;
        }
    }
}

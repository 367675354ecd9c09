// Stand-in for the host framework's ArrayIndexReplaceReadPoser: the border node of an in-place element structure reading array elements.
namespace NationalInstruments.Dfir
{
    public class ArrayIndexReplaceReadPoser : BorderNode, IReadPoser
    {
        private ArrayIndexReplaceReadPoser(Structure newParentStructure, ArrayIndexReplaceReadPoser nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitArrayIndexReplaceReadPoser(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ArrayIndexReplaceReadPoser((Structure)newParentNode, this, copyInfo);
    }
}

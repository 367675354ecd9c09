// Stand-in for the host framework's DataValueReferenceReadPoser: the border node of an in-place element structure reading the value behind a data value reference.
namespace NationalInstruments.Dfir
{
    public class DataValueReferenceReadPoser : BorderNode, IReadPoser
    {
        private DataValueReferenceReadPoser(Structure newParentStructure, DataValueReferenceReadPoser nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitDataValueReferenceReadPoser(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new DataValueReferenceReadPoser((Structure)newParentNode, this, copyInfo);
    }
}

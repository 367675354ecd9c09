// Stand-in for the host framework's UnbundleBundleReadPoser: the border node of an in-place element structure unbundling cluster fields.
namespace NationalInstruments.Dfir
{
    public class UnbundleBundleReadPoser : BorderNode, IReadPoser
    {
        private UnbundleBundleReadPoser(Structure newParentStructure, UnbundleBundleReadPoser nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitUnbundleBundleReadPoser(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new UnbundleBundleReadPoser((Structure)newParentNode, this, copyInfo);
    }
}

// Stand-in for the host framework's DataValueReferenceWritePoser: the border node of an in-place element structure writing the value back behind a data value reference; paired with its read poser.
namespace NationalInstruments.Dfir
{
    public class DataValueReferenceWritePoser : BorderNode
    {
        private DataValueReferenceWritePoser(Structure newParentStructure, DataValueReferenceWritePoser nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
            ReadPoser = (DataValueReferenceReadPoser)copyInfo.GetMappingFor(nodeToCopy.ReadPoser);
        }

        /// <summary>The read poser paired with this one.</summary>
        public DataValueReferenceReadPoser ReadPoser { get; }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitDataValueReferenceWritePoser(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new DataValueReferenceWritePoser((Structure)newParentNode, this, copyInfo);
    }
}

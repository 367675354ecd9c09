// Stand-in for the host framework's ArrayIndexReplaceWritePoser: the border node of an in-place element structure writing array elements back (one chunk per element); paired with its read poser.
namespace NationalInstruments.Dfir
{
    public class ArrayIndexReplaceWritePoser : BorderNode
    {
        private ArrayIndexReplaceWritePoser(Structure newParentStructure, ArrayIndexReplaceWritePoser nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
            ReadPoser = (ArrayIndexReplaceReadPoser)copyInfo.GetMappingFor(nodeToCopy.ReadPoser);
            NumberOfChunks = nodeToCopy.NumberOfChunks;
        }

        /// <summary>The read poser paired with this one.</summary>
        public ArrayIndexReplaceReadPoser ReadPoser { get; }

        /// <summary>The number of elements read and written back.</summary>
        public int NumberOfChunks { get; }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitArrayIndexReplaceWritePoser(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ArrayIndexReplaceWritePoser((Structure)newParentNode, this, copyInfo);
    }
}

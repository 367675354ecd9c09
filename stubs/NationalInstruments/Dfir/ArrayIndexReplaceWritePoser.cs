// Stand-in for the host framework's ArrayIndexReplaceWritePoser: the border node of an in-place element structure writing array elements back (one chunk per element); paired with its read poser.
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class ArrayIndexReplaceWritePoser : BorderNode
    {
        private ArrayIndexReplaceWritePoser(Structure parentStructure, ArrayIndexReplaceReadPoser readPoser, int numberOfChunks)
            : base(parentStructure)
        {
            Direction = Direction.Output;
            CreateStandardTerminals(Direction.Output, 1, 1, NIType.Unset);
            ReadPoser = readPoser;
            NumberOfChunks = numberOfChunks;
        }

        private ArrayIndexReplaceWritePoser(Structure newParentStructure, ArrayIndexReplaceWritePoser nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
            ReadPoser = (ArrayIndexReplaceReadPoser)copyInfo.GetMappingFor(nodeToCopy.ReadPoser);
            NumberOfChunks = nodeToCopy.NumberOfChunks;
        }

        /// <summary>Makes the read poser and this write poser on <paramref name="parentStructure"/>.</summary>
        public static ArrayIndexReplaceWritePoser Create(Structure parentStructure, int numberOfChunks) => new ArrayIndexReplaceWritePoser(parentStructure, ArrayIndexReplaceReadPoser.Create(parentStructure), numberOfChunks);

        /// <summary>The read poser paired with this one.</summary>
        public ArrayIndexReplaceReadPoser ReadPoser { get; }

        /// <summary>The number of elements read and written back.</summary>
        public int NumberOfChunks { get; }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitArrayIndexReplaceWritePoser(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ArrayIndexReplaceWritePoser((Structure)newParentNode, this, copyInfo);
    }
}

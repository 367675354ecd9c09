// Stand-in for the host framework's ArrayIndexReplaceReadPoser: the border node of an in-place element structure reading array elements.
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class ArrayIndexReplaceReadPoser : BorderNode, IReadPoser
    {
        private ArrayIndexReplaceReadPoser(Structure parentStructure)
            : base(parentStructure)
        {
            Direction = Direction.Input;
            CreateStandardTerminals(Direction.Input, 1, 1, NIType.Unset);
        }

        private ArrayIndexReplaceReadPoser(Structure newParentStructure, ArrayIndexReplaceReadPoser nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
        }

        public static ArrayIndexReplaceReadPoser Create(Structure parentStructure) => new ArrayIndexReplaceReadPoser(parentStructure);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitArrayIndexReplaceReadPoser(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ArrayIndexReplaceReadPoser((Structure)newParentNode, this, copyInfo);
    }
}

// Stand-in for the host framework's DataValueReferenceReadPoser: the border node of an in-place element structure reading the value behind a data value reference.
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class DataValueReferenceReadPoser : BorderNode, IReadPoser
    {
        private DataValueReferenceReadPoser(Structure parentStructure)
            : base(parentStructure)
        {
            Direction = Direction.Input;
            CreateStandardTerminals(Direction.Input, 1, 1, NIType.Unset);
        }

        private DataValueReferenceReadPoser(Structure newParentStructure, DataValueReferenceReadPoser nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
        }

        public static DataValueReferenceReadPoser Create(Structure parentStructure) => new DataValueReferenceReadPoser(parentStructure);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitDataValueReferenceReadPoser(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new DataValueReferenceReadPoser((Structure)newParentNode, this, copyInfo);
    }
}

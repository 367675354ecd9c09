// Stand-in for the host framework's DataValueReferenceWritePoser: the border node of an in-place element structure writing the value back behind a data value reference; paired with its read poser.
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class DataValueReferenceWritePoser : BorderNode
    {
        private DataValueReferenceWritePoser(Structure parentStructure, DataValueReferenceReadPoser readPoser)
            : base(parentStructure)
        {
            Direction = Direction.Output;
            CreateStandardTerminals(Direction.Output, 1, 1, NIType.Unset);
            ReadPoser = readPoser;
        }

        private DataValueReferenceWritePoser(Structure newParentStructure, DataValueReferenceWritePoser nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
            ReadPoser = (DataValueReferenceReadPoser)copyInfo.GetMappingFor(nodeToCopy.ReadPoser);
        }

        /// <summary>Makes the read poser and this write poser on <paramref name="parentStructure"/>.</summary>
        public static DataValueReferenceWritePoser Create(Structure parentStructure) => new DataValueReferenceWritePoser(parentStructure, DataValueReferenceReadPoser.Create(parentStructure));

        /// <summary>The read poser paired with this one.</summary>
        public DataValueReferenceReadPoser ReadPoser { get; }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitDataValueReferenceWritePoser(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new DataValueReferenceWritePoser((Structure)newParentNode, this, copyInfo);
    }
}

// Stand-in for the host framework's RightShiftRegister: the right end of a shift register (inner input,
// outer output); made together with its left end.
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class RightShiftRegister : BorderNode
    {
        private RightShiftRegister(Loop parentStructure, LeftShiftRegister left)
            : base(parentStructure)
        {
            Direction = Direction.Output;
            CreateStandardTerminals(Direction.Output, 1, 1, NIType.Unset);
            AssociatedLeftShiftRegister = left;
            left.AssociatedRightShiftRegister = this;
        }

        private RightShiftRegister(Structure newParentStructure, RightShiftRegister nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
            AssociatedLeftShiftRegister = (LeftShiftRegister)copyInfo.GetMappingFor(nodeToCopy.AssociatedLeftShiftRegister);
            if (AssociatedLeftShiftRegister != null)
            {
                AssociatedLeftShiftRegister.AssociatedRightShiftRegister = this;
            }
        }

        /// <summary>Makes a shift register on <paramref name="loop"/>: its left end and this right end.</summary>
        public static RightShiftRegister Create(Loop loop) => new RightShiftRegister(loop, LeftShiftRegister.Create(loop));

        /// <summary>The left end of this shift register.</summary>
        public LeftShiftRegister AssociatedLeftShiftRegister { get; private set; }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitRightShiftRegister(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new RightShiftRegister((Structure)newParentNode, this, copyInfo);
    }
}

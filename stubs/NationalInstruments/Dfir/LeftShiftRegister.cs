// Stand-in for the host framework's LeftShiftRegister: the left end of a shift register: its initial value in, the last iteration's value out on the diagram.
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class LeftShiftRegister : BorderNode
    {
        private LeftShiftRegister(Loop parentStructure)
            : base(parentStructure)
        {
            Direction = Direction.Input;
            CreateStandardTerminals(Direction.Input, 1, 1, NIType.Unset);
        }

        private LeftShiftRegister(Structure newParentStructure, LeftShiftRegister nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
        }

        public static LeftShiftRegister Create(Loop parentStructure) => new LeftShiftRegister(parentStructure);

        /// <summary>The right end of this shift register.</summary>
        public RightShiftRegister AssociatedRightShiftRegister { get; internal set; }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitLeftShiftRegister(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new LeftShiftRegister((Structure)newParentNode, this, copyInfo);
    }
}

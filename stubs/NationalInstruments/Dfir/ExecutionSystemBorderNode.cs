// Stand-in for the host framework's ExecutionSystemBorderNode: the node setting (right, inner) or giving the priority and processor.
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class ExecutionSystemBorderNode : TimedLoopBorderNode
    {
        private ExecutionSystemBorderNode(TimedLoop loop, Direction direction)
            : base(loop, direction)
        {
            AddInnerTerminal(ExecutionSystemTerminals.Priority, PFTypes.Int32);
            AddInnerTerminal(ExecutionSystemTerminals.Processor, PFTypes.Int32);
        }

        private ExecutionSystemBorderNode(Structure newParent, ExecutionSystemBorderNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParent, nodeToCopy, copyInfo)
        {
        }

        public static ExecutionSystemBorderNode Create(TimedLoop loop, Direction direction) => new ExecutionSystemBorderNode(loop, direction);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ExecutionSystemBorderNode((Structure)newParentNode, this, copyInfo);
    }
}

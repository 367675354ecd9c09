// Stand-in for the host framework's built-in border nodes of a timed loop: named terminals on the outside
// (inputs on the left, outputs on the right) or the inside (outputs on the left, inputs on the right).
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public abstract class TimedLoopBorderNode : BorderNode
    {
        protected TimedLoopBorderNode(TimedLoop loop, Direction direction)
            : base(loop)
        {
            Direction = direction;
        }

        protected TimedLoopBorderNode(Structure newParent, TimedLoopBorderNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParent, nodeToCopy, copyInfo)
        {
        }

        /// <summary>Adds a terminal named <paramref name="name"/> on the outside of the loop.</summary>
        public Terminal AddOuterTerminal(string name, NIType type) => CreateOuterTerminal(Direction, type, name);

        /// <summary>Adds a terminal named <paramref name="name"/> on the loop's diagram.</summary>
        public Terminal AddInnerTerminal(string name, NIType type) =>
            AddInnerTerminal(ParentStructure.Diagram, Direction == Direction.Input ? Direction.Output : Direction.Input, type, name);
    }
}

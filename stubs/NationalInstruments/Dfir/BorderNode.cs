// Stand-in for the host framework's DFIR BorderNode: a node on the edge of a structure with outer
// terminals (on the structure's parent diagram) and inner terminals (on each of its diagrams).
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public abstract class BorderNode : Node
    {
        protected BorderNode(Structure parentStructure)
            : base(parentStructure)
        {
        }

        protected BorderNode(Structure newParentStructure, BorderNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentStructure, nodeToCopy, copyInfo)
        {
            Direction = nodeToCopy.Direction;
        }

        public Structure ParentStructure => (Structure)ParentNode;

        public override Diagram ParentDiagram => ParentStructure?.ParentDiagram;

        /// <summary>Input border nodes carry data into the structure, output ones out of it.</summary>
        public Direction Direction { get; set; }

        public IEnumerable<Terminal> OuterTerminals => OwnTerminals.Where(t => !t.IsInnerTerminal);

        public IEnumerable<Terminal> InnerTerminals => OwnTerminals.Where(t => t.IsInnerTerminal);

        public Terminal GetOuterTerminal(int index) => OuterTerminals.ElementAt(index);

        public Terminal GetInnerTerminal(int diagramIndex, int index) =>
            InnerTerminals.Where(t => t.OwningDiagram == ParentStructure.Diagrams[diagramIndex]).ElementAt(index);

        /// <summary>
        /// Makes <paramref name="outerCount"/> outer terminals and <paramref name="innerCount"/> inner
        /// terminals on each diagram. For an input border node the outer terminals are inputs and the inner
        /// ones outputs; for an output border node the other way round.
        /// </summary>
        protected void CreateStandardTerminals(Direction direction, int outerCount, int innerCount, NIType dataType)
        {
            var inside = direction == Direction.Input ? Direction.Output : Direction.Input;
            for (int i = 0; i < outerCount; i++)
            {
                AddTerminal(new Terminal(this, direction, dataType, null, ParentDiagram));
            }
            foreach (var diagram in ParentStructure.Diagrams)
            {
                for (int i = 0; i < innerCount; i++)
                {
                    AddInnerTerminal(diagram, inside, dataType, null);
                }
            }
        }

        /// <summary>Adds an outer terminal.</summary>
        public Terminal CreateOuterTerminal(Direction direction, NIType dataType, string name) =>
            AddTerminal(new Terminal(this, direction, dataType, name, ParentDiagram));

        /// <summary>Adds an inner terminal on <paramref name="diagram"/>.</summary>
        public Terminal AddInnerTerminal(Diagram diagram, Direction direction, NIType dataType, string name)
        {
            var terminal = AddTerminal(new Terminal(this, direction, dataType, name, diagram));
            terminal.IsInnerTerminal = true;
            return terminal;
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitBorderNode(this);

    }
}

// Stand-in for the host framework's CompoundArithmeticNode: an n-input add, multiply, and, or, xor.
using System.Collections.Generic;
using System.Linq;

namespace NationalInstruments.Dfir
{
    public class CompoundArithmeticNode : Node
    {
        private CompoundArithmeticNode(Diagram parentDiagram, CompoundArithmeticNodeMode mode, int numberOfInputs)
            : base(parentDiagram)
        {
            Mode = mode;
            for (int i = 0; i < numberOfInputs; i++)
            {
                CreateTerminal(Direction.Input);
            }
            CreateTerminal(Direction.Output, "Result");
        }

        private CompoundArithmeticNode(Diagram newParentDiagram, CompoundArithmeticNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
            Mode = nodeToCopy.Mode;
            InvertedInputs.AddRange(nodeToCopy.InvertedInputs);
            InvertedOutput = nodeToCopy.InvertedOutput;
        }

        public static CompoundArithmeticNode Create(Diagram parentDiagram, CompoundArithmeticNodeMode mode, int numberOfInputs) =>
            new CompoundArithmeticNode(parentDiagram, mode, numberOfInputs);

        public CompoundArithmeticNodeMode Mode { get; set; }

        public int NumberOfInputs => InputTerminals.Count;

        /// <summary>Per input, whether it is inverted (negated or complemented) before the operation.</summary>
        public List<bool> InvertedInputs { get; } = new List<bool>();

        public bool AnyInvertedInputs => InvertedInputs.Any(inverted => inverted);

        public bool InvertedOutput { get; set; }

        public Terminal ResultTerminal => OutputTerminals.First();

        public override bool IsFunctionallyEquivalentTo(Node compareAgainst) =>
            base.IsFunctionallyEquivalentTo(compareAgainst) && ((CompoundArithmeticNode)compareAgainst).Mode == Mode;

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitCompoundArithmeticNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new CompoundArithmeticNode((Diagram)newParentNode, this, copyInfo);
    }
}

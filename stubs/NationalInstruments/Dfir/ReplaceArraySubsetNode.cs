// Stand-in for the host framework's ReplaceArraySubsetNode: replaces elements or subarrays of an array.
// Inputs: the array, then per chunk one index per dimension and the new element.
using System.Linq;

namespace NationalInstruments.Dfir
{
    public class ReplaceArraySubsetNode : Node
    {
        private ReplaceArraySubsetNode(Diagram newParentDiagram, ReplaceArraySubsetNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
            NumberOfChunks = nodeToCopy.NumberOfChunks;
            NumberOfDimensions = nodeToCopy.NumberOfDimensions;
        }

        public int NumberOfChunks { get; }

        public int NumberOfDimensions { get; }

        public Terminal ArrayInTerminal => InputTerminals[0];

        public Terminal GetIndexTerminal(int chunk, int dimension) => InputTerminals[1 + chunk * (NumberOfDimensions + 1) + dimension];

        public Terminal GetElementTerminal(int chunk) => InputTerminals[1 + chunk * (NumberOfDimensions + 1) + NumberOfDimensions];

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitReplaceArraySubsetNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new ReplaceArraySubsetNode((Diagram)newParentNode, this, copyInfo);
    }
}

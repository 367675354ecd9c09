// Stand-in for the host framework's MergeErrorsNode: gives the first error among its error inputs.
using System.Collections.Generic;

namespace NationalInstruments.Dfir
{
    public class MergeErrorsNode : Node
    {
        private MergeErrorsNode(Diagram newParentDiagram, MergeErrorsNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        /// <summary>The error inputs, in order.</summary>
        public IEnumerable<Terminal> ErrorInChunks => InputTerminals;

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitMergeErrorsNode(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new MergeErrorsNode((Diagram)newParentNode, this, copyInfo);
    }
}

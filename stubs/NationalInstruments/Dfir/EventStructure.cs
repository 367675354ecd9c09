// Stand-in for the host framework's EventStructure: waits for one of its events and runs the case
// (diagram) that handles it.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.Dfir
{
    public class EventStructure : Structure
    {
        private readonly List<EventSpec> _eventSpecs = new List<EventSpec>();

        private EventStructure(Diagram newParentDiagram, EventStructure nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
            _eventSpecs.AddRange(nodeToCopy._eventSpecs);
        }

        public IList<EventSpec> EventSpecs => _eventSpecs;

        /// <summary>The left end of the dynamic event registration, or null.</summary>
        public LeftDynamicEventRegistrationNode LeftDynamicEventRegistration => BorderNodes.OfType<LeftDynamicEventRegistrationNode>().FirstOrDefault();

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitEventStructure(this);

        public override Task AcceptVisitorAsync(INodeVisitor visitor) => visitor.VisitEventStructureAsync(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo)
        {
            var copy = new EventStructure((Diagram)newParentNode, this, copyInfo);
            copy.CloneDiagrams(this, copyInfo);
            copy.CloneBorderNodes(this, copyInfo);
            copy.CopyContents(this, copyInfo);
            return copy;
        }
    }
}

// Stand-in for the host framework's PluginNodeObsolete: the old base of nodes that plug-ins defined.
namespace NationalInstruments.Dfir
{
    public abstract class PluginNodeObsolete : Node
    {
        protected PluginNodeObsolete(Diagram parentDiagram)
            : base(parentDiagram)
        {
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitPluginNodeObsolete(this);
    }
}

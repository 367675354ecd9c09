// Stand-in for the host framework's DFIR Primitive: a built-in function node with named terminals.
using System.Linq;

namespace NationalInstruments.Dfir
{
    public abstract class Primitive : Node
    {
        /// <summary>
        /// Makes a primitive with one terminal per spec, in order; a spec is "in:Name" or "out:Name"
        /// (a third part gives the terminal's usage, e.g. "in:Start:SearchIndexAfter").
        /// </summary>
        protected Primitive(Diagram parentDiagram, int resourceId, string resourceName, params string[] terminalSpecs)
            : base(parentDiagram)
        {
            ResourceId = resourceId;
            TypeSpecificData = new TypeSpecificPrimitiveData(resourceName, true, false, terminalSpecs.Length);
            foreach (var spec in terminalSpecs)
            {
                var parts = spec.Split(':');
                var terminal = CreateTerminal(parts[0] == "in" ? Direction.Input : Direction.Output, parts[1]);
                if (parts.Length > 2)
                {
                    terminal.Usage = (TerminalUsage)System.Enum.Parse(typeof(TerminalUsage), parts[2]);
                }
            }
        }

        protected Primitive(Diagram newParentDiagram, Primitive primitiveToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, primitiveToCopy, copyInfo)
        {
            ResourceId = primitiveToCopy.ResourceId;
            TypeSpecificData = primitiveToCopy.TypeSpecificData;
        }

        /// <summary>Identifies the primitive to the runtime.</summary>
        public int ResourceId { get; }

        public TypeSpecificPrimitiveData TypeSpecificData { get; }

        /// <summary>Whether the primitive works on whole arrays; others work on scalars, element by element.</summary>
        public virtual bool TakesArrays => false;

        protected Terminal Named(string name) => Terminals.First(t => t.Name == name);

        public override bool IsFunctionallyEquivalentTo(Node compareAgainst) =>
            base.IsFunctionallyEquivalentTo(compareAgainst) && ((Primitive)compareAgainst).ResourceId == ResourceId;

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitPrimitive(this);

    }
}

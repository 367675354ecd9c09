// Stand-in for the host framework's DFIR Structure: a node with subdiagrams and border nodes. Its
// terminals are the outer terminals of its border nodes.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace NationalInstruments.Dfir
{
    public abstract class Structure : Node
    {
        private readonly List<Diagram> _diagrams = new List<Diagram>();
        private readonly List<BorderNode> _borderNodes = new List<BorderNode>();

        /// <summary>Makes a structure with <paramref name="diagramCount"/> empty diagrams.</summary>
        protected Structure(Diagram parentDiagram, int diagramCount)
            : base(parentDiagram)
        {
            for (int i = 0; i < diagramCount; i++)
            {
                CreateDiagram();
            }
        }

        /// <summary>Copies the structure node itself; copy diagrams, border nodes and contents with the Clone/Copy methods.</summary>
        protected Structure(Diagram newParentDiagram, Structure structureToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, structureToCopy, copyInfo)
        {
        }

        public IList<Diagram> Diagrams => _diagrams.AsReadOnly();

        /// <summary>The first (for loops and frames, the only) diagram.</summary>
        public Diagram Diagram => _diagrams.FirstOrDefault();

        public IList<BorderNode> BorderNodes => _borderNodes.AsReadOnly();

        public IEnumerable<Tunnel> Tunnels => _borderNodes.OfType<Tunnel>();

        /// <summary>The outer terminals of the border nodes.</summary>
        public override IList<Terminal> Terminals =>
            _borderNodes.SelectMany(b => b.OwnTerminals.Where(t => !t.IsInnerTerminal)).ToList().AsReadOnly();

        public Diagram CreateDiagram() => new Diagram(this);

        internal override void AdoptChild(Node child)
        {
            if (child is Diagram diagram)
            {
                _diagrams.Add(diagram);
            }
            else if (child is BorderNode borderNode)
            {
                _borderNodes.Add(borderNode);
            }
        }

        internal override void ReleaseChild(Node child)
        {
            _diagrams.Remove(child as Diagram);
            _borderNodes.Remove(child as BorderNode);
        }

        /// <summary>Removes the structure; its border nodes' outer terminals are disconnected too.</summary>
        public override void RemoveFromGraph()
        {
            foreach (var terminal in Terminals)
            {
                terminal.Disconnect();
            }
            base.RemoveFromGraph();
        }

        /// <summary>Makes an empty copy of each diagram of <paramref name="source"/> on this structure.</summary>
        public void CloneDiagrams(Structure source, NodeCopyInfo copyInfo)
        {
            foreach (var diagram in source.Diagrams)
            {
                diagram.Copy(this, copyInfo);
            }
        }

        /// <summary>Copies each border node of <paramref name="source"/> onto this structure (after <see cref="CloneDiagrams"/>).</summary>
        public void CloneBorderNodes(Structure source, NodeCopyInfo copyInfo)
        {
            foreach (var borderNode in source.BorderNodes.ToList())
            {
                borderNode.Copy(this, copyInfo);
            }
        }

        /// <summary>Copies the nodes and wires of each diagram of <paramref name="source"/> into the mapped diagrams.</summary>
        public void CopyContents(Structure source, NodeCopyInfo copyInfo)
        {
            foreach (var diagram in source.Diagrams)
            {
                var newDiagram = (Diagram)copyInfo.GetMappingFor(diagram);
                foreach (var node in diagram.Nodes.Where(n => !(n is Wire)).ToList())
                {
                    if (copyInfo.GetMappingFor(node) != null)
                    {
                        continue;
                    }
                    node.Copy(newDiagram, copyInfo);
                }
                foreach (var wire in diagram.Nodes.OfType<Wire>().ToList())
                {
                    wire.Copy(newDiagram, copyInfo);
                }
            }
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitStructure(this);

        public override Task AcceptVisitorAsync(INodeVisitor visitor) => visitor.VisitStructureAsync(this);
    }
}

// Stand-in for the host framework's DFIR Tunnel: a border node passing one value into or out of a structure.
using System.Linq;

namespace NationalInstruments.Dfir
{
    public class Tunnel : BorderNode
    {
        private Tunnel(Structure parent, Direction direction)
            : base(parent)
        {
            Direction = direction;
            CreateStandardTerminals(direction, 1, 1, DataTypes.NIType.Unset);
        }

        private Tunnel(Structure parent, Tunnel tunnelToCopy, NodeCopyInfo copyInfo)
            : base(parent, tunnelToCopy, copyInfo)
        {
            IsAutoIndexed = tunnelToCopy.IsAutoIndexed;
            IsConcatenating = tunnelToCopy.IsConcatenating;
            IsConditional = tunnelToCopy.IsConditional;
        }

        public static Tunnel Create(Structure parent, Direction direction) => new Tunnel(parent, direction);

        /// <summary>Whether the tunnel indexes (one array element per iteration in, an array built out).</summary>
        public bool IsAutoIndexed { get; set; }

        /// <summary>Whether an output tunnel concatenates the arrays of all iterations.</summary>
        public bool IsConcatenating { get; set; }

        /// <summary>Whether an output tunnel takes a value only on iterations its condition allows.</summary>
        public bool IsConditional { get; set; }

        public int OuterTerminalsCount => OuterTerminals.Count();

        public int InnerTerminalsPerDiagramCount => ParentStructure.Diagrams.Count == 0 ? 0 : InnerTerminals.Count() / ParentStructure.Diagrams.Count;

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitTunnel(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new Tunnel((Structure)newParentNode, this, copyInfo);
    }
}

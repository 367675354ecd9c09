// Stand-in for the host framework's CaseSelector: the border node that takes a case structure's selector value (one outer input).
using System.Collections.Generic;
using System.Collections.ObjectModel;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class CaseSelector : BorderNode
    {
        private readonly List<CaseSelectorRange> _ranges = new List<CaseSelectorRange>();

        internal CaseSelector(CaseStructure parent)
            : base(parent)
        {
            Direction = Direction.Input;
            CreateOuterTerminal(Direction.Input, NIType.Unset, "selector");
        }

        private CaseSelector(Structure newParent, CaseSelector nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParent, nodeToCopy, copyInfo)
        {
            _ranges.AddRange(nodeToCopy._ranges);
            DefaultDiagramIndex = nodeToCopy.DefaultDiagramIndex;
        }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitCaseSelector(this);

        /// <summary>The selector values of the cases.</summary>
        public ReadOnlyCollection<CaseSelectorRange> Ranges => _ranges.AsReadOnly();

        /// <summary>The case that runs when no range matches.</summary>
        public int DefaultDiagramIndex { get; set; }

        /// <summary>Makes <paramref name="range"/> choose the case <paramref name="diagramIndex"/>.</summary>
        public void AddRange(CaseRange range, int diagramIndex) => _ranges.Add(new CaseSelectorRange(range, diagramIndex));

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo)
        {
            var copy = new CaseSelector((Structure)newParentNode, this, copyInfo);
            ((CaseStructure)newParentNode).Selector = copy;
            return copy;
        }
    }
}

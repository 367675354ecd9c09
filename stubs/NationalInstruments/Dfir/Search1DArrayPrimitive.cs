// Stand-in for the host framework's Search1DArrayPrimitive: the Search 1D Array primitive (in:OneDArray, in:Element, in:StartIndex:SearchIndexAfter, out:IndexOfElement).
namespace NationalInstruments.Dfir
{
    public class Search1DArrayPrimitive : Primitive
    {
        private Search1DArrayPrimitive(Diagram parentDiagram)
            : base(parentDiagram, 1122, "Search 1D Array", "in:OneDArray", "in:Element", "in:StartIndex:SearchIndexAfter", "out:IndexOfElement")
        {
        }

        private Search1DArrayPrimitive(Diagram newParentDiagram, Search1DArrayPrimitive nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
        }

        public static Search1DArrayPrimitive Create(Diagram parentDiagram) => new Search1DArrayPrimitive(parentDiagram);

        public Terminal OneDArrayTerminal => Named("OneDArray");

        public Terminal ElementTerminal => Named("Element");

        public Terminal StartIndexTerminal => Named("StartIndex");

        public Terminal IndexOfElementTerminal => Named("IndexOfElement");

        /// <summary>Takes arrays as they are (not element by element).</summary>
        public override bool TakesArrays => true;

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new Search1DArrayPrimitive((Diagram)newParentNode, this, copyInfo);
    }
}

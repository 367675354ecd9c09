// Stand-in for the host framework's DataAccessor: a node that reads a data item (output terminal) or writes it (input terminal).
namespace NationalInstruments.Dfir
{
    public class DataAccessor : Node
    {
        private DataAccessor(Diagram parentDiagram, DataItem dataItem, Direction direction)
            : base(parentDiagram)
        {
            DataItem = dataItem;
            CreateTerminal(direction, dataItem.DataType, dataItem.Name);
            dataItem.AddAccessor(this);
        }

        private DataAccessor(Diagram newParentDiagram, DataAccessor accessorToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, accessorToCopy, copyInfo)
        {
            DataItem = accessorToCopy.DataItem;
            DataItem.AddAccessor(this);
        }

        /// <summary>A reader (<paramref name="direction"/> Output) or writer (Input) of <paramref name="dataItem"/>.</summary>
        public static DataAccessor Create(Diagram parentDiagram, DataItem dataItem, Direction direction) => new DataAccessor(parentDiagram, dataItem, direction);

        public DataItem DataItem { get; }

        public Terminal Terminal => Terminals[0];

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitDataAccessor(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new DataAccessor((Diagram)newParentNode, this, copyInfo);
    }
}

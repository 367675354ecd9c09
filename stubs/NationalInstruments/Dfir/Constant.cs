// Stand-in for the host framework's DFIR Constant: a node with one output terminal carrying a value.
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class Constant : Node
    {
        private Constant(Diagram parentDiagram, object value, NIType dataType)
            : base(parentDiagram)
        {
            CreateTerminal(Direction.Output, dataType);
            Value = value;
        }

        private Constant(Diagram newParentDiagram, Constant constantToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, constantToCopy, copyInfo)
        {
            Value = constantToCopy.Value;
        }

        public static Constant Create(Diagram parentDiagram, object value, NIType dataType) => new Constant(parentDiagram, value, dataType);

        /// <summary>A constant whose type follows from the value (bool, int, uint, double, string).</summary>
        public static Constant Create(Diagram parentDiagram, object value) => new Constant(parentDiagram, value, TypeOf(value));

        public Terminal OutputTerminal => Terminals[0];

        public object Value { get; private set; }

        public NIType DataType => OutputTerminal.DataType;

        /// <summary>Replaces the value and the type of the constant.</summary>
        public void SetValue(object value, NIType dataType)
        {
            Value = value;
            OutputTerminal.DataType = dataType;
        }

        private static NIType TypeOf(object value)
        {
            switch (value)
            {
                case bool _: return PFTypes.Boolean;
                case int _: return PFTypes.Int32;
                case uint _: return PFTypes.UInt32;
                case double _: return PFTypes.Double;
                case string _: return PFTypes.String;
                default: return PFTypes.Unknown;
            }
        }

        public override bool IsFunctionallyEquivalentTo(Node compareAgainst) =>
            base.IsFunctionallyEquivalentTo(compareAgainst) && Equals(((Constant)compareAgainst).Value, Value);

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitConstant(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new Constant((Diagram)newParentNode, this, copyInfo);
    }
}

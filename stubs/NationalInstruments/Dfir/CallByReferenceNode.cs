// Stand-in for the host framework's CallByReferenceNode: calls the VI a reference input names. Its
// first terminals are fixed (reference and error in and out); the rest pass the parameters.
using System.Threading.Tasks;

namespace NationalInstruments.Dfir
{
    public class CallByReferenceNode : MethodCall
    {
        private CallByReferenceNode(Diagram newParentDiagram, CallByReferenceNode nodeToCopy, NodeCopyInfo copyInfo)
            : base(newParentDiagram, nodeToCopy, copyInfo)
        {
            CallByReferenceStyle = nodeToCopy.CallByReferenceStyle;
            CallByReferenceLoadType = nodeToCopy.CallByReferenceLoadType;
            WaitOnAsynchronousTimeoutInMilliseconds = nodeToCopy.WaitOnAsynchronousTimeoutInMilliseconds;
        }

        public override bool IsCalledByReference => true;

        /// <summary>The number of terminals before the parameters.</summary>
        public int FixedTerminalCount => 4;

        public CallByReferenceStyle CallByReferenceStyle { get; set; }

        public CallByReferenceLoadType CallByReferenceLoadType { get; set; }

        public int WaitOnAsynchronousTimeoutInMilliseconds { get; set; }

        public override void AcceptVisitor(INodeVisitor visitor) => visitor.VisitCallByReferenceNode(this);

        public override Task AcceptVisitorAsync(INodeVisitor visitor) => visitor.VisitCallByReferenceNodeAsync(this);

        protected override Node CopyNodeInto(Node newParentNode, NodeCopyInfo copyInfo) => new CallByReferenceNode((Diagram)newParentNode, this, copyInfo);
    }

    /// <summary>How a call by reference waits for the callee.</summary>
    public enum CallByReferenceStyle
    {
        Synchronous,
        CallAndForget,
        CallAndCollect,
    }

    /// <summary>How the callee of a call by reference is loaded.</summary>
    public enum CallByReferenceLoadType
    {
        Default,
        Decorated,
    }
}

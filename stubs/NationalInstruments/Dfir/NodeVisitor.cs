// Stand-in for the host framework's NodeVisitor: visits each node class through a protected virtual
// method; an unhandled class falls back to its base class's method, and finally to VisitNode.
using System.Threading.Tasks;

namespace NationalInstruments.Dfir
{
    public abstract class NodeVisitor : INodeVisitor
    {
        protected virtual void VisitNode(Node node)
        {
        }

        protected virtual void VisitDiagram(Diagram diagram) => VisitNode(diagram);

        protected virtual void VisitWire(Wire wire) => VisitNode(wire);

        protected virtual void VisitStructure(Structure structure) => VisitNode(structure);

        protected virtual void VisitLoop(Loop loop) => VisitStructure(loop);

        protected virtual Task VisitLoopAsync(Loop loop)
        {
            VisitLoop(loop);
            return Task.FromResult(0);
        }

        protected virtual void VisitBorderNode(BorderNode borderNode) => VisitNode(borderNode);

        protected virtual void VisitTunnel(Tunnel tunnel) => VisitBorderNode(tunnel);

        protected virtual void VisitConstant(Constant constant) => VisitNode(constant);

        protected virtual void VisitMethodCall(MethodCall methodCall) => VisitNode(methodCall);

        protected virtual void VisitPrimitive(Primitive primitive) => VisitNode(primitive);

        void INodeVisitor.VisitNode(Node node) => VisitNode(node);
        void INodeVisitor.VisitDiagram(Diagram diagram) => VisitDiagram(diagram);
        void INodeVisitor.VisitWire(Wire wire) => VisitWire(wire);
        void INodeVisitor.VisitStructure(Structure structure) => VisitStructure(structure);
        void INodeVisitor.VisitLoop(Loop loop) => VisitLoop(loop);
        Task INodeVisitor.VisitLoopAsync(Loop loop) => VisitLoopAsync(loop);
        void INodeVisitor.VisitBorderNode(BorderNode borderNode) => VisitBorderNode(borderNode);
        void INodeVisitor.VisitTunnel(Tunnel tunnel) => VisitTunnel(tunnel);
        void INodeVisitor.VisitConstant(Constant constant) => VisitConstant(constant);
        void INodeVisitor.VisitMethodCall(MethodCall methodCall) => VisitMethodCall(methodCall);
        void INodeVisitor.VisitPrimitive(Primitive primitive) => VisitPrimitive(primitive);
    }
}

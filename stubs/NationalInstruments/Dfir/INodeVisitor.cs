// Stand-in for the host framework's INodeVisitor: one Visit method per DFIR node class.
using System.Threading.Tasks;

namespace NationalInstruments.Dfir
{
    public interface INodeVisitor
    {
        void VisitNode(Node node);
        void VisitDiagram(Diagram diagram);
        void VisitWire(Wire wire);
        void VisitStructure(Structure structure);
        void VisitLoop(Loop loop);
        Task VisitLoopAsync(Loop loop);
        void VisitBorderNode(BorderNode borderNode);
        void VisitTunnel(Tunnel tunnel);
        void VisitConstant(Constant constant);
        void VisitMethodCall(MethodCall methodCall);
        void VisitPrimitive(Primitive primitive);
    }
}

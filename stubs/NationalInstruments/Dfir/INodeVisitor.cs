// Stand-in for the host framework's INodeVisitor: one Visit method per DFIR node class (and an async one for
// roots, diagrams, structures and calls).
using System.Threading.Tasks;

namespace NationalInstruments.Dfir
{
    public interface INodeVisitor
    {
        void VisitNode(Node node);
        void VisitDfirRoot(DfirRoot dfirRoot);
        Task VisitDfirRootAsync(DfirRoot dfirRoot);
        void VisitDiagram(Diagram diagram);
        Task VisitDiagramAsync(Diagram diagram);
        void VisitWire(Wire wire);
        void VisitStructure(Structure structure);
        Task VisitStructureAsync(Structure structure);
        void VisitLoop(Loop loop);
        Task VisitLoopAsync(Loop loop);
        void VisitForLoop(ForLoop forLoop);
        Task VisitForLoopAsync(ForLoop forLoop);
        void VisitWhileLoop(WhileLoop whileLoop);
        Task VisitWhileLoopAsync(WhileLoop whileLoop);
        void VisitFrame(Frame frame);
        Task VisitFrameAsync(Frame frame);
        void VisitCaseStructure(CaseStructure caseStructure);
        Task VisitCaseStructureAsync(CaseStructure caseStructure);
        void VisitBorderNode(BorderNode borderNode);
        void VisitTunnel(Tunnel tunnel);
        void VisitCaseSelector(CaseSelector caseSelector);
        void VisitLoopCondition(LoopCondition loopCondition);
        void VisitConstant(Constant constant);
        void VisitMethodCall(MethodCall methodCall);
        Task VisitMethodCallAsync(MethodCall methodCall);
        void VisitStaticVIReferenceNode(StaticVIReferenceNode staticVIReferenceNode);
        Task VisitStaticVIReferenceNodeAsync(StaticVIReferenceNode staticVIReferenceNode);
        void VisitPrimitive(Primitive primitive);
        void VisitCompoundArithmeticNode(CompoundArithmeticNode compoundArithmeticNode);
        void VisitBuildClusterNode(BuildClusterNode buildClusterNode);
        void VisitDataAccessor(DataAccessor dataAccessor);
        void VisitPropertyNode(PropertyNode propertyNode);
        void VisitDebugPoint(DebugPoint debugPoint);
        void VisitFeedbackInputNode(FeedbackInputNode feedbackInputNode);
        void VisitFeedbackOutputNode(FeedbackOutputNode feedbackOutputNode);
        void VisitAutomaticErrorHandlerNode(AutomaticErrorHandlerNode automaticErrorHandlerNode);
    }
}

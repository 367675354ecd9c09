// Stand-in for the host framework's NodeVisitor: visits each node class through a protected virtual
// method; an unhandled class falls back to its base class's method, and finally to VisitNode. The async
// methods run the synchronous ones unless overridden.
using System.Threading.Tasks;

namespace NationalInstruments.Dfir
{
    public abstract class NodeVisitor : INodeVisitor
    {
        protected virtual void VisitNode(Node node)
        {
        }

        protected virtual void VisitDfirRoot(DfirRoot dfirRoot) => VisitNode(dfirRoot);

        protected virtual Task VisitDfirRootAsync(DfirRoot dfirRoot)
        {
            VisitDfirRoot(dfirRoot);
            return Task.FromResult(0);
        }

        protected virtual void VisitDiagram(Diagram diagram) => VisitNode(diagram);

        protected virtual Task VisitDiagramAsync(Diagram diagram)
        {
            VisitDiagram(diagram);
            return Task.FromResult(0);
        }

        protected virtual void VisitWire(Wire wire) => VisitNode(wire);

        protected virtual void VisitStructure(Structure structure) => VisitNode(structure);

        protected virtual Task VisitStructureAsync(Structure structure)
        {
            VisitStructure(structure);
            return Task.FromResult(0);
        }

        protected virtual void VisitLoop(Loop loop) => VisitStructure(loop);

        protected virtual Task VisitLoopAsync(Loop loop)
        {
            VisitLoop(loop);
            return Task.FromResult(0);
        }

        protected virtual void VisitForLoop(ForLoop forLoop) => VisitLoop(forLoop);

        protected virtual Task VisitForLoopAsync(ForLoop forLoop)
        {
            VisitForLoop(forLoop);
            return Task.FromResult(0);
        }

        protected virtual void VisitWhileLoop(WhileLoop whileLoop) => VisitLoop(whileLoop);

        protected virtual Task VisitWhileLoopAsync(WhileLoop whileLoop)
        {
            VisitWhileLoop(whileLoop);
            return Task.FromResult(0);
        }

        protected virtual void VisitFrame(Frame frame) => VisitStructure(frame);

        protected virtual Task VisitFrameAsync(Frame frame)
        {
            VisitFrame(frame);
            return Task.FromResult(0);
        }

        protected virtual void VisitCaseStructure(CaseStructure caseStructure) => VisitStructure(caseStructure);

        protected virtual Task VisitCaseStructureAsync(CaseStructure caseStructure)
        {
            VisitCaseStructure(caseStructure);
            return Task.FromResult(0);
        }

        protected virtual void VisitBorderNode(BorderNode borderNode) => VisitNode(borderNode);

        protected virtual void VisitTunnel(Tunnel tunnel) => VisitBorderNode(tunnel);

        protected virtual void VisitCaseSelector(CaseSelector caseSelector) => VisitBorderNode(caseSelector);

        protected virtual void VisitLoopCondition(LoopCondition loopCondition) => VisitBorderNode(loopCondition);

        protected virtual void VisitConstant(Constant constant) => VisitNode(constant);

        protected virtual void VisitMethodCall(MethodCall methodCall) => VisitNode(methodCall);

        protected virtual Task VisitMethodCallAsync(MethodCall methodCall)
        {
            VisitMethodCall(methodCall);
            return Task.FromResult(0);
        }

        protected virtual void VisitStaticVIReferenceNode(StaticVIReferenceNode staticVIReferenceNode) => VisitNode(staticVIReferenceNode);

        protected virtual Task VisitStaticVIReferenceNodeAsync(StaticVIReferenceNode staticVIReferenceNode)
        {
            VisitStaticVIReferenceNode(staticVIReferenceNode);
            return Task.FromResult(0);
        }

        protected virtual void VisitPrimitive(Primitive primitive) => VisitNode(primitive);

        protected virtual void VisitCompoundArithmeticNode(CompoundArithmeticNode compoundArithmeticNode) => VisitNode(compoundArithmeticNode);

        protected virtual void VisitBuildClusterNode(BuildClusterNode buildClusterNode) => VisitNode(buildClusterNode);

        protected virtual void VisitDataAccessor(DataAccessor dataAccessor) => VisitNode(dataAccessor);

        protected virtual void VisitPropertyNode(PropertyNode propertyNode) => VisitNode(propertyNode);

        protected virtual void VisitDebugPoint(DebugPoint debugPoint) => VisitNode(debugPoint);

        protected virtual void VisitFeedbackInputNode(FeedbackInputNode feedbackInputNode) => VisitNode(feedbackInputNode);

        protected virtual void VisitFeedbackOutputNode(FeedbackOutputNode feedbackOutputNode) => VisitNode(feedbackOutputNode);

        protected virtual void VisitAutomaticErrorHandlerNode(AutomaticErrorHandlerNode automaticErrorHandlerNode) => VisitNode(automaticErrorHandlerNode);

        void INodeVisitor.VisitNode(Node node) => VisitNode(node);
        void INodeVisitor.VisitDfirRoot(DfirRoot dfirRoot) => VisitDfirRoot(dfirRoot);
        Task INodeVisitor.VisitDfirRootAsync(DfirRoot dfirRoot) => VisitDfirRootAsync(dfirRoot);
        void INodeVisitor.VisitDiagram(Diagram diagram) => VisitDiagram(diagram);
        Task INodeVisitor.VisitDiagramAsync(Diagram diagram) => VisitDiagramAsync(diagram);
        void INodeVisitor.VisitWire(Wire wire) => VisitWire(wire);
        void INodeVisitor.VisitStructure(Structure structure) => VisitStructure(structure);
        Task INodeVisitor.VisitStructureAsync(Structure structure) => VisitStructureAsync(structure);
        void INodeVisitor.VisitLoop(Loop loop) => VisitLoop(loop);
        Task INodeVisitor.VisitLoopAsync(Loop loop) => VisitLoopAsync(loop);
        void INodeVisitor.VisitForLoop(ForLoop forLoop) => VisitForLoop(forLoop);
        Task INodeVisitor.VisitForLoopAsync(ForLoop forLoop) => VisitForLoopAsync(forLoop);
        void INodeVisitor.VisitWhileLoop(WhileLoop whileLoop) => VisitWhileLoop(whileLoop);
        Task INodeVisitor.VisitWhileLoopAsync(WhileLoop whileLoop) => VisitWhileLoopAsync(whileLoop);
        void INodeVisitor.VisitFrame(Frame frame) => VisitFrame(frame);
        Task INodeVisitor.VisitFrameAsync(Frame frame) => VisitFrameAsync(frame);
        void INodeVisitor.VisitCaseStructure(CaseStructure caseStructure) => VisitCaseStructure(caseStructure);
        Task INodeVisitor.VisitCaseStructureAsync(CaseStructure caseStructure) => VisitCaseStructureAsync(caseStructure);
        void INodeVisitor.VisitBorderNode(BorderNode borderNode) => VisitBorderNode(borderNode);
        void INodeVisitor.VisitTunnel(Tunnel tunnel) => VisitTunnel(tunnel);
        void INodeVisitor.VisitCaseSelector(CaseSelector caseSelector) => VisitCaseSelector(caseSelector);
        void INodeVisitor.VisitLoopCondition(LoopCondition loopCondition) => VisitLoopCondition(loopCondition);
        void INodeVisitor.VisitConstant(Constant constant) => VisitConstant(constant);
        void INodeVisitor.VisitMethodCall(MethodCall methodCall) => VisitMethodCall(methodCall);
        Task INodeVisitor.VisitMethodCallAsync(MethodCall methodCall) => VisitMethodCallAsync(methodCall);
        void INodeVisitor.VisitStaticVIReferenceNode(StaticVIReferenceNode staticVIReferenceNode) => VisitStaticVIReferenceNode(staticVIReferenceNode);
        Task INodeVisitor.VisitStaticVIReferenceNodeAsync(StaticVIReferenceNode staticVIReferenceNode) => VisitStaticVIReferenceNodeAsync(staticVIReferenceNode);
        void INodeVisitor.VisitPrimitive(Primitive primitive) => VisitPrimitive(primitive);
        void INodeVisitor.VisitCompoundArithmeticNode(CompoundArithmeticNode compoundArithmeticNode) => VisitCompoundArithmeticNode(compoundArithmeticNode);
        void INodeVisitor.VisitBuildClusterNode(BuildClusterNode buildClusterNode) => VisitBuildClusterNode(buildClusterNode);
        void INodeVisitor.VisitDataAccessor(DataAccessor dataAccessor) => VisitDataAccessor(dataAccessor);
        void INodeVisitor.VisitPropertyNode(PropertyNode propertyNode) => VisitPropertyNode(propertyNode);
        void INodeVisitor.VisitDebugPoint(DebugPoint debugPoint) => VisitDebugPoint(debugPoint);
        void INodeVisitor.VisitFeedbackInputNode(FeedbackInputNode feedbackInputNode) => VisitFeedbackInputNode(feedbackInputNode);
        void INodeVisitor.VisitFeedbackOutputNode(FeedbackOutputNode feedbackOutputNode) => VisitFeedbackOutputNode(feedbackOutputNode);
        void INodeVisitor.VisitAutomaticErrorHandlerNode(AutomaticErrorHandlerNode automaticErrorHandlerNode) => VisitAutomaticErrorHandlerNode(automaticErrorHandlerNode);
    }
}

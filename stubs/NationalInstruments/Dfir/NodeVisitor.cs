// Stand-in for the host framework's NodeVisitor: visits each node class through a protected virtual
// method; an unhandled class falls back to its base class's method, and finally to VisitNode. The
// default async visit of a class calls its sync visit.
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

        protected virtual void VisitWhileLoop(WhileLoop whileLoop) => VisitLoop(whileLoop);
        protected virtual Task VisitWhileLoopAsync(WhileLoop whileLoop)
        {
            VisitWhileLoop(whileLoop);
            return Task.FromResult(0);
        }

        protected virtual void VisitForLoop(ForLoop forLoop) => VisitLoop(forLoop);
        protected virtual Task VisitForLoopAsync(ForLoop forLoop)
        {
            VisitForLoop(forLoop);
            return Task.FromResult(0);
        }

        protected virtual void VisitCaseStructure(CaseStructure caseStructure) => VisitStructure(caseStructure);
        protected virtual Task VisitCaseStructureAsync(CaseStructure caseStructure)
        {
            VisitCaseStructure(caseStructure);
            return Task.FromResult(0);
        }

        protected virtual void VisitDisableStructure(DisableStructure disableStructure) => VisitStructure(disableStructure);
        protected virtual Task VisitDisableStructureAsync(DisableStructure disableStructure)
        {
            VisitDisableStructure(disableStructure);
            return Task.FromResult(0);
        }

        protected virtual void VisitFrame(Frame frame) => VisitStructure(frame);
        protected virtual Task VisitFrameAsync(Frame frame)
        {
            VisitFrame(frame);
            return Task.FromResult(0);
        }

        protected virtual void VisitEventStructure(EventStructure eventStructure) => VisitStructure(eventStructure);
        protected virtual Task VisitEventStructureAsync(EventStructure eventStructure)
        {
            VisitEventStructure(eventStructure);
            return Task.FromResult(0);
        }

        protected virtual void VisitInPlaceElementStructure(InPlaceElementStructure inPlaceElementStructure) => VisitStructure(inPlaceElementStructure);
        protected virtual Task VisitInPlaceElementStructureAsync(InPlaceElementStructure inPlaceElementStructure)
        {
            VisitInPlaceElementStructure(inPlaceElementStructure);
            return Task.FromResult(0);
        }

        protected virtual void VisitBorderNode(BorderNode borderNode) => VisitNode(borderNode);

        protected virtual void VisitTunnel(Tunnel tunnel) => VisitBorderNode(tunnel);

        protected virtual void VisitCaseSelector(CaseSelector caseSelector) => VisitBorderNode(caseSelector);

        protected virtual void VisitLoopCondition(LoopCondition loopCondition) => VisitBorderNode(loopCondition);

        protected virtual void VisitLoopIndex(LoopIndex loopIndex) => VisitBorderNode(loopIndex);

        protected virtual void VisitLoopMax(LoopMax loopMax) => VisitBorderNode(loopMax);

        protected virtual void VisitLeftShiftRegister(LeftShiftRegister leftShiftRegister) => VisitBorderNode(leftShiftRegister);

        protected virtual void VisitRightShiftRegister(RightShiftRegister rightShiftRegister) => VisitBorderNode(rightShiftRegister);

        protected virtual void VisitFeedbackInitNode(FeedbackInitNode feedbackInitNode) => VisitBorderNode(feedbackInitNode);

        protected virtual void VisitEventDataBorderNode(EventDataBorderNode eventDataBorderNode) => VisitBorderNode(eventDataBorderNode);

        protected virtual void VisitEventFilterBorderNode(EventFilterBorderNode eventFilterBorderNode) => VisitBorderNode(eventFilterBorderNode);

        protected virtual void VisitEventTimeout(EventTimeoutNode eventTimeoutNode) => VisitBorderNode(eventTimeoutNode);

        protected virtual void VisitLeftDynamicEventRegistration(LeftDynamicEventRegistrationNode leftDynamicEventRegistrationNode) => VisitBorderNode(leftDynamicEventRegistrationNode);

        protected virtual void VisitRightDynamicEventRegistration(RightDynamicEventRegistrationNode rightDynamicEventRegistrationNode) => VisitBorderNode(rightDynamicEventRegistrationNode);

        protected virtual void VisitDataValueReferenceReadPoser(DataValueReferenceReadPoser dataValueReferenceReadPoser) => VisitBorderNode(dataValueReferenceReadPoser);

        protected virtual void VisitDataValueReferenceWritePoser(DataValueReferenceWritePoser dataValueReferenceWritePoser) => VisitBorderNode(dataValueReferenceWritePoser);

        protected virtual void VisitArrayIndexReplaceReadPoser(ArrayIndexReplaceReadPoser arrayIndexReplaceReadPoser) => VisitBorderNode(arrayIndexReplaceReadPoser);

        protected virtual void VisitArrayIndexReplaceWritePoser(ArrayIndexReplaceWritePoser arrayIndexReplaceWritePoser) => VisitBorderNode(arrayIndexReplaceWritePoser);

        protected virtual void VisitUnbundleBundleReadPoser(UnbundleBundleReadPoser unbundleBundleReadPoser) => VisitBorderNode(unbundleBundleReadPoser);

        protected virtual void VisitUnbundleBundleWritePoser(UnbundleBundleWritePoser unbundleBundleWritePoser) => VisitBorderNode(unbundleBundleWritePoser);

        protected virtual void VisitConstant(Constant constant) => VisitNode(constant);

        protected virtual void VisitDataAccessor(DataAccessor dataAccessor) => VisitNode(dataAccessor);

        protected virtual void VisitMethodCall(MethodCall methodCall) => VisitNode(methodCall);
        protected virtual Task VisitMethodCallAsync(MethodCall methodCall)
        {
            VisitMethodCall(methodCall);
            return Task.FromResult(0);
        }

        protected virtual void VisitCallByReferenceNode(CallByReferenceNode callByReferenceNode) => VisitMethodCall(callByReferenceNode);
        protected virtual Task VisitCallByReferenceNodeAsync(CallByReferenceNode callByReferenceNode)
        {
            VisitCallByReferenceNode(callByReferenceNode);
            return Task.FromResult(0);
        }

        protected virtual void VisitStaticVIReferenceNode(StaticVIReferenceNode staticVIReferenceNode) => VisitNode(staticVIReferenceNode);
        protected virtual Task VisitStaticVIReferenceNodeAsync(StaticVIReferenceNode staticVIReferenceNode)
        {
            VisitStaticVIReferenceNode(staticVIReferenceNode);
            return Task.FromResult(0);
        }

        protected virtual void VisitPrimitive(Primitive primitive) => VisitNode(primitive);

        protected virtual void VisitPluginNodeObsolete(PluginNodeObsolete pluginNodeObsolete) => VisitNode(pluginNodeObsolete);

        protected virtual void VisitPropertyNode(PropertyNode propertyNode) => VisitNode(propertyNode);

        protected virtual void VisitArrayIndexNode(ArrayIndexNode arrayIndexNode) => VisitNode(arrayIndexNode);

        protected virtual void VisitArraySubsetNode(ArraySubsetNode arraySubsetNode) => VisitNode(arraySubsetNode);

        protected virtual void VisitAutomaticErrorHandlerNode(AutomaticErrorHandlerNode automaticErrorHandlerNode) => VisitNode(automaticErrorHandlerNode);

        protected virtual void VisitBuildArrayNode(BuildArrayNode buildArrayNode) => VisitNode(buildArrayNode);

        protected virtual void VisitBuildClusterArrayNode(BuildClusterArrayNode buildClusterArrayNode) => VisitNode(buildClusterArrayNode);

        protected virtual void VisitBuildClusterNode(BuildClusterNode buildClusterNode) => VisitNode(buildClusterNode);

        protected virtual void VisitBuildIndexAndBundleClusterArrayNode(BuildIndexAndBundleClusterArrayNode buildIndexAndBundleClusterArrayNode) => VisitNode(buildIndexAndBundleClusterArrayNode);

        protected virtual void VisitCallChain(CallChain callChain) => VisitNode(callChain);

        protected virtual void VisitCoercionNode(CoercionNode coercionNode) => VisitNode(coercionNode);

        protected virtual void VisitCompoundArithmeticNode(CompoundArithmeticNode compoundArithmeticNode) => VisitNode(compoundArithmeticNode);

        protected virtual void VisitConcatenateNode(ConcatenateNode concatenateNode) => VisitNode(concatenateNode);

        protected virtual void VisitCreateUserEvent(CreateUserEvent createUserEvent) => VisitNode(createUserEvent);

        protected virtual void VisitDebugPoint(DebugPoint debugPoint) => VisitNode(debugPoint);

        protected virtual void VisitDecimate1DArrayNode(Decimate1DArrayNode decimate1DArrayNode) => VisitNode(decimate1DArrayNode);

        protected virtual void VisitDeleteFromArrayNode(DeleteFromArrayNode deleteFromArrayNode) => VisitNode(deleteFromArrayNode);

        protected virtual void VisitDestroyUserEvent(DestroyUserEvent destroyUserEvent) => VisitNode(destroyUserEvent);

        protected virtual void VisitFeedbackInputNode(FeedbackInputNode feedbackInputNode) => VisitNode(feedbackInputNode);

        protected virtual void VisitFeedbackOutputNode(FeedbackOutputNode feedbackOutputNode) => VisitNode(feedbackOutputNode);

        protected virtual void VisitFlushEventQueue(FlushEventQueue flushEventQueue) => VisitNode(flushEventQueue);

        protected virtual void VisitFormatIntoStringNode(FormatIntoStringNode formatIntoStringNode) => VisitNode(formatIntoStringNode);

        protected virtual void VisitGenerateUserEvent(GenerateUserEvent generateUserEvent) => VisitNode(generateUserEvent);

        protected virtual void VisitInitializeArrayNode(InitializeArrayNode initializeArrayNode) => VisitNode(initializeArrayNode);

        protected virtual void VisitInsertIntoArrayNode(InsertIntoArrayNode insertIntoArrayNode) => VisitNode(insertIntoArrayNode);

        protected virtual void VisitInterleaveArrayNode(InterleaveArrayNode interleaveArrayNode) => VisitNode(interleaveArrayNode);

        protected virtual void VisitMergeErrorsNode(MergeErrorsNode mergeErrorsNode) => VisitNode(mergeErrorsNode);

        protected virtual void VisitRegisterEventCallback(RegisterEventCallbackNode registerEventCallbackNode) => VisitNode(registerEventCallbackNode);

        protected virtual void VisitRegisterForEvents(RegisterForEvents registerForEvents) => VisitNode(registerForEvents);

        protected virtual void VisitReplaceArraySubsetNode(ReplaceArraySubsetNode replaceArraySubsetNode) => VisitNode(replaceArraySubsetNode);

        protected virtual void VisitReshapeArrayNode(ReshapeArrayNode reshapeArrayNode) => VisitNode(reshapeArrayNode);

        protected virtual void VisitScanFromStringNode(ScanFromStringNode scanFromStringNode) => VisitNode(scanFromStringNode);

        protected virtual void VisitUnregisterForEvents(UnregisterForEvents unregisterForEvents) => VisitNode(unregisterForEvents);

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
        void INodeVisitor.VisitWhileLoop(WhileLoop whileLoop) => VisitWhileLoop(whileLoop);
        Task INodeVisitor.VisitWhileLoopAsync(WhileLoop whileLoop) => VisitWhileLoopAsync(whileLoop);
        void INodeVisitor.VisitForLoop(ForLoop forLoop) => VisitForLoop(forLoop);
        Task INodeVisitor.VisitForLoopAsync(ForLoop forLoop) => VisitForLoopAsync(forLoop);
        void INodeVisitor.VisitCaseStructure(CaseStructure caseStructure) => VisitCaseStructure(caseStructure);
        Task INodeVisitor.VisitCaseStructureAsync(CaseStructure caseStructure) => VisitCaseStructureAsync(caseStructure);
        void INodeVisitor.VisitDisableStructure(DisableStructure disableStructure) => VisitDisableStructure(disableStructure);
        Task INodeVisitor.VisitDisableStructureAsync(DisableStructure disableStructure) => VisitDisableStructureAsync(disableStructure);
        void INodeVisitor.VisitFrame(Frame frame) => VisitFrame(frame);
        Task INodeVisitor.VisitFrameAsync(Frame frame) => VisitFrameAsync(frame);
        void INodeVisitor.VisitEventStructure(EventStructure eventStructure) => VisitEventStructure(eventStructure);
        Task INodeVisitor.VisitEventStructureAsync(EventStructure eventStructure) => VisitEventStructureAsync(eventStructure);
        void INodeVisitor.VisitInPlaceElementStructure(InPlaceElementStructure inPlaceElementStructure) => VisitInPlaceElementStructure(inPlaceElementStructure);
        Task INodeVisitor.VisitInPlaceElementStructureAsync(InPlaceElementStructure inPlaceElementStructure) => VisitInPlaceElementStructureAsync(inPlaceElementStructure);
        void INodeVisitor.VisitBorderNode(BorderNode borderNode) => VisitBorderNode(borderNode);
        void INodeVisitor.VisitTunnel(Tunnel tunnel) => VisitTunnel(tunnel);
        void INodeVisitor.VisitCaseSelector(CaseSelector caseSelector) => VisitCaseSelector(caseSelector);
        void INodeVisitor.VisitLoopCondition(LoopCondition loopCondition) => VisitLoopCondition(loopCondition);
        void INodeVisitor.VisitLoopIndex(LoopIndex loopIndex) => VisitLoopIndex(loopIndex);
        void INodeVisitor.VisitLoopMax(LoopMax loopMax) => VisitLoopMax(loopMax);
        void INodeVisitor.VisitLeftShiftRegister(LeftShiftRegister leftShiftRegister) => VisitLeftShiftRegister(leftShiftRegister);
        void INodeVisitor.VisitRightShiftRegister(RightShiftRegister rightShiftRegister) => VisitRightShiftRegister(rightShiftRegister);
        void INodeVisitor.VisitFeedbackInitNode(FeedbackInitNode feedbackInitNode) => VisitFeedbackInitNode(feedbackInitNode);
        void INodeVisitor.VisitEventDataBorderNode(EventDataBorderNode eventDataBorderNode) => VisitEventDataBorderNode(eventDataBorderNode);
        void INodeVisitor.VisitEventFilterBorderNode(EventFilterBorderNode eventFilterBorderNode) => VisitEventFilterBorderNode(eventFilterBorderNode);
        void INodeVisitor.VisitEventTimeout(EventTimeoutNode eventTimeoutNode) => VisitEventTimeout(eventTimeoutNode);
        void INodeVisitor.VisitLeftDynamicEventRegistration(LeftDynamicEventRegistrationNode leftDynamicEventRegistrationNode) => VisitLeftDynamicEventRegistration(leftDynamicEventRegistrationNode);
        void INodeVisitor.VisitRightDynamicEventRegistration(RightDynamicEventRegistrationNode rightDynamicEventRegistrationNode) => VisitRightDynamicEventRegistration(rightDynamicEventRegistrationNode);
        void INodeVisitor.VisitDataValueReferenceReadPoser(DataValueReferenceReadPoser dataValueReferenceReadPoser) => VisitDataValueReferenceReadPoser(dataValueReferenceReadPoser);
        void INodeVisitor.VisitDataValueReferenceWritePoser(DataValueReferenceWritePoser dataValueReferenceWritePoser) => VisitDataValueReferenceWritePoser(dataValueReferenceWritePoser);
        void INodeVisitor.VisitArrayIndexReplaceReadPoser(ArrayIndexReplaceReadPoser arrayIndexReplaceReadPoser) => VisitArrayIndexReplaceReadPoser(arrayIndexReplaceReadPoser);
        void INodeVisitor.VisitArrayIndexReplaceWritePoser(ArrayIndexReplaceWritePoser arrayIndexReplaceWritePoser) => VisitArrayIndexReplaceWritePoser(arrayIndexReplaceWritePoser);
        void INodeVisitor.VisitUnbundleBundleReadPoser(UnbundleBundleReadPoser unbundleBundleReadPoser) => VisitUnbundleBundleReadPoser(unbundleBundleReadPoser);
        void INodeVisitor.VisitUnbundleBundleWritePoser(UnbundleBundleWritePoser unbundleBundleWritePoser) => VisitUnbundleBundleWritePoser(unbundleBundleWritePoser);
        void INodeVisitor.VisitConstant(Constant constant) => VisitConstant(constant);
        void INodeVisitor.VisitDataAccessor(DataAccessor dataAccessor) => VisitDataAccessor(dataAccessor);
        void INodeVisitor.VisitMethodCall(MethodCall methodCall) => VisitMethodCall(methodCall);
        Task INodeVisitor.VisitMethodCallAsync(MethodCall methodCall) => VisitMethodCallAsync(methodCall);
        void INodeVisitor.VisitCallByReferenceNode(CallByReferenceNode callByReferenceNode) => VisitCallByReferenceNode(callByReferenceNode);
        Task INodeVisitor.VisitCallByReferenceNodeAsync(CallByReferenceNode callByReferenceNode) => VisitCallByReferenceNodeAsync(callByReferenceNode);
        void INodeVisitor.VisitStaticVIReferenceNode(StaticVIReferenceNode staticVIReferenceNode) => VisitStaticVIReferenceNode(staticVIReferenceNode);
        Task INodeVisitor.VisitStaticVIReferenceNodeAsync(StaticVIReferenceNode staticVIReferenceNode) => VisitStaticVIReferenceNodeAsync(staticVIReferenceNode);
        void INodeVisitor.VisitPrimitive(Primitive primitive) => VisitPrimitive(primitive);
        void INodeVisitor.VisitPluginNodeObsolete(PluginNodeObsolete pluginNodeObsolete) => VisitPluginNodeObsolete(pluginNodeObsolete);
        void INodeVisitor.VisitPropertyNode(PropertyNode propertyNode) => VisitPropertyNode(propertyNode);
        void INodeVisitor.VisitArrayIndexNode(ArrayIndexNode arrayIndexNode) => VisitArrayIndexNode(arrayIndexNode);
        void INodeVisitor.VisitArraySubsetNode(ArraySubsetNode arraySubsetNode) => VisitArraySubsetNode(arraySubsetNode);
        void INodeVisitor.VisitAutomaticErrorHandlerNode(AutomaticErrorHandlerNode automaticErrorHandlerNode) => VisitAutomaticErrorHandlerNode(automaticErrorHandlerNode);
        void INodeVisitor.VisitBuildArrayNode(BuildArrayNode buildArrayNode) => VisitBuildArrayNode(buildArrayNode);
        void INodeVisitor.VisitBuildClusterArrayNode(BuildClusterArrayNode buildClusterArrayNode) => VisitBuildClusterArrayNode(buildClusterArrayNode);
        void INodeVisitor.VisitBuildClusterNode(BuildClusterNode buildClusterNode) => VisitBuildClusterNode(buildClusterNode);
        void INodeVisitor.VisitBuildIndexAndBundleClusterArrayNode(BuildIndexAndBundleClusterArrayNode buildIndexAndBundleClusterArrayNode) => VisitBuildIndexAndBundleClusterArrayNode(buildIndexAndBundleClusterArrayNode);
        void INodeVisitor.VisitCallChain(CallChain callChain) => VisitCallChain(callChain);
        void INodeVisitor.VisitCoercionNode(CoercionNode coercionNode) => VisitCoercionNode(coercionNode);
        void INodeVisitor.VisitCompoundArithmeticNode(CompoundArithmeticNode compoundArithmeticNode) => VisitCompoundArithmeticNode(compoundArithmeticNode);
        void INodeVisitor.VisitConcatenateNode(ConcatenateNode concatenateNode) => VisitConcatenateNode(concatenateNode);
        void INodeVisitor.VisitCreateUserEvent(CreateUserEvent createUserEvent) => VisitCreateUserEvent(createUserEvent);
        void INodeVisitor.VisitDebugPoint(DebugPoint debugPoint) => VisitDebugPoint(debugPoint);
        void INodeVisitor.VisitDecimate1DArrayNode(Decimate1DArrayNode decimate1DArrayNode) => VisitDecimate1DArrayNode(decimate1DArrayNode);
        void INodeVisitor.VisitDeleteFromArrayNode(DeleteFromArrayNode deleteFromArrayNode) => VisitDeleteFromArrayNode(deleteFromArrayNode);
        void INodeVisitor.VisitDestroyUserEvent(DestroyUserEvent destroyUserEvent) => VisitDestroyUserEvent(destroyUserEvent);
        void INodeVisitor.VisitFeedbackInputNode(FeedbackInputNode feedbackInputNode) => VisitFeedbackInputNode(feedbackInputNode);
        void INodeVisitor.VisitFeedbackOutputNode(FeedbackOutputNode feedbackOutputNode) => VisitFeedbackOutputNode(feedbackOutputNode);
        void INodeVisitor.VisitFlushEventQueue(FlushEventQueue flushEventQueue) => VisitFlushEventQueue(flushEventQueue);
        void INodeVisitor.VisitFormatIntoStringNode(FormatIntoStringNode formatIntoStringNode) => VisitFormatIntoStringNode(formatIntoStringNode);
        void INodeVisitor.VisitGenerateUserEvent(GenerateUserEvent generateUserEvent) => VisitGenerateUserEvent(generateUserEvent);
        void INodeVisitor.VisitInitializeArrayNode(InitializeArrayNode initializeArrayNode) => VisitInitializeArrayNode(initializeArrayNode);
        void INodeVisitor.VisitInsertIntoArrayNode(InsertIntoArrayNode insertIntoArrayNode) => VisitInsertIntoArrayNode(insertIntoArrayNode);
        void INodeVisitor.VisitInterleaveArrayNode(InterleaveArrayNode interleaveArrayNode) => VisitInterleaveArrayNode(interleaveArrayNode);
        void INodeVisitor.VisitMergeErrorsNode(MergeErrorsNode mergeErrorsNode) => VisitMergeErrorsNode(mergeErrorsNode);
        void INodeVisitor.VisitRegisterEventCallback(RegisterEventCallbackNode registerEventCallbackNode) => VisitRegisterEventCallback(registerEventCallbackNode);
        void INodeVisitor.VisitRegisterForEvents(RegisterForEvents registerForEvents) => VisitRegisterForEvents(registerForEvents);
        void INodeVisitor.VisitReplaceArraySubsetNode(ReplaceArraySubsetNode replaceArraySubsetNode) => VisitReplaceArraySubsetNode(replaceArraySubsetNode);
        void INodeVisitor.VisitReshapeArrayNode(ReshapeArrayNode reshapeArrayNode) => VisitReshapeArrayNode(reshapeArrayNode);
        void INodeVisitor.VisitScanFromStringNode(ScanFromStringNode scanFromStringNode) => VisitScanFromStringNode(scanFromStringNode);
        void INodeVisitor.VisitUnregisterForEvents(UnregisterForEvents unregisterForEvents) => VisitUnregisterForEvents(unregisterForEvents);
    }
}

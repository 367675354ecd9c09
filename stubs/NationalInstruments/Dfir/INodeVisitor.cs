// Stand-in for the host framework's INodeVisitor: one Visit method per DFIR node class, and an async
// form for the nodes that hold diagrams or call other code.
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
        void VisitWhileLoop(WhileLoop whileLoop);
        Task VisitWhileLoopAsync(WhileLoop whileLoop);
        void VisitForLoop(ForLoop forLoop);
        Task VisitForLoopAsync(ForLoop forLoop);
        void VisitCaseStructure(CaseStructure caseStructure);
        Task VisitCaseStructureAsync(CaseStructure caseStructure);
        void VisitDisableStructure(DisableStructure disableStructure);
        Task VisitDisableStructureAsync(DisableStructure disableStructure);
        void VisitFrame(Frame frame);
        Task VisitFrameAsync(Frame frame);
        void VisitEventStructure(EventStructure eventStructure);
        Task VisitEventStructureAsync(EventStructure eventStructure);
        void VisitInPlaceElementStructure(InPlaceElementStructure inPlaceElementStructure);
        Task VisitInPlaceElementStructureAsync(InPlaceElementStructure inPlaceElementStructure);
        void VisitBorderNode(BorderNode borderNode);
        void VisitTunnel(Tunnel tunnel);
        void VisitCaseSelector(CaseSelector caseSelector);
        void VisitLoopCondition(LoopCondition loopCondition);
        void VisitLoopIndex(LoopIndex loopIndex);
        void VisitLoopMax(LoopMax loopMax);
        void VisitLeftShiftRegister(LeftShiftRegister leftShiftRegister);
        void VisitRightShiftRegister(RightShiftRegister rightShiftRegister);
        void VisitFeedbackInitNode(FeedbackInitNode feedbackInitNode);
        void VisitEventDataBorderNode(EventDataBorderNode eventDataBorderNode);
        void VisitEventFilterBorderNode(EventFilterBorderNode eventFilterBorderNode);
        void VisitEventTimeout(EventTimeoutNode eventTimeoutNode);
        void VisitLeftDynamicEventRegistration(LeftDynamicEventRegistrationNode leftDynamicEventRegistrationNode);
        void VisitRightDynamicEventRegistration(RightDynamicEventRegistrationNode rightDynamicEventRegistrationNode);
        void VisitDataValueReferenceReadPoser(DataValueReferenceReadPoser dataValueReferenceReadPoser);
        void VisitDataValueReferenceWritePoser(DataValueReferenceWritePoser dataValueReferenceWritePoser);
        void VisitArrayIndexReplaceReadPoser(ArrayIndexReplaceReadPoser arrayIndexReplaceReadPoser);
        void VisitArrayIndexReplaceWritePoser(ArrayIndexReplaceWritePoser arrayIndexReplaceWritePoser);
        void VisitUnbundleBundleReadPoser(UnbundleBundleReadPoser unbundleBundleReadPoser);
        void VisitUnbundleBundleWritePoser(UnbundleBundleWritePoser unbundleBundleWritePoser);
        void VisitConstant(Constant constant);
        void VisitDataAccessor(DataAccessor dataAccessor);
        void VisitMethodCall(MethodCall methodCall);
        Task VisitMethodCallAsync(MethodCall methodCall);
        void VisitCallByReferenceNode(CallByReferenceNode callByReferenceNode);
        Task VisitCallByReferenceNodeAsync(CallByReferenceNode callByReferenceNode);
        void VisitStaticVIReferenceNode(StaticVIReferenceNode staticVIReferenceNode);
        Task VisitStaticVIReferenceNodeAsync(StaticVIReferenceNode staticVIReferenceNode);
        void VisitPrimitive(Primitive primitive);
        void VisitPluginNodeObsolete(PluginNodeObsolete pluginNodeObsolete);
        void VisitPropertyNode(PropertyNode propertyNode);
        void VisitArrayIndexNode(ArrayIndexNode arrayIndexNode);
        void VisitArraySubsetNode(ArraySubsetNode arraySubsetNode);
        void VisitAutomaticErrorHandlerNode(AutomaticErrorHandlerNode automaticErrorHandlerNode);
        void VisitBuildArrayNode(BuildArrayNode buildArrayNode);
        void VisitBuildClusterArrayNode(BuildClusterArrayNode buildClusterArrayNode);
        void VisitBuildClusterNode(BuildClusterNode buildClusterNode);
        void VisitBuildIndexAndBundleClusterArrayNode(BuildIndexAndBundleClusterArrayNode buildIndexAndBundleClusterArrayNode);
        void VisitCallChain(CallChain callChain);
        void VisitCoercionNode(CoercionNode coercionNode);
        void VisitCompoundArithmeticNode(CompoundArithmeticNode compoundArithmeticNode);
        void VisitConcatenateNode(ConcatenateNode concatenateNode);
        void VisitCreateUserEvent(CreateUserEvent createUserEvent);
        void VisitDebugPoint(DebugPoint debugPoint);
        void VisitDecimate1DArrayNode(Decimate1DArrayNode decimate1DArrayNode);
        void VisitDeleteFromArrayNode(DeleteFromArrayNode deleteFromArrayNode);
        void VisitDestroyUserEvent(DestroyUserEvent destroyUserEvent);
        void VisitFeedbackInputNode(FeedbackInputNode feedbackInputNode);
        void VisitFeedbackOutputNode(FeedbackOutputNode feedbackOutputNode);
        void VisitFlushEventQueue(FlushEventQueue flushEventQueue);
        void VisitFormatIntoStringNode(FormatIntoStringNode formatIntoStringNode);
        void VisitGenerateUserEvent(GenerateUserEvent generateUserEvent);
        void VisitInitializeArrayNode(InitializeArrayNode initializeArrayNode);
        void VisitInsertIntoArrayNode(InsertIntoArrayNode insertIntoArrayNode);
        void VisitInterleaveArrayNode(InterleaveArrayNode interleaveArrayNode);
        void VisitMergeErrorsNode(MergeErrorsNode mergeErrorsNode);
        void VisitRegisterEventCallback(RegisterEventCallbackNode registerEventCallbackNode);
        void VisitRegisterForEvents(RegisterForEvents registerForEvents);
        void VisitReplaceArraySubsetNode(ReplaceArraySubsetNode replaceArraySubsetNode);
        void VisitReshapeArrayNode(ReshapeArrayNode reshapeArrayNode);
        void VisitScanFromStringNode(ScanFromStringNode scanFromStringNode);
        void VisitUnregisterForEvents(UnregisterForEvents unregisterForEvents);
    }
}

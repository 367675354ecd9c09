/*
 * Reports a semantic error on frames that carry a code procedure when they hold content the native
 * target cannot compile there, and aborts the compile if any such error is found. ExecuteAsync
 * makes one FrameCheckingVisitor per matching frame. The visitor runs two passes: it flags every
 * tunnel, then dispatches each node of the frame's diagram to the Visit overrides. Constants and
 * wires pass, and so do legacy nodes whose resource is "fpRefConst". Native method calls pass only
 * if they have no path on the diagram, no callbacks and no waveform parameters; other node kinds
 * are flagged. Every error sets the visitor's HasError flag, which is then folded into one result.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using NationalInstruments.Compiler;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Compiler.Dfir;
using NationalInstruments.DataTypes;
using NationalInstruments.Compiler.SemanticAnalysis;
using System.Threading.Tasks;
using NationalInstruments.Core;

namespace NationalInstruments.NativeTarget.Compiler.Transforms
{
    /// <summary>
    /// Native target specific semantic checking of DFIR data
    /// </summary>
    public class CodeProcedureSemanticAnalysisTransform : IAsyncDfirTransform
    {
        /// <summary>
        /// Do validation of an instance of DfirRoot without changing the content.
        /// </summary>
        /// <param name="dfirRoot">Instance to be analyzed.</param>
        /// <param name="cancellationToken">To cancel.</param>
        public Task ExecuteAsync(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            // Every matching frame is checked before this throws, so errors from all frames are
            // attached to their nodes, not just the first frame's errors.
            if (FrameCheckingVisitor.CheckCodeProcedureFrames(dfirRoot, cancellationToken))
            {
                throw new TargetCompileAbortedDueToErrorException();
            }
            return AsyncHelpers.CompletedTask;
        }

        /// <summary>
        /// One instance is made per frame. _frame gives the code procedure name used in messages,
        /// and HasError collects the outcome of both checking passes.
        /// </summary>
        private class FrameCheckingVisitor : NodeVisitorNativeTargetExtensions
        {
            private readonly Frame _frame;

            public static bool CheckCodeProcedureFrames(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
            {
                var hasError = false;
                // Only frames whose code procedure is not None are yielded. If there are none, the
                // loop does not run and false is returned.
                foreach (var frame in GetAllFramesWithCodeProcedures(dfirRoot))
                {
                    // Cancellation is checked between frames, so a cancel takes effect before the
                    // next frame starts, not partway through one.
                    cancellationToken.ThrowIfCanceled();
                    // With |=, the result stays true once any frame has failed.
                    hasError |= CheckFrame(frame);
                }
                return hasError;
            }

            private static IEnumerable<Frame> GetAllFramesWithCodeProcedures(DfirRoot dfirRoot)
            {
                return dfirRoot.GetAllNodesIncludingSelf().OfType<Frame>().Where(frame => frame.GetCodeProcedure() != CodeProcedure.None);
            }

            private static bool CheckFrame(Frame frame)
            {
                var visitor = new FrameCheckingVisitor(frame);
                // Both passes run even if the first one finds errors, so tunnel and content errors
                // are reported together.
                visitor.CheckFrameInputsAndOuputs();
                visitor.CheckFrameContents();
                return visitor.HasError;
            }

            private FrameCheckingVisitor(Frame frame)
            {
                _frame = frame;
            }

            private bool HasError { get; set; }

            private void CheckFrameInputsAndOuputs()
            {
                foreach (var tunnel in _frame.Tunnels)
                {
                    // Every tunnel is an error, whatever its direction or type. A code procedure
                    // frame passes this pass only if it has no tunnels.
                    this.SetUnsupportedError(tunnel, NativeTargetCompilerErrorMessage.UnsupportedTunnelInCodeProcedures);
                }
            }

            private void SetUnsupportedError(Node node, SourceModel.MessageDescriptor error)
            {
                node.SetDfirMessage(
                    SourceModel.MessageSeverity.Error,
                    BuiltInMessageCategory.Semantic,
                    error,
                    "Code procedure",
                    _frame.GetCodeProcedure().ToString());
                // The flag is only ever set to true and never cleared, so a single error marks the
                // whole frame as failed.
                this.HasError = true;
            }

            private void CheckFrameContents()
            {
                foreach (var contentNode in _frame.Diagram.GetAllNodes())
                {
                    // AcceptVisitor sends each node to the matching override below. Node kinds
                    // with no override of their own reach VisitNode and are rejected.
                    contentNode.AcceptVisitor(this);
                }
            }

            protected override void VisitConstant(Constant constant) { /*Do nothing*/ }

            protected override void VisitLegacyNode(LegacyNode legacyNode)
            {
                // Only legacy nodes with this exact resource string are allowed. Any other legacy
                // resource is rejected.
                if (legacyNode.Resource != "fpRefConst")
                {
                    SetUnsupportedError(legacyNode, NativeTargetCompilerErrorMessage.UnsupportedNodeInCodeProcedure);
                }
            }

            protected override void VisitMethodCall(MethodCall methodCall)
            {   
                // ResolvedOverload is an index into Overloads and selects the signature type that
                // was actually chosen for this call.
                var resolvedOverload = methodCall.Overloads[methodCall.ResolvedOverload];
                if (!NativeMethodType.IsNativeMethodType(resolvedOverload))
                {
                    SetUnsupportedError(methodCall, NativeTargetCompilerErrorMessage.NonnativeMethodCallInCodeProcedure);
                    // Returning here gives a non-native call exactly one error and skips the
                    // settings and parameter checks.
                    return;
                }

                CheckNativeMethodCall(methodCall, resolvedOverload);
            }

            protected override void VisitNode(Node node)
            {
                SetUnsupportedError(node, NativeTargetCompilerErrorMessage.UnsupportedNodeInCodeProcedure);
            }

            protected override void VisitWire(Wire wire) { /*Do nothing*/ }

            private void CheckNativeMethodCall(MethodCall methodCall, NIType resolvedOverload)
            {
                this.CheckNativeMethodCallNodeSettings(methodCall, resolvedOverload);
                this.CheckNativeMethodCallParameters(methodCall, resolvedOverload);
            }

            private void CheckNativeMethodCallNodeSettings(MethodCall methodCall, NIType resolvedOverload)
            {
                if (resolvedOverload.GetSpecifyPathOnDiagram())
                {
                    this.SetUnsupportedError(methodCall, NativeTargetCompilerErrorMessage.NativeMethodCallPathOnDiagramInCodeProcedure);
                }

                // If any of the three callback names is non-empty, one error is set, even when
                // several of them are present.
                if (!String.IsNullOrEmpty(resolvedOverload.GetReserveCallbackMethodName()) ||
                   !String.IsNullOrEmpty(resolvedOverload.GetUnreserveCallbackMethodName()) ||
                   !String.IsNullOrEmpty(resolvedOverload.GetAbortCallbackMethodName()))
                {
                    this.SetUnsupportedError(methodCall, NativeTargetCompilerErrorMessage.UnsupportedNativeMethodCallCallbackInCodeProcedure);
                }
            }

            private void CheckNativeMethodCallParameters(MethodCall methodCall, NIType resolvedOverload)
            {
                foreach (var parameterType in resolvedOverload.GetParameters())
                {
                    // Parameters are checked one by one, so each waveform parameter sets its own
                    // message on the same method call node.
                    this.CheckNativeMethodCallParameter(methodCall, parameterType);
                }
            }

            private void CheckNativeMethodCallParameter(MethodCall methodCall, NIType parameterType)
            {
                // A parameter is rejected when its data type is a waveform.
                if (parameterType.GetDataType().IsWaveform())
                {
                    this.SetUnsupportedError(methodCall, NativeTargetCompilerErrorMessage.UnsupportedNativeMethodCallParameterInCodeProcedure);
                }
            }
        }
    }
}

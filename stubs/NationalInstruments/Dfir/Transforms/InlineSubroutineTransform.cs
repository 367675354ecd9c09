// Stand-in for the host framework's InlineSubroutineTransform: replaces a call by a copy of the called diagram;
// as a transform, it inlines each call that its inlining rule picks, with the callee's DFIR from the call or the
// any-MoC compiler.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class InlineSubroutineTransform : IAsyncDfirTransform
    {
        private readonly IAnyMocCompiler _anyMocCompiler;
        private readonly IDefineInlining _inlining;
        private readonly ProgressToken _progressToken;

        public InlineSubroutineTransform(TargetCompiler targetCompiler, IAnyMocCompiler anyMocCompiler, IDefineInlining inlining, ProgressToken progressToken)
        {
            _anyMocCompiler = anyMocCompiler;
            _inlining = inlining;
            _progressToken = progressToken;
        }

        public async Task ExecuteAsync(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            foreach (var call in dfirRoot.GetAllNodes().OfType<MethodCall>().Where(c => !c.IsCalledByReference && _inlining.ShouldInline(c)).ToList())
            {
                cancellationToken.ThrowIfCanceled();
                var callee = call.Callee;
                if (callee == null && _anyMocCompiler != null)
                {
                    var specAndQName = new SpecAndQName(MethodCall.GetTargetBuildSpec(call.TargetName, dfirRoot), call.TargetName);
                    callee = await _anyMocCompiler.GetTargetDfirAsync(specAndQName, cancellationToken, _progressToken, nameof(InlineSubroutineTransform));
                }
                if (callee != null)
                {
                    ReplaceNodeWithSubroutine(call, callee, call.ParentDiagram);
                }
            }
        }

        /// <summary>
        /// Copies the block diagram of <paramref name="subroutine"/> onto <paramref name="diagram"/>, joins the
        /// copied data accessors to what the call's terminals were wired to (by connector pane index), then
        /// removes those accessors and the call.
        /// </summary>
        public static void ReplaceNodeWithSubroutine(MethodCall call, DfirRoot subroutine, Diagram diagram)
        {
            var copyInfo = new NodeCopyInfo();
            var nodes = subroutine.BlockDiagram.Nodes.ToList();
            var copies = nodes.Where(n => !(n is Wire)).Select(n => n.Copy(diagram, copyInfo)).ToList();
            foreach (var wire in nodes.OfType<Wire>())
            {
                wire.Copy(diagram, copyInfo);
            }
            foreach (var accessor in copies.OfType<DataAccessor>())
            {
                var index = accessor.DataItem.ConnectorPaneIndex;
                if (accessor.Terminal.Direction == Direction.Output)
                {
                    var source = call.GetTerminalFromCallIndex(index, Direction.Input)?.GetImmediateSourceTerminal();
                    var sinks = SinksOf(accessor.Terminal);
                    accessor.RemoveFromGraphWithUnwire();
                    if (source != null)
                    {
                        sinks.ForEach(sink => WiringHelpers.WireTogether(source, sink));
                    }
                }
                else
                {
                    var source = accessor.Terminal.GetImmediateSourceTerminal();
                    var callOutput = call.GetTerminalFromCallIndex(index, Direction.Output);
                    var sinks = callOutput == null ? new List<Terminal>() : SinksOf(callOutput);
                    accessor.RemoveFromGraphWithUnwire();
                    if (callOutput != null)
                    {
                        WiringHelpers.UnwireJustTheBranch(callOutput);
                    }
                    if (source != null)
                    {
                        sinks.ForEach(sink => WiringHelpers.WireTogether(source, sink));
                    }
                }
            }
            call.RemoveFromGraphWithUnwire();
        }

        private static List<Terminal> SinksOf(Terminal output)
        {
            var end = output.ConnectedTerminal;
            if (end?.ParentNode is Wire wire)
            {
                return wire.SinkTerminals.Select(s => s.ConnectedTerminal).Where(t => t != null).ToList();
            }
            return end == null ? new List<Terminal>() : new List<Terminal> { end };
        }
    }
}

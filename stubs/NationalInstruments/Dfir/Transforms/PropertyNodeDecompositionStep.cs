// Stand-in for the host framework's PropertyNodeDecompositionStep: decomposes each property node by the first
// decomposition that accepts its instance type: the new nodes take over the wiring of the property node's
// terminals (associated by name), and the property node goes.
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;

namespace NationalInstruments.Dfir.Transforms
{
    public class PropertyNodeDecompositionStep : IAsyncDfirTransform
    {
        private readonly List<IPropertyNodeDecomposition> _decompositions;

        public PropertyNodeDecompositionStep(IEnumerable<IPropertyNodeDecomposition> decompositions, TargetCompiler targetCompiler)
        {
            _decompositions = decompositions.ToList();
            TargetCompiler = targetCompiler;
        }

        public TargetCompiler TargetCompiler { get; }

        public async Task ExecuteAsync(DfirRoot dfirRoot, CompileCancellationToken cancellationToken)
        {
            foreach (var node in dfirRoot.GetAllNodes().OfType<PropertyNode>().ToList())
            {
                cancellationToken.ThrowIfCanceled();
                var decomposition = _decompositions.FirstOrDefault(d => d.CanDecomposeInstanceDataType(node.InstanceDataType));
                if (decomposition == null)
                {
                    continue;
                }
                var terminalAssociator = new DecompositionTerminalAssociator();
                var result = await decomposition.DecomposeAsync(node, node.ParentDiagram, terminalAssociator, TargetCompiler);
                var associator = DecompositionAssociator.Create();
                for (int i = 0; i < node.Terminals.Count; i++)
                {
                    var terminal = node.Terminals[i];
                    var newTerminal = terminalAssociator.GetTerminalByName(terminal.Name ?? i.ToString());
                    if (newTerminal != null)
                    {
                        associator.UpdateConnections(terminal, newTerminal);
                    }
                }
                associator.UpdateNodes(node, result.NewNodes);
                node.RemoveFromGraph();
            }
        }
    }
}

// Stand-in for the host framework's any-MoC compiler: hands out the target DFIR of items by name. The host (the
// start, or a test) registers the roots it built from its source; each is found by its qualified name.
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;

namespace NationalInstruments.Compiler
{
    [Export(typeof(IAnyMocCompiler))]
    [Export(typeof(AnyMocCompiler))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class AnyMocCompiler : IAnyMocCompiler
    {
        private readonly Dictionary<ExtendedQualifiedName, DfirRoot> _roots = new Dictionary<ExtendedQualifiedName, DfirRoot>();

        /// <summary>Makes <paramref name="root"/> the DFIR of the item of its name.</summary>
        public void Register(DfirRoot root)
        {
            lock (_roots)
            {
                _roots[root.Name] = root;
            }
        }

        public Task<DfirRoot> GetTargetDfirAsync(SpecAndQName specAndQName, CompileCancellationToken cancellationToken, ProgressToken progressToken, string reason)
        {
            lock (_roots)
            {
                _roots.TryGetValue(specAndQName.QualifiedName, out var root);
                return Task.FromResult(root);
            }
        }
    }
}

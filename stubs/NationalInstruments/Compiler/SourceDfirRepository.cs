// Stand-in for the host framework's any-MoC compiler as the host's part joins the plug-in: it builds the
// DFIR of an item from the item's source, here a builder the host registered for the item's name.
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Threading.Tasks;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;

namespace NationalInstruments.Compiler
{
    /// <summary>
    /// Builds the target DFIR of each item whose source the host registered; every request gets a fresh
    /// root, as the host builds DFIR from source for each compile.
    /// </summary>
    [Export(typeof(IAnyMocCompiler))]
    [Export(typeof(SourceDfirRepository))]
    public class SourceDfirRepository : IAnyMocCompiler
    {
        private readonly Dictionary<ExtendedQualifiedName, Func<SpecAndQName, DfirRoot>> _sources = new Dictionary<ExtendedQualifiedName, Func<SpecAndQName, DfirRoot>>();

        /// <summary>Registers (or replaces) the source of <paramref name="name"/>: a builder of its DFIR under a build spec and name.</summary>
        public void AddSource(ExtendedQualifiedName name, Func<SpecAndQName, DfirRoot> buildDfir)
        {
            lock (_sources)
            {
                _sources[name] = buildDfir;
            }
        }

        /// <summary>A fresh DfirRoot of the item, named by <paramref name="specAndQName"/>; null when its source is not known.</summary>
        public DfirRoot BuildDfir(SpecAndQName specAndQName)
        {
            Func<SpecAndQName, DfirRoot> build;
            lock (_sources)
            {
                if (!_sources.TryGetValue(specAndQName.QualifiedName, out build))
                {
                    return null;
                }
            }
            var root = build(specAndQName);
            root.SpecAndQName = specAndQName;
            return root;
        }

        public Task<DfirRoot> GetTargetDfirAsync(SpecAndQName specAndQName, CompileCancellationToken cancellationToken, ProgressToken progressToken, string reason) =>
            Task.FromResult(BuildDfir(specAndQName));
    }
}

// Stand-in for the host framework's TargetCompiler: the compiler of a target, as reached from a build spec,
// and what semantic analysis asks of the target.
using System.Collections.Generic;
using System.Threading.Tasks;
using NationalInstruments.Compiler.SemanticAnalysis;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;

namespace NationalInstruments.Compiler
{
    public abstract class TargetCompiler : ISemanticAnalysisTargetInfo
    {
        /// <summary>The DfirRoot of the VI template <paramref name="templateName"/>, from <paramref name="templateRepository"/>.</summary>
        public virtual Task<DfirRoot> GetSimulationTemplateDfirRootAsync(ITemplateRepository templateRepository, QualifiedName templateName, Diagram diagram, CompileCancellationToken cancellationToken) =>
            templateRepository.GetDfirRootAsync(templateName, diagram, ReadOnlySymbolTable.Empty, cancellationToken);

        /// <summary>The kind of code the compiler makes.</summary>
        public virtual CodeId TargetCodeId => default(CodeId);

        public virtual string TargetKind => string.Empty;

        public virtual IEnumerable<string> GetReservedPropertyNames() => new string[0];

        /// <summary>Sets messages on <paramref name="targetDfirNode"/> where the target cannot compile it.</summary>
        public virtual Task TargetCheckNodeAsync(Node targetDfirNode) => AsyncHelpers.CompletedTask;

        public virtual bool IsRecursionSupported() => false;

        public virtual bool SupportsErrorTerminalsOnPropertyNode => false;

        public virtual bool SupportsDebugging => false;

        public virtual int MaximumInferredFixedSizeArraySize => -1;

        public virtual ITargetTypeSerializer TargetTypeSerializer => null;

        /// <summary>The build spec of a dependency compiled while compiling with <paramref name="parentBuildSpec"/>.</summary>
        public virtual BuildSpec CreateChildBuildSpec(BuildSpec parentBuildSpec, ExtendedQualifiedName childQualifiedName) =>
            new BuildSpec(parentBuildSpec, childQualifiedName, new[] { childQualifiedName });

        /// <summary>The build spec of a top-level item.</summary>
        public virtual BuildSpec CreateDefaultBuildSpec(ExtendedQualifiedName topLevelSourceModelName, IReadOnlySymbolTable symbolTable) =>
            new BuildSpec(topLevelSourceModelName, string.Empty, symbolTable, this, topLevelSourceModelName);
    }
}

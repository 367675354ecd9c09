using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;

namespace NationalInstruments.NativeTarget.Tests.Dfir
{
    /// <summary>Small graphs for the transform tests: a root with a build spec, its controls and indicators, templates.</summary>
    internal static class TestGraph
    {
        public static readonly CompileCancellationToken Token = new CompileCancellationToken();

        public static DfirRoot NewRoot(string name = "caller.gvi") =>
            DfirRoot.Create(new SpecAndQName(new BuildSpec(new TestTargetCompiler()), ExtendedQualifiedName.CreateDefinitionName(new QualifiedName(name), "app")));

        /// <summary>A writer of a new indicator; its terminal is the sink to wire.</summary>
        public static Terminal Indicator(Diagram diagram, NIType type, int index = -1) =>
            DataAccessor.Create(diagram, DataItem.Create(diagram.DfirRoot, "out" + diagram.DfirRoot.DataItems.Count, type, index, DataItemConnectorPaneConfiguration.Indicator), Direction.Input).Terminal;

        /// <summary>A reader of a new control; its terminal is the source to wire.</summary>
        public static Terminal Control(Diagram diagram, NIType type, int index = -1) =>
            DataAccessor.Create(diagram, DataItem.Create(diagram.DfirRoot, "in" + diagram.DfirRoot.DataItems.Count, type, index, DataItemConnectorPaneConfiguration.Control), Direction.Output).Terminal;

        public static void Run(IDfirTransformBase transform, DfirRoot root) =>
            DfirTransformRunner.ExecuteAsync(new[] { transform }, root, Token).GetAwaiter().GetResult();

        private sealed class TestTargetCompiler : TargetCompiler
        {
        }
    }

    /// <summary>Templates built in code, a fresh root per request.</summary>
    internal sealed class TestTemplates : ITemplateRepository
    {
        private readonly Dictionary<string, Func<DfirRoot>> _templates = new Dictionary<string, Func<DfirRoot>>();

        public TestTemplates Add(string name, Func<DfirRoot> build)
        {
            _templates[name] = build;
            return this;
        }

        public Task<DfirRoot> GetDfirRootAsync(QualifiedName templateName, Diagram callerDiagram, IReadOnlySymbolTable symbols, CompileCancellationToken cancellationToken) =>
            Task.FromResult(_templates.TryGetValue(templateName.Last, out var build) ? build() : null);
    }
}

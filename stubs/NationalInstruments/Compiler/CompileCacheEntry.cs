// Stand-in for the host framework's CompileCacheEntry: the result of compiling one item, as the
// compile cache keeps it (state, dependencies, the token of the built package).
using System.Collections.Generic;
using System.Linq;
using NationalInstruments.ExecutionFramework;

namespace NationalInstruments.Compiler
{
    public class CompileCacheEntry
    {
        public CompileCacheEntry(CompileState compileState, IEnumerable<CodeDependency> codeDependencies,
            IEnumerable<SignatureDependencyEntry> signatureDependencies, IEnumerable<RunnableExistenceDependencyEntry> runnableExistenceDependencies,
            IEnumerable<ExistenceDependency> existenceDependencies, BuiltPackageToken builtPackageToken, SemanticRevisionId semanticRevisionId)
        {
            CompileState = compileState;
            CodeDependencies = codeDependencies.ToList();
            SignatureDependencies = signatureDependencies.ToList();
            RunnableExistenceDependencies = runnableExistenceDependencies.ToList();
            ExistenceDependencies = existenceDependencies.ToList();
            BuiltPackageToken = builtPackageToken;
            SemanticRevisionId = semanticRevisionId;
        }

        public CompileState CompileState { get; }

        public IEnumerable<CodeDependency> CodeDependencies { get; }

        public IEnumerable<SignatureDependencyEntry> SignatureDependencies { get; }

        public IEnumerable<RunnableExistenceDependencyEntry> RunnableExistenceDependencies { get; }

        public IEnumerable<ExistenceDependency> ExistenceDependencies { get; }

        public BuiltPackageToken BuiltPackageToken { get; }

        public SemanticRevisionId SemanticRevisionId { get; }
    }
}

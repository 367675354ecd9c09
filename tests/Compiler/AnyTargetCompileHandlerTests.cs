using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Linking;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Compiler
{
    /// <summary>
    /// The handlers bound to every target ("AnyTarget"): licence definitions and roots that compile to nothing.
    /// </summary>
    public class AnyTargetCompileHandlerTests
    {
        [Fact]
        public async Task LicenseDefinitionRoot_GoesToTheLicenseHandler_AndGetsAValidLicensePackageAndANameOnlySignature()
        {
            using (var host = new CompositionHost(typeof(NativeVIDeployedPackage).Assembly))
            {
                var compiler = CreateCompiler(host);
                var root = CreateRoot(compiler, "Licence", DfirRootRuntimeType.LicenseDefinitionType);

                var info = await compiler.CompileAsync(root.SpecAndQName, root);

                var package = compiler.GetBuiltPackage(root.SpecAndQName);
                Assert.Equal("LicenseBuiltPackage", package.GetType().Name);
                Assert.True(package.IsPackageValid);
                Assert.Equal(package.Token, info.CompileCacheEntry.BuiltPackageToken);
                Assert.Equal(CompileState.Succeeded, info.CompileCacheEntry.CompileState);
                Assert.Equal("LicenseDefinitionCompileSignature", info.CompileSignature.GetType().Name);
                Assert.Equal(root.Name, info.CompileSignature.FunctionName);
                Assert.Empty(info.CompileSignature.Parameters);
                Assert.Equal(info.CompileSignature, compiler.PredictCompileSignature(root));
            }
        }

        [Fact]
        public async Task NonCompilingRoot_GoesToTheNonCompilingHandler_AndOtherKindsFindNoHandlerHere()
        {
            using (var host = new CompositionHost(typeof(NativeVIDeployedPackage).Assembly))
            {
                var compiler = CreateCompiler(host);
                var root = CreateRoot(compiler, "Nothing", DfirRootRuntimeType.NonCompilingType);
                root.InlineIntoCaller = true;

                var info = await compiler.CompileAsync(root.SpecAndQName, root);

                var package = compiler.GetBuiltPackage(root.SpecAndQName);
                Assert.Equal(typeof(EmptyBuiltPackage), package.GetType());
                Assert.Empty(package.GetDependencies());
                Assert.Equal(CompileState.BackEndCompiled, info.CompileCacheEntry.CompileState);
                var signature = info.CompileSignature;
                Assert.Equal(ThreadAffinity.NoAffinity, signature.ThreadAffinity);
                Assert.True(signature.ShouldAlwaysInline && signature.MayWantToInline);
                Assert.Equal(signature, compiler.PredictCompileSignature(root));

                var vi = CreateRoot(compiler, "VI", DfirRootRuntimeType.FunctionType);
                await Assert.ThrowsAsync<CompileException>(() => compiler.CompileAsync(vi.SpecAndQName, vi));
            }
        }

        private static TestCompiler CreateCompiler(ICompositionHost host) =>
            new TestCompiler(new Envoy(new Project(host), "AnyTarget").QueryService<ITargetCompileHandlerFactory>());

        private static DfirRoot CreateRoot(DelegatingTargetCompiler compiler, string name, DfirRootRuntimeType runtimeType)
        {
            var qualifiedName = ExtendedQualifiedName.CreateDefinitionName(new QualifiedName(name), "Component");
            var root = DfirRoot.Create(new SpecAndQName(compiler.CreateDefaultBuildSpec(qualifiedName, ReadOnlySymbolTable.Empty), qualifiedName));
            root.RuntimeType = runtimeType;
            return root;
        }

        /// <summary>The host's delegating compiler with no target rules of its own.</summary>
        private sealed class TestCompiler : DelegatingTargetCompiler
        {
            public TestCompiler(System.Collections.Generic.IEnumerable<ITargetCompileHandlerFactory> factories)
                : base(null, null, null, new QualifiedName("Target"), factories)
            {
            }
        }
    }
}

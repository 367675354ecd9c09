using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Composition;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.SourceModel.Envoys;
using NativeTargetExample;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Compiler
{
    /// <summary>Roots of other kinds than VIs, named by the "root" line of the start's VI files, through the compile command.</summary>
    public class CompileRootKindsTests : IDisposable
    {
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "j6-" + Guid.NewGuid().ToString("N"));
        private readonly PluginHost _host = new PluginHost(typeof(NativeTargetCompiler).Assembly);

        public CompileRootKindsTests()
        {
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            _host.Dispose();
            Directory.Delete(_folder, true);
        }

        private CompileResult Compile(string name, string text)
        {
            File.WriteAllText(Path.Combine(_folder, name), text);
            return CompileCommand.Compile(_host, ViFile.Read(Path.Combine(_folder, name))).Last();
        }

        [Fact]
        public void DynamicApiRoot_CompilesItsDiagramAsTheDynamicMethod_AndItsPackageNeedsWhatTheMethodCalls()
        {
            File.WriteAllText(Path.Combine(_folder, "Helper.vi"), "control x dbl 0\nindicator y dbl 1\nwire x y\n");

            var result = Compile("Api.vi", "root DynamicApiType\ncontrol a dbl 0\nindicator b dbl 1\ncall h Helper.vi\nwire a h.x\nwire h.y b\n");

            Assert.Equal("DynamicApiCompileHandler", result.Handler);
            Assert.Equal(CompileState.Built, result.State);
            Assert.Equal(typeof(EmptyBuiltPackage), result.Package.GetType());
            Assert.Equal(new[] { "Application::Helper.gvi", "Application::Helper.gvi" }, result.Package.GetDependencies().Select(d => ((SpecAndQName)d).RuntimeName));
            Assert.Equal("DynamicApiCompileSignature", result.Signature.GetType().Name);
            Assert.Equal(result.Signature, _host.Compiler.PredictCompileSignature(result.Root));
            var method = _host.Compiler.GetBuiltPackage(DynamicApiHelper.CreateDynamicMethodSpecAndQNameFromApiSpecAndQName(result.Root.SpecAndQName));
            Assert.IsType<NativeVIBuiltPackage>(method);
        }

        /// <summary>The API's handler compiles its method as a VI: a node the target rejects there fails the method's compile.</summary>
        [Fact]
        public void DynamicApiRoot_WhoseMethodHasANodeTheTargetRejects_ShowsTheMethodsFailedCompile()
        {
            File.WriteAllText(Path.Combine(_folder, "Api.vi"), "root DynamicApiType\nprim timer LoopTimer MilliSeconds Bits32\n");

            var results = CompileCommand.Compile(_host, ViFile.Read(Path.Combine(_folder, "Api.vi")));

            var method = results.First();
            Assert.Equal(DynamicApiHelper.CreateDynamicMethodSpecAndQNameFromApiSpecAndQName(results.Last().Root.SpecAndQName), method.Root.SpecAndQName);
            Assert.Equal(CompileState.CompileFailed, method.State);
            Assert.Contains(method.Messages, m => m.Contains("TargetRestrictionErrors:UnsupportedNode"));
            Assert.False(method.Succeeded);
        }

        [Fact]
        public void LicenceRoot_GetsAValidLicencePackage_ThatIsNotValidWhenReadBackFromASerializedCache()
        {
            var result = Compile("Licence.vi", "root LicenseDefinitionType\n");
            var again = _host.Compiler.GetCompileInformationAsync(result.Root.SpecAndQName, null, null, null).GetAwaiter().GetResult();

            Assert.Equal("LicenseDefinitionCompileHandler", result.Handler);
            Assert.Equal(CompileState.Succeeded, result.State);
            Assert.Equal("LicenseDefinitionCompileSignature", result.Signature.GetType().Name);
            Assert.Equal(result.Root.Name, result.Signature.FunctionName);
            Assert.Equal(result.Signature, _host.Compiler.PredictCompileSignature(result.Root));
            Assert.Equal("LicenseBuiltPackage", result.Package.GetType().Name);
            Assert.True(result.Package.IsPackageValid);
            Assert.Equal(result.Package.Token, again.CompileCacheEntry.BuiltPackageToken);
            Assert.True(_host.Compiler.GetBuiltPackage(again.CompileCacheEntry.BuiltPackageToken).IsPackageValid);
            var stored = CompileRootKinds.ReadBackFromSerializedCache(result.Package);
            Assert.Equal("LicenseBuiltPackage", stored.GetType().Name);
            Assert.False(stored.IsPackageValid);
        }

        /// <summary>A root that compiles to nothing: an empty package, no code, and a signature that follows its inlining.</summary>
        [Fact]
        public void NonCompilingRoot_GetsAnEmptyPackage_AndNoCode()
        {
            var result = Compile("Nothing.vi", "root NonCompilingType\ncontrol a dbl 0\n");

            Assert.Equal("NonCompilingCompileHandler", result.Handler);
            Assert.Equal(CompileState.BackEndCompiled, result.State);
            Assert.Equal(typeof(EmptyBuiltPackage), result.Package.GetType());
            Assert.Equal(ThreadAffinity.NoAffinity, result.Signature.ThreadAffinity);
            Assert.Null(result.SerializedDfir);
            Assert.Equal(result.Signature, _host.Compiler.PredictCompileSignature(result.Root));
            Assert.False(result.Signature.ShouldAlwaysInline || result.Signature.MayWantToInline);

            result.Root.InlineIntoCaller = true;
            var inlined = _host.Compiler.PredictCompileSignature(result.Root);
            Assert.True(inlined.ShouldAlwaysInline && inlined.MayWantToInline);
        }

        [Fact]
        public void EachKindHasOneHandler_AndOnlyTheLicenceAndNonCompilingHandlersServeEveryTarget()
        {
            var kinds = new[] { DfirRootRuntimeType.FunctionType, DfirRootRuntimeType.TypeType, DfirRootRuntimeType.DynamicApiType, DfirRootRuntimeType.LicenseDefinitionType, DfirRootRuntimeType.NonCompilingType };
            var anyTarget = new Envoy(_host.Project, TargetServices.AnyTargetKeyword)
                .QueryService<ITargetCompileHandlerFactory>().Select(f => f.Create(_host.Compiler, null).GetType().Name);

            Assert.Equal(new[] { "NativeVICompileHandler", "NativeTypeCompileHandler", "DynamicApiCompileHandler", "LicenseDefinitionCompileHandler", "NonCompilingCompileHandler" },
                kinds.Select(kind => _host.Compiler.TargetCompileHandlers.Where(h => h.CanHandleThis(kind)).Single().GetType().Name));
            Assert.Equal(new[] { "LicenseDefinitionCompileHandler", "NonCompilingCompileHandler" }, anyTarget.OrderBy(n => n));
        }

        [Fact]
        public async Task LicenceRoot_ErrorCacheEntry_StillGivesASucceededEntryWithAValidLicencePackage()
        {
            var name = ExtendedQualifiedName.CreateDefinitionName(new QualifiedName("L.gvi"), ViFile.ComponentName);
            var root = DfirRoot.Create(new SpecAndQName(_host.Compiler.CreateDefaultBuildSpec(name, ReadOnlySymbolTable.Empty), name));
            root.RuntimeType = DfirRootRuntimeType.LicenseDefinitionType;

            var entry = await _host.Compiler.GetHandler(root.RuntimeType).CreateErrorCacheEntryAsync(root, new CompileCancellationToken(), new ProgressToken(), new CompileThreadState(), false);

            Assert.Equal(CompileState.Succeeded, entry.CompileState);
            var package = _host.Compiler.GetBuiltPackage(entry.BuiltPackageToken);
            Assert.Equal("LicenseBuiltPackage", package.GetType().Name);
            Assert.True(package.IsPackageValid);
        }
    }
}

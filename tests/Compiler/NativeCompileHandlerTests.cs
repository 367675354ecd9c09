using System;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;
using NationalInstruments.MocCommon.Components.Compiler;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Compiler
{
    /// <summary>
    /// The native target's compiler, as the target envoy's compiler services make it, compiles a built component's
    /// roots (the component on disk and an entry point of it). The other kinds of root are compiled through the start in
    /// CompileVITests, CompileClassTests, CompileRootKindsTests and BuildComponentCommandTests.
    /// </summary>
    public sealed class NativeCompileHandlerTests : IDisposable
    {
        /// <summary>
        /// Composed from the native compiler's assembly and disposed after the target's services
        /// are detached.
        /// </summary>
        private readonly CompositionHost _host = new CompositionHost(typeof(NativeTargetCompiler).Assembly);
        private readonly Envoy _target;
        private readonly NativeTargetCompiler _compiler;

        public NativeCompileHandlerTests()
        {
            _target = new Envoy(new Project(_host), "InProcessNativeDesktopTarget") { Name = "Desktop" };
            // The target envoy offers exactly one ITargetCompilerServices, and its compiler is the
            // native one.
            _compiler = (NativeTargetCompiler)_target.QueryService<ITargetCompilerServices>().Single().Compiler;
        }

        public void Dispose()
        {
            _target.DetachServices();
            _host.Dispose();
        }

        [Fact]
        public async Task BuiltComponentRoots_EntryPointTakesItsAttributeSignature_InterfacePointsAtTheComponentOnDisk()
        {
            var component = Root("Lib.gll", DfirRootRuntimeType.BuiltGComponentType);
            // The attribute's file name becomes the built package's only relative path.
            GllInterfaceCompileHelper.SetBuiltComponentFunctionAttribute(component, new BuiltComponentFunctionAttribute("Lib.gll"));
            var entryPoint = Root("Entry", DfirModelTypes.BuiltGComponentEntryPointType);
            // The entry point's signature is made up front and attached with the component's name.
            // CompileAsync hands back this same instance.
            var entrySignature = ExportedFunctionCompileHelper.GenerateCompileSignature(entryPoint, 3, new Version(1, 0), true);
            ExportedFunctionCompileHelper.SetBuiltComponentEntryPointFunctionAttribute(entryPoint, new BuiltComponentEntryPointFunctionAttribute(component.SpecAndQName, entrySignature));

            // Compiled in this order so that the entry point's package can list the component as
            // its dependency.
            var componentInfo = await _compiler.CompileAsync(component.SpecAndQName, component);
            var entryInfo = await _compiler.CompileAsync(entryPoint.SpecAndQName, entryPoint);

            var componentPackage = Assert.IsType<NativeComponentBuiltPackage>(_compiler.GetBuiltPackage(component.SpecAndQName));
            Assert.Equal(new[] { "Lib.gll" }, componentPackage.RelativePathsForFiles);
            Assert.IsType<NativeCompileSignature>(componentInfo.CompileSignature);
            Assert.Same(entrySignature, entryInfo.CompileSignature);
            Assert.Equal(new[] { component.SpecAndQName }, _compiler.GetBuiltPackage(entryPoint.SpecAndQName).GetDependencies());
            // Prediction does not reproduce the signature taken from the attribute.
            Assert.NotEqual(entrySignature, _compiler.PredictCompileSignature(entryPoint));
        }

        private DfirRoot Root(string name, DfirRootRuntimeType runtimeType)
        {
            var qualifiedName = ExtendedQualifiedName.CreateDefinitionName(new QualifiedName(name), "Lib");
            var root = DfirRoot.Create(new SpecAndQName(_compiler.CreateDefaultBuildSpec(qualifiedName, ReadOnlySymbolTable.Empty), qualifiedName));
            root.RuntimeType = runtimeType;
            // Registered by name, so the compiler finds this root whatever build spec it asks
            // with.
            _host.GetSharedExportedValue<SourceDfirRepository>().AddSource(qualifiedName, spec => root);
            return root;
        }
    }
}

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.Dfir.Component;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Linking;
using NationalInstruments.MocCommon.Components.Compiler;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Compiler
{
    /// <summary>
    /// The native target's compiler, as the target envoy's compiler services make it, routes each kind of root to
    /// its handler, which gives the package and signature of its kind.
    /// </summary>
    public sealed class NativeCompileHandlerTests : IDisposable
    {
        private readonly CompositionHost _host = new CompositionHost(typeof(NativeTargetCompiler).Assembly);
        private readonly Envoy _target;
        private readonly NativeTargetCompiler _compiler;

        public NativeCompileHandlerTests()
        {
            _target = new Envoy(new Project(_host), "InProcessNativeDesktopTarget") { Name = "Desktop" };
            _compiler = (NativeTargetCompiler)_target.QueryService<ITargetCompilerServices>().Single().Compiler;
        }

        public void Dispose()
        {
            _target.DetachServices();
            _host.Dispose();
        }

        [Fact]
        public async Task FunctionRoot_CompilesToAVIPackage_WithTheConnectorPaneInTheSignature()
        {
            var vi = Root("Copy.gvi", DfirRootRuntimeType.FunctionType);
            var input = DataAccessor.Create(vi.BlockDiagram, DataItem.Create(vi, "in", PFTypes.Int32, 0, DataItemConnectorPaneConfiguration.Control), Direction.Output);
            var output = DataAccessor.Create(vi.BlockDiagram, DataItem.Create(vi, "out", PFTypes.Int32, 1, DataItemConnectorPaneConfiguration.Indicator), Direction.Input);
            WiringHelpers.WireTogether(input.Terminal, output.Terminal);

            var info = await _compiler.CompileAsync(vi.SpecAndQName, vi);

            Assert.IsType<NativeVIBuiltPackage>(_compiler.GetBuiltPackage(vi.SpecAndQName));
            var signature = Assert.IsType<NativeCompileSignature>(info.CompileSignature);
            Assert.Equal(new[] { "in", "out" }, signature.GetNativeParameterNames());
            Assert.Equal(new[] { PFTypes.Int32, PFTypes.Int32 }, signature.Parameters.Select(p => p.ParameterType));
            Assert.Equal(CompileState.Compiled, info.CompileCacheEntry.CompileState);
        }

        [Fact]
        public async Task TypeRoots_TypedefGivesAnEmptyPackage_ClassGivesItsRuntimeNameInTheSignature()
        {
            var typedefRoot = Root("Point.ctl", DfirRootRuntimeType.TypeType);
            var typedef = PFTypes.Factory.DefineCluster().DefineField(PFTypes.Int32, "x").CreateType().MakeTypedef("Point.ctl", "Lib");
            TypeDefinitionHelper.SetTypeDefinition(typedefRoot, typedef, null, null, null);
            var classRoot = Root("Shape.gcls", DfirRootRuntimeType.TypeType);
            var gobject = PFTypes.Factory.DefineClass("GObject").CreateType();
            var shape = new NIClassBuilder("Shape.gcls", false) { ComponentName = "Lib", BaseType = gobject }.DefineField(PFTypes.Double, "area").CreateType();
            TypeDefinitionHelper.SetTypeDefinition(classRoot, shape, null, null, null);

            var typedefInfo = await _compiler.CompileAsync(typedefRoot.SpecAndQName, typedefRoot);
            var classInfo = await _compiler.CompileAsync(classRoot.SpecAndQName, classRoot);

            Assert.Equal(typeof(EmptyBuiltPackage), _compiler.GetBuiltPackage(typedefRoot.SpecAndQName).GetType());
            Assert.Equal(typedef, Assert.IsType<NativeTypeCompileSignature>(typedefInfo.CompileSignature).SignatureType);
            Assert.IsType<NativeTypeBuiltPackage>(_compiler.GetBuiltPackage(classRoot.SpecAndQName));
            var mapping = new ClassRuntimeNameMapping();
            Assert.IsType<NativeTypeCompileSignature>(classInfo.CompileSignature).SignatureClassRuntimeNameMapping.CopyMappingsTo(mapping);
            Assert.Equal("Lib::Shape.gcls", mapping[shape]);
        }

        [Fact]
        public async Task DynamicApiRoot_CompilesItsDynamicMethod_AndGivesAnEmptyPackageWithANameOnlySignature()
        {
            var api = Root("Draw", DfirRootRuntimeType.DynamicApiType);
            var method = DfirRoot.Create(DynamicApiHelper.CreateDynamicMethodSpecAndQNameFromApiSpecAndQName(api.SpecAndQName));
            method.RuntimeType = DfirRootRuntimeType.NonCompilingType;
            _host.GetSharedExportedValue<SourceDfirRepository>().AddSource(method.Name, spec => method);

            var info = await _compiler.CompileAsync(api.SpecAndQName, api);

            Assert.Equal(typeof(EmptyBuiltPackage), _compiler.GetBuiltPackage(api.SpecAndQName).GetType());
            Assert.NotNull(_compiler.GetBuiltPackage(method.SpecAndQName));
            Assert.Equal("DynamicApiCompileSignature", info.CompileSignature.GetType().Name);
            Assert.Equal(info.CompileSignature, _compiler.PredictCompileSignature(api));
        }

        [Fact]
        public async Task BuiltComponentRoots_EntryPointTakesItsAttributeSignature_InterfacePointsAtTheComponentOnDisk()
        {
            var component = Root("Lib.gll", DfirRootRuntimeType.BuiltGComponentType);
            GllInterfaceCompileHelper.SetBuiltComponentFunctionAttribute(component, new BuiltComponentFunctionAttribute("Lib.gll"));
            var entryPoint = Root("Entry", DfirModelTypes.BuiltGComponentEntryPointType);
            var entrySignature = ExportedFunctionCompileHelper.GenerateCompileSignature(entryPoint, 3, new Version(1, 0), true);
            ExportedFunctionCompileHelper.SetBuiltComponentEntryPointFunctionAttribute(entryPoint, new BuiltComponentEntryPointFunctionAttribute(component.SpecAndQName, entrySignature));

            var componentInfo = await _compiler.CompileAsync(component.SpecAndQName, component);
            var entryInfo = await _compiler.CompileAsync(entryPoint.SpecAndQName, entryPoint);

            var componentPackage = Assert.IsType<NativeComponentBuiltPackage>(_compiler.GetBuiltPackage(component.SpecAndQName));
            Assert.Equal(new[] { "Lib.gll" }, componentPackage.RelativePathsForFiles);
            Assert.IsType<NativeCompileSignature>(componentInfo.CompileSignature);
            Assert.Same(entrySignature, entryInfo.CompileSignature);
            Assert.Equal(new[] { component.SpecAndQName }, _compiler.GetBuiltPackage(entryPoint.SpecAndQName).GetDependencies());
            Assert.NotEqual(entrySignature, _compiler.PredictCompileSignature(entryPoint));
        }

        [Fact]
        public async Task ApplicationAndGllRoots_AreRefusedWithoutLicences_AndBuildNothing()
        {
            var application = Root("App", DfirRootRuntimeType.ApplicationComponentType);
            var gll = Root("Lib", DfirRootRuntimeType.GllType);
            foreach (var root in new[] { application, gll })
            {
                root.SetComponentRoot(new ComponentRoot(root.Name.Name.Last, Enumerable.Empty<ComponentMember>()) { OutputFolderPath = Path.GetTempPath() });
            }

            var applicationInfo = await _compiler.CompileAsync(application.SpecAndQName, application);
            var gllInfo = await _compiler.CompileAsync(gll.SpecAndQName, gll);

            Assert.Null(applicationInfo.CompileSignature);
            Assert.Null(gllInfo.CompileSignature);
            Assert.Null(_compiler.GetBuiltPackage(application.SpecAndQName));
            Assert.Equal(new[] { ComponentModelOfComputationUserMessage.MissingAppBuilderLicense }, application.GetDfirMessages().Select(m => m.Descriptor));
            Assert.Equal(new[] { ComponentModelOfComputationUserMessage.MissingAppBuilderLicense, ComponentModelOfComputationUserMessage.MissingGllEarlyAccessLicense },
                gll.GetDfirMessages().Select(m => m.Descriptor));
        }

        [Fact]
        public async Task LicenseDefinitionRoot_GetsAValidLicensePackage_AndANameOnlySignature()
        {
            var licence = Root("Licence", DfirRootRuntimeType.LicenseDefinitionType);

            var info = await _compiler.CompileAsync(licence.SpecAndQName, licence);

            var package = _compiler.GetBuiltPackage(licence.SpecAndQName);
            Assert.Equal("LicenseBuiltPackage", package.GetType().Name);
            Assert.True(package.IsPackageValid);
            Assert.Equal(package.Token, info.CompileCacheEntry.BuiltPackageToken);
            Assert.Equal(CompileState.Succeeded, info.CompileCacheEntry.CompileState);
            Assert.Equal("LicenseDefinitionCompileSignature", info.CompileSignature.GetType().Name);
            Assert.Equal(licence.Name, info.CompileSignature.FunctionName);
            Assert.Equal(info.CompileSignature, _compiler.PredictCompileSignature(licence));
        }

        [Fact]
        public async Task NonCompilingRoot_GetsAnEmptyPackage_AndASignatureOfItsInlining()
        {
            var root = Root("Nothing", DfirRootRuntimeType.NonCompilingType);
            root.InlineIntoCaller = true;

            var info = await _compiler.CompileAsync(root.SpecAndQName, root);

            Assert.Equal(typeof(EmptyBuiltPackage), _compiler.GetBuiltPackage(root.SpecAndQName).GetType());
            Assert.Equal(CompileState.BackEndCompiled, info.CompileCacheEntry.CompileState);
            Assert.Equal(ThreadAffinity.NoAffinity, info.CompileSignature.ThreadAffinity);
            Assert.True(info.CompileSignature.ShouldAlwaysInline && info.CompileSignature.MayWantToInline);
            Assert.Equal(info.CompileSignature, _compiler.PredictCompileSignature(root));
        }

        private DfirRoot Root(string name, DfirRootRuntimeType runtimeType)
        {
            var qualifiedName = ExtendedQualifiedName.CreateDefinitionName(new QualifiedName(name), "Lib");
            var root = DfirRoot.Create(new SpecAndQName(_compiler.CreateDefaultBuildSpec(qualifiedName, ReadOnlySymbolTable.Empty), qualifiedName));
            root.RuntimeType = runtimeType;
            _host.GetSharedExportedValue<SourceDfirRepository>().AddSource(qualifiedName, spec => root);
            return root;
        }
    }
}

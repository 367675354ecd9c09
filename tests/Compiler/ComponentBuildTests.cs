using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.ComponentEditor.Compiler;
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
    /// Building applications and GLLs behind the licence checks: the parts the application and GLL handlers run once licensed, called
    /// directly (the handlers themselves refuse here, see BuildComponentCommandTests).
    /// </summary>
    public sealed class ComponentBuildTests : IDisposable
    {
        private readonly CompositionHost _host = new CompositionHost(typeof(NativeTargetCompiler).Assembly);
        private readonly Envoy _target;
        private readonly NativeTargetCompiler _compiler;
        private readonly string _folder = Path.Combine(Path.GetTempPath(), "j4-" + Guid.NewGuid().ToString("N"));

        public ComponentBuildTests()
        {
            _target = new Envoy(new Project(_host), "InProcessNativeDesktopTarget") { Name = "Desktop" };
            _compiler = (NativeTargetCompiler)_target.QueryService<ITargetCompilerServices>().Single().Compiler;
            Directory.CreateDirectory(_folder);
        }

        public void Dispose()
        {
            _target.DetachServices();
            _host.Dispose();
            Directory.Delete(_folder, true);
        }

        [Fact]
        public async Task Application_BuildsTheExecutableDataIconVersionAndIni()
        {
            Vi("Copy.gvi");
            Class("Shape.gcls");
            var application = Component("App", DfirRootRuntimeType.ApplicationComponentType, Member("Copy.gvi", true, false), Member("Shape.gcls", false, false));
            var component = application.GetComponentRoot();
            component.FileVersionInformation = new FileVersionInformation { FileVersion = new Version(2, 1, 0, 7), CompanyName = "Acme", ProductName = "Copier" };
            component.IconFilePath = WriteIcon();
            component.ConfigurationEntries["App"] = new Dictionary<string, string> { { "server.tcp.enabled", "True" } };

            var info = await Handler((root, result) => new PEApplicationFileBuilder(root, result, _host)).BackEndCompileAsyncCore(
                application.SpecAndQName, application, new CompileCancellationToken(), new ProgressToken(), new CompileThreadState());

            Assert.NotNull(info.Item2);
            Assert.Equal(new[] { "App.exe" }, Assert.IsType<NativeComponentBuiltPackage>(_compiler.GetBuiltPackage(application.SpecAndQName)).RelativePathsForFiles);
            Assert.Equal("[App]\nserver.tcp.enabled=True\n", File.ReadAllText(Path.Combine(_folder, "App.ini")).Replace("\r", string.Empty));
            var resources = ReadResources(Path.Combine(_folder, "App.exe"));

            // The icon group: two entries (a 16x16 32-bit BMP, a 32x32 RGBA PNG) pointing at icon resources 1 and 2.
            var group = resources[ResourceEditor.ResourceType.RTGroupIcon][1];
            Assert.Equal(new byte[] { 0, 0, 1, 0, 2, 0 }, group.Take(6));
            Assert.Equal(new byte[] { 16, 16, 0, 0, 1, 0, 32, 0, 60, 0, 0, 0, 1, 0 }, group.Skip(6).Take(14));
            Assert.Equal(new byte[] { 32, 32, 0, 0, 1, 0, 32, 0, 33, 0, 0, 0, 2, 0 }, group.Skip(20).Take(14));
            Assert.Equal(new[] { 60, 33 }, resources[ResourceEditor.ResourceType.RT_ICON].OrderBy(r => r.Key).Select(r => r.Value.Length));

            // The version resource: the fixed part carries the version and the application file type; the string part
            // the non-empty strings.
            var version = resources[ResourceEditor.ResourceType.RT_VERSION][1];
            int fixedPart = IndexOf(version, BitConverter.GetBytes(0xFEEF04BDu));
            Assert.Equal((2u << 16) | 1u, BitConverter.ToUInt32(version, fixedPart + 8));
            Assert.Equal(7u, BitConverter.ToUInt32(version, fixedPart + 12));
            Assert.Equal(1u, BitConverter.ToUInt32(version, fixedPart + 36));
            var text = Encoding.Unicode.GetString(version);
            Assert.Contains("CompanyName\0\0Acme\0", text);
            Assert.Contains("ProductName\0Copier\0", text);
            Assert.Contains("FileVersion\0\0" + "2.1.0.7\0", text);
            Assert.DoesNotContain("Comments", text);

            // The executable data: the engine's LEIF names the compiled VI and class, the top-level VI, and the build spec.
            var leif = new BinaryReader(new MemoryStream(resources[ResourceEditor.ResourceType.RT_RCDATA][1]), Encoding.UTF8);
            Assert.Equal("LEIF", leif.ReadString());
            Assert.StartsWith("{", leif.ReadString());
            Assert.Equal(new[] { "App::Copy.gvi" }, ReadObjects(leif));
            Assert.Equal(new[] { "App::Shape.gcls" }, ReadObjects(leif));
        }

        [Fact]
        public async Task MembersThatFailToCompile_GetTheMemberError_AndNothingIsBuilt()
        {
            Vi("Broken.gvi").SetDfirMessage(new DfirMessage(MessageSeverity.Error, "test", ComponentModelOfComputationUserMessage.MissingAppBuilderLicense));
            var application = Component("App", DfirRootRuntimeType.ApplicationComponentType, Member("Broken.gvi", true, false));

            var info = await Handler((root, result) => new PEApplicationFileBuilder(root, result, _host)).BackEndCompileAsyncCore(
                application.SpecAndQName, application, new CompileCancellationToken(), new ProgressToken(), new CompileThreadState());

            Assert.Null(info.Item2);
            var member = application.GetComponentRoot().Members.Single();
            Assert.Equal(new[] { ComponentModelOfComputationUserMessage.MemberFailedToCompile }, member.GetDfirMessages().Select(m => m.Descriptor));
            Assert.Empty(Directory.GetFiles(_folder));
        }

        [Fact]
        public async Task Gll_BuildsTheExportsExecutableData_AndCopiesTheSharedLibrariesItCalls()
        {
            var add = Vi("Add.gvi");
            var addInfo = await _compiler.CompileAsync(add.SpecAndQName, add);
            string library = Path.Combine(_folder, "libmath.so");
            File.WriteAllText(library, "library");
            var libraryName = ExtendedQualifiedName.CreateDefinitionName(new QualifiedName("libmath.so"), "App");
            var libraryPackage = new SharedLibraryBuiltPackage(new SpecAndQName(add.BuildSpec, libraryName), _compiler.TargetName, 1, library, true);
            var gll = Component("Lib", DfirRootRuntimeType.GllType, Member("Add.gvi", false, true));
            var result = new ComponentBuildResult(
                new Dictionary<ExtendedQualifiedName, CompileInformation> { { add.Name, addInfo } },
                new IBuiltPackage[] { libraryPackage, _compiler.GetBuiltPackage(add.SpecAndQName) },
                Enumerable.Empty<ExtendedQualifiedName>(),
                new[] { add.Name },
                new[] { (SpecAndQName)libraryPackage.RuntimeEntityIdentity });
            string output = Path.Combine(_folder, "out");

            await new PEGllFileBuilder(gll, result, _host).BuildAsync(output, new CompileCancellationToken());

            Assert.Equal("library", File.ReadAllText(Path.Combine(output, "libmath.so")));
            var resources = ReadResources(Path.Combine(output, "Lib.gll"));
            var version = resources[ResourceEditor.ResourceType.RT_VERSION][1];
            Assert.Equal(2u, BitConverter.ToUInt32(version, IndexOf(version, BitConverter.GetBytes(0xFEEF04BDu)) + 36));
            Assert.False(resources.ContainsKey(ResourceEditor.ResourceType.RTGroupIcon));
            var leif = new BinaryReader(new MemoryStream(resources[ResourceEditor.ResourceType.RT_RCDATA][1]), Encoding.UTF8);
            leif.ReadString();
            leif.ReadString();
            Assert.Equal(new[] { "App::Add.gvi" }, ReadObjects(leif));
            Assert.Empty(ReadObjects(leif));
            Assert.Equal(new[] { "libmath.so" }, ReadNames(leif));
            Assert.Equal(new[] { "libmath.so" }, ReadNames(leif));
            Assert.Empty(ReadNames(leif));
            Assert.Equal(new[] { "App::Add.gvi" }, ReadNames(leif));
        }

        [Fact]
        public async Task GllMemberChecks_RejectAnExportedClassAndAnAlwaysInlinedVI()
        {
            var roots = new[] { Vi("Add.gvi"), Vi("Inline.gvi"), Class("Shape.gcls") };
            roots[1].InlineIntoCaller = true;
            var information = new Dictionary<ExtendedQualifiedName, CompileInformation>();
            foreach (var root in roots)
            {
                information[root.Name] = await _compiler.CompileAsync(root.SpecAndQName, root);
            }
            var gll = Component("Lib", DfirRootRuntimeType.GllType, roots.Select(root => Member(root.Name.Name.Last, false, true)).ToArray());
            var result = new ComponentBuildResult(information, Enumerable.Empty<IBuiltPackage>(), Enumerable.Empty<ExtendedQualifiedName>(), information.Keys, Enumerable.Empty<SpecAndQName>());
            var handler = new GllCompileHandler(_compiler, new InlineScheduledActivityManager(), _host, new OwningComponentInformationRetriever(null));

            typeof(GllCompileHandler).GetMethod("SemanticallyAnalyzeMemberBuildResults", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(handler, new object[] { gll, result });

            var messages = gll.GetComponentRoot().Members.Select(member => member.GetDfirMessages().Select(m => m.Descriptor).ToArray()).ToArray();
            Assert.Empty(messages[0]);
            Assert.Equal(new[] { ComponentModelOfComputationUserMessage.MemberFunctionCannotBeExported }, messages[1]);
            Assert.Equal(new[] { ComponentModelOfComputationUserMessage.GLLCannotExportClass }, messages[2]);
        }

        [Fact]
        public async Task DirectoryCopyFileBuilders_CopyTheFolderWithOrWithoutItsSubfolders()
        {
            string source = Path.Combine(_folder, "deps");
            Directory.CreateDirectory(Path.Combine(source, "sub"));
            File.WriteAllText(Path.Combine(source, "a.txt"), "a");
            File.WriteAllText(Path.Combine(source, "sub", "b.txt"), "b");

            var flat = DirectoryCopyFileBuilderFactory.CreateFileBuildersNonRecursive(source + Path.DirectorySeparatorChar, "flat").ToList();
            var deep = DirectoryCopyFileBuilderFactory.CreateFileBuildersRecursive(source, "deep").ToList();
            foreach (var builder in flat.Concat(deep))
            {
                await builder.BuildAsync(Path.Combine(_folder, "out"), new CompileCancellationToken());
            }

            Assert.Equal(new[] { Path.Combine("flat", "a.txt") }, flat.Select(b => b.OutputRelativeFilePath));
            Assert.Equal(new[] { Path.Combine("deep", "a.txt"), Path.Combine("deep", "sub", "b.txt") }, deep.Select(b => b.OutputRelativeFilePath).OrderBy(p => p));
            Assert.Equal("b", File.ReadAllText(Path.Combine(_folder, "out", "deep", "sub", "b.txt")));
        }

        private static List<string> ReadNames(BinaryReader reader) =>
            Enumerable.Range(0, reader.ReadInt32()).Select(i => reader.ReadString()).ToList();

        private static List<string> ReadObjects(BinaryReader reader)
        {
            var names = new List<string>();
            for (int count = reader.ReadInt32(); count > 0; count--)
            {
                names.Add(reader.ReadString());
                reader.ReadBytes(reader.ReadInt32());
            }
            return names;
        }

        private static Dictionary<ResourceEditor.ResourceType, Dictionary<int, byte[]>> ReadResources(string path)
        {
            var resources = new Dictionary<ResourceEditor.ResourceType, Dictionary<int, byte[]>>();
            using (var reader = new BinaryReader(File.OpenRead(path)))
            {
                while (reader.BaseStream.Position < reader.BaseStream.Length)
                {
                    var type = (ResourceEditor.ResourceType)reader.ReadInt32();
                    int id = reader.ReadInt32();
                    reader.ReadInt32();
                    if (!resources.ContainsKey(type))
                    {
                        resources[type] = new Dictionary<int, byte[]>();
                    }
                    resources[type][id] = reader.ReadBytes(reader.ReadInt32());
                }
            }
            return resources;
        }

        private static int IndexOf(byte[] data, byte[] pattern) =>
            Enumerable.Range(0, data.Length - pattern.Length).First(i => data.Skip(i).Take(pattern.Length).SequenceEqual(pattern));

        /// <summary>Writes an .ico of two images: a 16x16 32-bit BMP frame and a 32x32 RGBA PNG frame.</summary>
        private string WriteIcon()
        {
            var bmp = new byte[60];
            BitConverter.GetBytes(40).CopyTo(bmp, 0);
            BitConverter.GetBytes(16).CopyTo(bmp, 4);
            BitConverter.GetBytes(32).CopyTo(bmp, 8);
            BitConverter.GetBytes((ushort)1).CopyTo(bmp, 12);
            BitConverter.GetBytes((ushort)32).CopyTo(bmp, 14);
            var png = new byte[33];
            new byte[] { 137, 80, 78, 71, 13, 10, 26, 10, 0, 0, 0, 13, (byte)'I', (byte)'H', (byte)'D', (byte)'R', 0, 0, 0, 32, 0, 0, 0, 32, 8, 6 }.CopyTo(png, 0);
            var ico = new List<byte> { 0, 0, 1, 0, 2, 0 };
            ico.AddRange(new byte[] { 16, 16, 0, 0, 1, 0, 32, 0 }.Concat(BitConverter.GetBytes(bmp.Length)).Concat(BitConverter.GetBytes(38)));
            ico.AddRange(new byte[] { 0, 0, 0, 0, 1, 0, 0, 0 }.Concat(BitConverter.GetBytes(png.Length)).Concat(BitConverter.GetBytes(38 + bmp.Length)));
            ico.AddRange(bmp);
            ico.AddRange(png);
            var path = Path.Combine(_folder, "App.ico");
            File.WriteAllBytes(path, ico.ToArray());
            return path;
        }

        private DfirRoot Vi(string name)
        {
            var vi = Root(name, DfirRootRuntimeType.FunctionType);
            var input = DataAccessor.Create(vi.BlockDiagram, DataItem.Create(vi, "in", PFTypes.Int32, 0, DataItemConnectorPaneConfiguration.Control), Direction.Output);
            var output = DataAccessor.Create(vi.BlockDiagram, DataItem.Create(vi, "out", PFTypes.Int32, 1, DataItemConnectorPaneConfiguration.Indicator), Direction.Input);
            WiringHelpers.WireTogether(input.Terminal, output.Terminal);
            return vi;
        }

        private DfirRoot Class(string name)
        {
            var root = Root(name, DfirRootRuntimeType.TypeType);
            var gobject = PFTypes.Factory.DefineClass("GObject").CreateType();
            var type = new NIClassBuilder(name, false) { ComponentName = "App", BaseType = gobject }.DefineField(PFTypes.Double, "area").CreateType();
            TypeDefinitionHelper.SetTypeDefinition(root, type, null, null, null);
            return root;
        }

        private DfirRoot Component(string name, DfirRootRuntimeType runtimeType, params ComponentMember[] members)
        {
            var root = Root(name, runtimeType);
            root.SetComponentRoot(new ComponentRoot(name, members) { OutputFolderPath = _folder });
            return root;
        }

        private static ComponentMember Member(string name, bool topLevel, bool exported) =>
            new ComponentMember(ExtendedQualifiedName.CreateDefinitionName(new QualifiedName(name), "App"), topLevel, exported);

        private DfirRoot Root(string name, DfirRootRuntimeType runtimeType)
        {
            var qualifiedName = ExtendedQualifiedName.CreateDefinitionName(new QualifiedName(name), "App");
            var root = DfirRoot.Create(new SpecAndQName(_compiler.CreateDefaultBuildSpec(qualifiedName, ReadOnlySymbolTable.Empty), qualifiedName));
            root.RuntimeType = runtimeType;
            _host.GetSharedExportedValue<SourceDfirRepository>().AddSource(qualifiedName, spec => root);
            return root;
        }

        private ComponentHandler Handler(Func<DfirRoot, ComponentBuildResult, IFileBuilder> fileBuilder) =>
            new ComponentHandler(_compiler, _host, fileBuilder);

        /// <summary>The component handlers' common part with the given file builder, as the licensed handlers run it.</summary>
        private sealed class ComponentHandler : NativeComponentCompileHandler
        {
            private readonly Func<DfirRoot, ComponentBuildResult, IFileBuilder> _fileBuilder;

            public ComponentHandler(NativeTargetCompiler compiler, ICompositionHost host, Func<DfirRoot, ComponentBuildResult, IFileBuilder> fileBuilder)
                : base(compiler, new InlineScheduledActivityManager(), host, new OwningComponentInformationRetriever(null))
            {
                _fileBuilder = fileBuilder;
            }

            public override bool CanHandleThis(DfirRootRuntimeType runtimeType) =>
                runtimeType == DfirRootRuntimeType.ApplicationComponentType || runtimeType == DfirRootRuntimeType.GllType;

            protected override IEnumerable<IFileBuilder> CreateFileBuilders(DfirRoot targetDfir, ComponentBuildResult componentBuildResult) =>
                new[] { _fileBuilder(targetDfir, componentBuildResult) };
        }
    }
}

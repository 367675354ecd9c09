using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.Dfir.Component;
using NationalInstruments.Linking;
using NationalInstruments.MocCommon.Components.Compiler;
using NationalInstruments.MocCommon.Components.SourceModel;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;

namespace NativeTargetExample
{
    /// <summary>
    /// gllinfo &lt;library&gt; &lt;interface&gt;: uses a built GLL through its interface file (README, "GLL interface
    /// files"): the interface becomes the host's source model (the plug-in's GllInterfaceSourceModelBuilder), the
    /// built component's root compiles to a NativeComponentBuiltPackage pointing at the library on disk
    /// (GllInterfaceCompileHandler), and each exported function's entry point compiles to its signature
    /// (ExportedFunctionCompileHandler). Prints them.
    /// </summary>
    public static class GllInfoCommand
    {
        public const string Usage =
            "  gllinfo <library> <interface>       a built GLL's package, namespaces and exported functions' signatures";

        public static int Run(string[] args)
        {
            if (args.Length != 3)
            {
                Console.Error.WriteLine("usage: gllinfo <library> <interface>");
                return 1;
            }
            GllInterface gll;
            try
            {
                gll = GllInterface.Read(args[2]);
            }
            catch (Exception e) when (e is FormatException || e is IOException)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            using (var host = new PluginHost(typeof(NativeCompileSignature).Assembly))
            {
                var package = gll.CompileComponent(host, Path.GetFullPath(args[1]));
                string file = package.RelativePathsForFiles.Single();
                Console.WriteLine(gll.Name + ": " + package.GetType().Name + " -> " + file + (File.Exists(file) ? " (" + new FileInfo(file).Length + " bytes)" : " (missing)"));
                Print(gll.BuildSourceModel(host), 1);
                foreach (var function in gll.Functions)
                {
                    var signature = (EntryPointCompileSignature)gll.CompileEntryPoint(host, function);
                    Console.WriteLine(function.Name + "(" + function.Parameters + "): " + signature.GetType().Name + " " + signature.FunctionName
                        + ", version " + signature.EntryPointVersion + ", arguments hash " + signature.ArgumentsHashCode
                        + (signature.IsVoidReturn ? ", returns nothing" : ", returns a value"));
                }
            }
            return 0;
        }

        private static void Print(Envoy envoy, int depth)
        {
            foreach (var child in envoy.Children)
            {
                Console.WriteLine(new string(' ', 2 * depth) + (child.Keyword == GllInterfaceDefinition.NamespaceKeyword ? "namespace " : "function ") + child.Name);
                Print(child, depth + 1);
            }
        }
    }

    /// <summary>A GLL's interface as the start writes it: its component, version and exported functions.</summary>
    public sealed class GllInterface
    {
        private DfirRoot _componentRoot;

        public string Name { get; private set; }

        public Version Version { get; private set; } = new Version(1, 0);

        public List<Function> Functions { get; } = new List<Function>();

        /// <summary>Reads an interface file; a line it does not understand throws FormatException.</summary>
        public static GllInterface Read(string path)
        {
            var gll = new GllInterface();
            int number = 0;
            foreach (string raw in File.ReadAllLines(path))
            {
                number++;
                var words = raw.Split('#')[0].Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
                if (words.Length == 0)
                {
                    continue;
                }
                Version version;
                if (words[0] == "component" && words.Length == 2)
                {
                    gll.Name = words[1];
                }
                else if (words[0] == "version" && words.Length == 2 && Version.TryParse(words[1], out version))
                {
                    gll.Version = version;
                }
                else if (words[0] == "function" && words.Length >= 2)
                {
                    gll.Functions.Add(new Function(words[1], string.Join(" ", words.Skip(2))));
                }
                else
                {
                    throw new FormatException(path + ":" + number + ": expected 'component <name>', 'version <n.n>' or 'function <namespace/.../name> [parameters] [-> result]'.");
                }
            }
            if (gll.Name == null || gll.Functions.Count == 0)
            {
                throw new FormatException(path + ": an interface needs 'component' and at least one 'function'.");
            }
            return gll;
        }

        /// <summary>The component's namespaces, each with its exported functions, as the host's GLL root holds them.</summary>
        public GllRoot ToGllRoot()
        {
            var global = new Namespace(string.Empty);
            foreach (var function in Functions)
            {
                var space = global;
                foreach (string part in function.Path.Take(function.Path.Length - 1))
                {
                    space = space.Subspaces.FirstOrDefault(s => s.Name == part) ?? Add(space, new Namespace(part));
                }
                space.ExportedMembers.Add(new ComponentMember(QualifiedName(function), false, true));
            }
            return new GllRoot(Name, global);
        }

        /// <summary>The source model of the interface (the plug-in's builder is internal: the start reaches it by reflection).</summary>
        public Envoy BuildSourceModel(PluginHost host)
        {
            var builderType = typeof(NativeCompileSignature).Assembly.GetType("NationalInstruments.NativeTarget.Compiler.GllInterfaceSourceModelBuilder", true);
            object builder = Activator.CreateInstance(builderType, host.Composition);
            var file = (ILockedSourceFile)builderType.GetMethod("BuildSourceModel").Invoke(builder, new object[] { ToGllRoot(), host.TargetEnvoy });
            return ((GllInterfaceDefinition)file.Envoy.ReferenceDefinition).GlobalNamespaceEnvoy;
        }

        /// <summary>Compiles the built component's root, which points at <paramref name="libraryPath"/>.</summary>
        public NativeComponentBuiltPackage CompileComponent(PluginHost host, string libraryPath)
        {
            var root = Root(host, ExtendedQualifiedName.CreateDefinitionName(new QualifiedName(Name), Name), DfirRootRuntimeType.BuiltGComponentType);
            GllInterfaceCompileHelper.SetBuiltComponentFunctionAttribute(root, new BuiltComponentFunctionAttribute(libraryPath));
            host.Compiler.CompileAsync(root.SpecAndQName, root).GetAwaiter().GetResult();
            _componentRoot = root;
            return (NativeComponentBuiltPackage)host.Compiler.GetBuiltPackage(root.SpecAndQName);
        }

        /// <summary>
        /// Compiles an exported function's entry point (after <see cref="CompileComponent"/>): its signature is the one the
        /// interface gives (the arguments' hash from its parameter text, the interface's version, whether it returns).
        /// </summary>
        public CompileSignature CompileEntryPoint(PluginHost host, Function function)
        {
            var root = Root(host, QualifiedName(function), DfirModelTypes.BuiltGComponentEntryPointType);
            var signature = ExportedFunctionCompileHelper.GenerateCompileSignature(root, function.ArgumentsHashCode, Version, !function.Parameters.Contains("->"));
            ExportedFunctionCompileHelper.SetBuiltComponentEntryPointFunctionAttribute(root, new BuiltComponentEntryPointFunctionAttribute(_componentRoot.SpecAndQName, signature));
            return host.Compiler.CompileAsync(root.SpecAndQName, root).GetAwaiter().GetResult().CompileSignature;
        }

        private static Namespace Add(Namespace parent, Namespace child)
        {
            parent.Subspaces.Add(child);
            return child;
        }

        private ExtendedQualifiedName QualifiedName(Function function) =>
            ExtendedQualifiedName.CreateDefinitionName(new QualifiedName(function.Path), Name);

        private static DfirRoot Root(PluginHost host, ExtendedQualifiedName name, DfirRootRuntimeType runtimeType)
        {
            var root = DfirRoot.Create(new SpecAndQName(host.Compiler.CreateDefaultBuildSpec(name, ReadOnlySymbolTable.Empty), name));
            root.RuntimeType = runtimeType;
            host.Sources.AddSource(name, spec => root);
            return root;
        }

        /// <summary>An exported function: its namespace path and name, and its parameter text ("x:i32 y:i32 -> i32").</summary>
        public sealed class Function
        {
            public Function(string name, string parameters)
            {
                Name = name;
                Path = name.Split('/');
                Parameters = parameters;
            }

            public string Name { get; }

            public string[] Path { get; }

            public string Parameters { get; }

            /// <summary>A stable hash of the parameter text (FNV-1a).</summary>
            public int ArgumentsHashCode => Parameters.Aggregate(unchecked((int)2166136261), (hash, c) => unchecked((hash ^ c) * 16777619));
        }
    }
}

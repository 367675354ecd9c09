using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.Dfir;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.NativeTarget.Compiler;

namespace NativeTargetExample
{
    /// <summary>
    /// compile &lt;file.vi&gt; [--skip Transform;Transform]: compiles a VI file (and the VIs it calls, first) for the
    /// desktop target through the plug-in as the host joins it, and prints per VI the messages on its root and
    /// nodes, its compile signature and the serialized DFIR the engine kept.
    /// </summary>
    public static class CompileCommand
    {
        public const string Usage =
            "  compile <file.vi> [--skip T1;T2]    compile a VI file (and the VIs it calls) for the desktop target";

        public static int Run(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: compile <file.vi> [--skip Transform;Transform]");
                return 1;
            }
            string skip = null;
            for (int i = 2; i < args.Length; i++)
            {
                if (args[i] == "--skip" && i + 1 < args.Length)
                {
                    skip = args[++i];
                }
                else
                {
                    Console.Error.WriteLine("unknown argument: " + args[i]);
                    return 1;
                }
            }
            ViFile vi;
            try
            {
                vi = ViFile.Read(args[1]);
            }
            catch (Exception e) when (e is FormatException || e is IOException)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            using (var host = CreateHost())
            {
                IList<CompileResult> results;
                try
                {
                    results = Compile(host, vi, skip);
                }
                catch (Exception e) when (e is InvalidOperationException || e is FormatException)
                {
                    Console.Error.WriteLine(e.Message);
                    return 1;
                }
                foreach (var result in results)
                {
                    Console.Write(result.Describe());
                }
                return results.All(r => r.Succeeded) ? 0 : 2;
            }
        }

        /// <summary>The host as the compile joins it: the plug-in and the start's host services (the numeric profiler).</summary>
        public static PluginHost CreateHost() =>
            new PluginHost(typeof(NativeCompileSignature).Assembly, hostParts: typeof(CompileNumericProfiler).Assembly);

        /// <summary>
        /// Compiles <paramref name="vi"/> on the host's target: its callees first, each under a child build spec of the
        /// VI's default build spec (which carries SkipTransforms when <paramref name="skipTransforms"/> is given).
        /// </summary>
        public static IList<CompileResult> Compile(PluginHost host, ViFile vi, string skipTransforms = null)
        {
            var compiler = host.Compiler;
            var symbols = SymbolTable.Create();
            if (!string.IsNullOrEmpty(skipTransforms))
            {
                symbols.Add(new Symbol("SkipTransforms", skipTransforms, SymbolType.System));
            }
            var topSpec = compiler.CreateDefaultBuildSpec(vi.QualifiedName, symbols);
            var results = new List<CompileResult>();
            foreach (var file in vi.HierarchyCalleesFirst())
            {
                var spec = file == vi ? topSpec : compiler.CreateChildBuildSpec(topSpec, file.QualifiedName);
                var specAndQName = new SpecAndQName(spec, file.QualifiedName);
                var method = CompileRootKinds.AddSource(host, file, specAndQName);
                var root = host.Sources.BuildDfir(specAndQName);
                var result = Compile(compiler, file, root, () => compiler.CompileAsync(specAndQName, root));
                if (method != null)
                {
                    // The dynamic API's handler compiled its method: as that compile came out.
                    results.Add(Compile(compiler, file, method, () => compiler.GetCompileInformationAsync(method.SpecAndQName, null, null, null)));
                }
                results.Add(result);
            }
            return results;
        }

        /// <summary>The result of <paramref name="compile"/> on <paramref name="root"/>; a state short of compiled is a failure.</summary>
        private static CompileResult Compile(DelegatingTargetCompiler compiler, ViFile file, DfirRoot root, Func<Task<CompileInformation>> compile)
        {
            var result = new CompileResult(file, root) { Handler = compiler.GetHandler(root.RuntimeType)?.GetType().Name };
            try
            {
                var information = compile().GetAwaiter().GetResult();
                result.State = information.CompileCacheEntry.CompileState;
                result.Signature = information.CompileSignature;
                result.Package = compiler.GetBuiltPackage(information.CompileCacheEntry.BuiltPackageToken);
                AddTemplateSubVIs(compiler, result.Package, result.TemplateSubVIs);
                if (result.State == CompileState.NeedCompile || result.State == CompileState.CompilerReserved || result.State == CompileState.CompileFailed)
                {
                    result.Failure = "the compile ended in state " + result.State;
                }
            }
            catch (CompileException e)
            {
                result.Failure = Failure(e);
            }
            return result;
        }

        /// <summary>A compile's exception as printed: its message and the innermost exception's type and message.</summary>
        public static string Failure(CompileException e)
        {
            var inner = e.InnerException?.GetBaseException();
            return e.Message + (inner == null ? string.Empty : " " + inner.GetType().Name + ": " + inner.Message);
        }

        /// <summary>
        /// The packages of the template sub-VIs <paramref name="package"/> calls (the calls that replaced decomposed
        /// nodes, named under their caller: see DelegatingTargetCompiler.GetSimulationTemplateDfirRootAsync), and of those
        /// they call, each once.
        /// </summary>
        private static void AddTemplateSubVIs(DelegatingTargetCompiler compiler, IBuiltPackage package, List<IBuiltPackage> subVIs)
        {
            foreach (var callee in (package as NativeVIBuiltPackage)?.GetDependencies().OfType<SpecAndQName>() ?? Enumerable.Empty<SpecAndQName>())
            {
                var calleePackage = compiler.GetBuiltPackage(callee);
                if (callee.QualifiedName.Name.Identifiers.Count > 1 && calleePackage != null && !subVIs.Contains(calleePackage))
                {
                    subVIs.Add(calleePackage);
                    AddTemplateSubVIs(compiler, calleePackage, subVIs);
                }
            }
        }
    }

    /// <summary>What compiling one VI gave.</summary>
    public sealed class CompileResult
    {
        public CompileResult(ViFile vi, DfirRoot root)
        {
            Vi = vi;
            Root = root;
        }

        public ViFile Vi { get; }

        /// <summary>The root the compile ran on (transformed by it).</summary>
        public DfirRoot Root { get; }

        public CompileSignature Signature { get; set; }

        public IBuiltPackage Package { get; set; }

        public string Failure { get; set; }

        /// <summary>The compile handler the compiler routed the root to (by CanHandleThis), or null.</summary>
        public string Handler { get; set; }

        /// <summary>The compile state of the cache entry the compile left.</summary>
        public CompileState State { get; set; }

        public bool Succeeded => Failure == null && Package != null && !Root.HasAnyErrors();

        /// <summary>Each message on the root, its data items, its nodes and their terminals, with where it sits.</summary>
        public IEnumerable<string> Messages =>
            Root.DataItems.SelectMany(item => item.GetDfirMessages().Select(m => "data item " + item.Name + ": " + m)).Concat(
            Root.GetAllNodesIncludingSelf().SelectMany(node =>
                node.GetDfirMessages().Select(m => Where(node) + ": " + m)
                    .Concat(node.Terminals.SelectMany(t => t.GetDfirMessages().Select(m => Where(node) + "." + (t.Name ?? "terminal") + ": " + m)))));

        /// <summary>The serialized DFIR the engine kept in the flattened VI (see NativeEngine.NCGCompile).</summary>
        public string SerializedDfir => SerializedDfirOf(Package);

        /// <summary>The packages of the template sub-VIs the compiled VI calls (for nodes its decompositions replaced).</summary>
        public List<IBuiltPackage> TemplateSubVIs { get; } = new List<IBuiltPackage>();

        private static string SerializedDfirOf(IBuiltPackage package)
        {
            {
                var bytes = (package as NativeVIBuiltPackage)?.BuiltVI?.RawBytes();
                if (bytes == null)
                {
                    return null;
                }
                using (var reader = new BinaryReader(new MemoryStream(bytes), Encoding.UTF8))
                {
                    return reader.ReadString() == NationalInstruments.NativeTarget.Runtime.Engine.NativeEngine.FlattenedVIMagic ? reader.ReadString() : null;
                }
            }
        }

        private static string Where(Node node) => node is DfirRoot root ? root.Name.ToString() : node.GetType().Name + " " + node.UniqueId;

        public string Describe()
        {
            var text = new StringBuilder();
            text.AppendLine("== " + Root.Name + " (" + Vi.Path + "): " + State);
            text.AppendLine("handler: " + (Handler ?? "none"));
            if (Failure != null)
            {
                text.AppendLine("compile failed: " + Failure);
            }
            var messages = Messages.ToList();
            text.AppendLine("messages: " + (messages.Count == 0 ? "none" : string.Empty));
            messages.ForEach(m => text.AppendLine("  " + m));
            if (Signature is NativeCompileSignature signature)
            {
                var pane = signature.ConnectorPaneSettings;
                text.AppendLine(string.Format(CultureInfo.InvariantCulture,
                    "signature: {0} reentrancy {1}, connector pane 0x{2:X} (async {3}, non-function {4}, subroutine {5}), checksum {6}",
                    signature.FunctionName, signature.Reentrancy, pane.Value, pane.Async, pane.NonFunction, pane.Subroutine, signature.ConnectorPaneChecksum));
                var settings = signature.GetParameterSettings();
                foreach (var parameter in signature.Parameters)
                {
                    uint flags = parameter.CallIndex >= 0 && parameter.CallIndex < settings.Length ? settings[parameter.CallIndex] : 0;
                    text.AppendLine(string.Format(CultureInfo.InvariantCulture, "  [{0}] {1} {2}: flags 0x{3:X} ({4}, {5})",
                        parameter.CallIndex, parameter.UserVisibleName, parameter.ParameterType, flags,
                        (flags & 0x100) != 0 ? "output" : "input", (flags & 0x8000) != 0 ? "value copy" : "reference"));
                }
            }
            else
            {
                text.Append(CompileRootKinds.DescribeSignature(Signature));
            }
            text.Append(CompileRootKinds.DescribePackage(Package));
            var dfir = SerializedDfir;
            if (dfir != null)
            {
                text.AppendLine("serialized DFIR:");
                text.AppendLine(dfir);
            }
            foreach (var subVI in TemplateSubVIs)
            {
                text.AppendLine("template sub-VI " + subVI.RuntimeEntityIdentity + ", serialized DFIR:");
                text.AppendLine(SerializedDfirOf(subVI));
            }
            return text.ToString();
        }
    }
}

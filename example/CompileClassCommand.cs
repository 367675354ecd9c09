using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.Composition;
using NationalInstruments.Dfir;
using NationalInstruments.ExecutionFramework;
using NationalInstruments.Linking;
using NationalInstruments.NativeTarget.Compiler;

namespace NativeTargetExample
{
    /// <summary>
    /// compileclass &lt;file.gcls&gt;: compiles a class (its parents first, then its member VIs) or a typedef for the desktop
    /// target through the plug-in as the host joins it, and prints each type's signature and the class data the engine
    /// handed back, then each member VI as the compile command does, with the runtime names its signature maps.
    /// </summary>
    public static class CompileClassCommand
    {
        public const string Usage =
            "  compileclass <file.gcls>            compile a class (its parents, its member VIs) or a typedef for the desktop target";

        public static int Run(string[] args)
        {
            if (args.Length != 2)
            {
                Console.Error.WriteLine("usage: compileclass <file.gcls>");
                return 1;
            }
            ClassFile file;
            try
            {
                file = ClassFile.Read(args[1]);
            }
            catch (Exception e) when (e is FormatException || e is IOException)
            {
                Console.Error.WriteLine(e.Message);
                return 1;
            }
            using (var host = new PluginHost(typeof(NativeTypeCompileSignature).Assembly))
            {
                var results = Compile(host, file);
                foreach (var result in results)
                {
                    Console.Write(result.Describe(file));
                }
                return results.All(r => r.Succeeded) ? 0 : 2;
            }
        }

        /// <summary>
        /// Compiles <paramref name="file"/> on the host's target: its parents (the farthest first) and the class, then
        /// the member VIs of each, each under a child build spec of the class's default build spec.
        /// </summary>
        public static IList<ClassCompileResult> Compile(PluginHost host, ClassFile file)
        {
            var compiler = host.Compiler;
            var topSpec = compiler.CreateDefaultBuildSpec(file.QualifiedName, SymbolTable.Create());
            var classes = file.AncestorsFirst().ToList();
            var items = new List<Tuple<ExtendedQualifiedName, ClassFile, ViFile>>();
            foreach (var type in classes)
            {
                host.Sources.AddSource(type.QualifiedName, type.BuildDfir);
                items.Add(Tuple.Create(type.QualifiedName, type, (ViFile)null));
            }
            foreach (var type in classes)
            {
                foreach (var member in type.Members)
                {
                    host.Sources.AddSource(type.MemberName(member), spec => type.BuildMemberDfir(member, spec));
                    member.HierarchyCalleesFirst().Where(callee => callee != member).ToList().ForEach(callee => host.Sources.AddSource(callee.QualifiedName, callee.BuildDfir));
                    items.Add(Tuple.Create(type.MemberName(member), type, member));
                }
            }
            var results = new List<ClassCompileResult>();
            foreach (var item in items)
            {
                var spec = item.Item1.Equals(file.QualifiedName) ? topSpec : compiler.CreateChildBuildSpec(topSpec, item.Item1);
                var specAndQName = new SpecAndQName(spec, item.Item1);
                var root = host.Sources.BuildDfir(specAndQName);
                var result = new ClassCompileResult(item.Item2, item.Item3, specAndQName, root) { Handler = compiler.GetHandler(root.RuntimeType)?.GetType().Name };
                try
                {
                    var information = compiler.CompileAsync(specAndQName, root).GetAwaiter().GetResult();
                    result.State = information.CompileCacheEntry.CompileState;
                    result.Signature = information.CompileSignature;
                    result.Package = compiler.GetBuiltPackage(information.CompileCacheEntry.BuiltPackageToken);
                }
                catch (CompileException e)
                {
                    result.Failure = CompileCommand.Failure(e);
                }
                results.Add(result);
            }
            return results;
        }
    }

    /// <summary>What compiling a class, a typedef or a member VI gave.</summary>
    public sealed class ClassCompileResult
    {
        public ClassCompileResult(ClassFile type, ViFile member, SpecAndQName specAndQName, DfirRoot root)
        {
            Type = type;
            Member = member;
            SpecAndQName = specAndQName;
            Root = root;
        }

        /// <summary>The class or typedef compiled, or the class of the member VI.</summary>
        public ClassFile Type { get; }

        /// <summary>The member VI compiled, or null.</summary>
        public ViFile Member { get; }

        public SpecAndQName SpecAndQName { get; }

        public DfirRoot Root { get; }

        public CompileSignature Signature { get; set; }

        public IBuiltPackage Package { get; set; }

        public CompileState State { get; set; }

        public string Failure { get; set; }

        /// <summary>The compile handler the compiler routed the root to, or null.</summary>
        public string Handler { get; set; }

        public bool Succeeded => Failure == null && Package != null && !Root.HasAnyErrors();

        /// <summary>The class data the engine handed back (kept in the class's built package), as text.</summary>
        public string ClassData => Package is NativeTypeBuiltPackage package ? Encoding.UTF8.GetString(package.BuiltType.RawBytes()) : null;

        /// <summary>The runtime name of the declaring class the engine kept in a member VI's flattened VI (after its DFIR).</summary>
        public string DeclaringClass
        {
            get
            {
                var bytes = (Package as NativeVIBuiltPackage)?.BuiltVI?.RawBytes();
                if (bytes == null)
                {
                    return null;
                }
                using (var reader = new BinaryReader(new MemoryStream(bytes), Encoding.UTF8))
                {
                    reader.ReadString();
                    reader.ReadString();
                    return reader.ReadString();
                }
            }
        }

        /// <summary>The runtime name the signature maps each of <paramref name="classes"/> to ("none" when it maps none).</summary>
        public IEnumerable<string> RuntimeNames(IEnumerable<ClassFile> classes)
        {
            var mapping = new ClassRuntimeNameMapping();
            (Signature as ISignatureWithClassRuntimeNameMapping)?.SignatureClassRuntimeNameMapping.CopyMappingsTo(mapping);
            return classes.Select(c => c.Name + " -> " + (mapping.TryGetValue(new QualifiedName(c.Name), out var name) ? name : "none"));
        }

        public string Describe(ClassFile top)
        {
            var classes = top.AncestorsFirst().ToList();
            if (Member != null)
            {
                var vi = new CompileResult(Member, Root) { Handler = Handler, State = State, Signature = Signature, Package = Package, Failure = Failure };
                return "member VI " + SpecAndQName.RuntimeName + ":\n" + vi.Describe() +
                    "declaring class the engine kept: " + (DeclaringClass ?? "none") + "\n";
            }
            var text = new StringBuilder();
            text.AppendLine("== " + SpecAndQName.RuntimeName + " (" + Type.Path + "): " + State);
            text.AppendLine("handler: " + (Handler ?? "none"));
            if (Failure != null)
            {
                text.AppendLine("compile failed: " + Failure);
            }
            if (Signature is NativeTypeCompileSignature signature)
            {
                text.AppendLine("signature: " + signature.GetType().Name + " " + signature.FunctionName.DfirRootNameToRuntimeString() + ", type " + signature.SignatureType);
                text.AppendLine("  runtime names: " + string.Join(", ", RuntimeNames(classes)));
                var api = signature.DynamicApiInformation;
                text.AppendLine("  dynamic API: parent " + (api.Parent?.RuntimeName ?? "none") + ", methods " + (api.DynamicApis.Count == 0 ? "none" : string.Join(", ", api.DynamicApis.Select(a => a.RuntimeName))));
            }
            else
            {
                text.AppendLine("signature: " + (Signature?.GetType().Name ?? "none"));
            }
            text.AppendLine("package: " + (Package?.GetType().Name ?? "none"));
            if (ClassData != null)
            {
                text.AppendLine("class data:");
                text.AppendLine(ClassData);
            }
            return text.ToString();
        }
    }
}

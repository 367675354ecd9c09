using System;
using System.IO;
using System.Linq;
using System.Runtime.Serialization.Formatters.Binary;
using System.Text;
using NationalInstruments.Compiler;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Dfir;
using NationalInstruments.ExecutionFramework;

namespace NativeTargetExample
{
    /// <summary>
    /// The compile command's roots of other kinds than VIs, named by a VI file's "root &lt;kind&gt;" line
    /// (DynamicApiType, LicenseDefinitionType, NonCompilingType, ...), as the host builds them; and how their
    /// signatures and packages are printed.
    /// </summary>
    public static class CompileRootKinds
    {
        /// <summary>
        /// Registers the source of <paramref name="file"/> (compiled as <paramref name="specAndQName"/>): a VI builds its
        /// diagram; a root of another kind is an empty root of that kind. A dynamic API's diagram is its dynamic method,
        /// and the API depends on the VIs it calls: the method's root, built here and handed to the compiler, is returned.
        /// </summary>
        public static DfirRoot AddSource(PluginHost host, ViFile file, SpecAndQName specAndQName)
        {
            if (file.RootKind == DfirRootRuntimeType.FunctionType)
            {
                host.Sources.AddSource(file.QualifiedName, file.BuildDfir);
                return null;
            }
            host.Sources.AddSource(file.QualifiedName, spec =>
            {
                var root = DfirRoot.Create(spec);
                root.RuntimeType = file.RootKind;
                root.Reentrancy = file.Reentrancy;
                return root;
            });
            if (file.RootKind == DfirRootRuntimeType.DynamicApiType)
            {
                foreach (var callee in file.Callees)
                {
                    host.Compiler.Cache.DependenciesCache.AddDynamicApiDependency(specAndQName, new SpecAndQName(specAndQName.BuildSpec, callee.QualifiedName));
                }
                var method = file.BuildDfir(DynamicApiHelper.CreateDynamicMethodSpecAndQNameFromApiSpecAndQName(specAndQName));
                host.Compiler.AddDfirRoot(method);
                return method;
            }
            return null;
        }

        /// <summary>A signature other than a VI's: its kind, name and inlining.</summary>
        public static string DescribeSignature(CompileSignature signature) =>
            signature == null ? "signature: none\n" : "signature: " + signature.GetType().Name + " " + signature.FunctionName.DfirRootNameToRuntimeString() +
                ", thread affinity " + signature.ThreadAffinity + ", always inline " + signature.ShouldAlwaysInline + ", may inline " + signature.MayWantToInline + "\n";

        /// <summary>
        /// The package: its kind, whether it is valid and what it depends on; a package without a binary also as a later
        /// session reads it back from the host's serialized compile cache.
        /// </summary>
        public static string DescribePackage(IBuiltPackage package)
        {
            if (package == null)
            {
                return "package: none\n";
            }
            var text = new StringBuilder();
            text.AppendLine("package: " + package.GetType().Name + ", valid " + package.IsPackageValid + ", dependencies " +
                (package.GetDependencies().Any() ? string.Join(", ", package.GetDependencies().Select(d => (d as SpecAndQName)?.RuntimeName ?? d.ToString())) : "none"));
            if (package is EmptyBuiltPackage)
            {
                var stored = ReadBackFromSerializedCache(package);
                text.AppendLine("  read back from a serialized cache: " + stored.GetType().Name + ", valid " + stored.IsPackageValid);
            }
            return text.ToString();
        }

        /// <summary>The package as the host stores it in its compile cache on disk and reads it back.</summary>
        public static IBuiltPackage ReadBackFromSerializedCache(IBuiltPackage package)
        {
            var formatter = new BinaryFormatter();
            using (var stream = new MemoryStream())
            {
                formatter.Serialize(stream, package);
                stream.Position = 0;
                return (IBuiltPackage)formatter.Deserialize(stream);
            }
        }
    }
}

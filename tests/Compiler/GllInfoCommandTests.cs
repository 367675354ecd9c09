using System;
using System.IO;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.MocCommon.Components.Compiler;
using NationalInstruments.MocCommon.Components.SourceModel;
using NationalInstruments.NativeTarget.Compiler;
using NativeTargetExample;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Compiler
{
    /// <summary>Using a built GLL through its interface file.</summary>
    public class GllInfoCommandTests
    {
        [Fact]
        public void Interface_GivesThePackageOfTheLibraryOnDisk_ItsNamespaces_AndEachEntryPointsSignature()
        {
            // A folder of its own per run, removed with everything in it in the finally block, so
            // runs never see each other's files.
            string folder = Path.Combine(Path.GetTempPath(), "j5-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(folder);
            try
            {
                string library = Path.Combine(folder, "Lib.gll");
                File.WriteAllText(library, "built");
                // Main.gvi has no signature and so returns void; Add takes two i32 and returns
                // one. The "version" line becomes EntryPointVersion 2.1.
                File.WriteAllText(Path.Combine(folder, "Lib.txt"), "component Lib\nversion 2.1\nfunction Main.gvi\nfunction Math/Add.gvi x:i32 y:i32 -> i32\n");
                var gll = GllInterface.Read(Path.Combine(folder, "Lib.txt"));

                using (var host = new PluginHost(typeof(NativeCompileSignature).Assembly))
                {
                    // The package points at the .gll beside the interface file, by the full path
                    // passed in.
                    var package = gll.CompileComponent(host, library);
                    var global = gll.BuildSourceModel(host);
                    var main = (EntryPointCompileSignature)gll.CompileEntryPoint(host, gll.Functions[0]);
                    var add = (EntryPointCompileSignature)gll.CompileEntryPoint(host, gll.Functions[1]);

                    Assert.Equal(new[] { library }, package.RelativePathsForFiles);
                    // A namespace envoy per namespace, an envoy per exported function under it.
                    Assert.Equal(new[] { "Math", "Main.gvi" }, global.Children.Select(e => e.Name));
                    Assert.Equal(new[] { "Add.gvi" }, global.Children.First().Children.Select(e => e.Name));
                    Assert.Equal(GllInterfaceDefinition.ExportedFunctionKeyword, global.Children.First().Children.Single().Keyword);
                    Assert.True(main.IsVoidReturn);
                    Assert.False(add.IsVoidReturn);
                    Assert.Equal(new Version(2, 1), add.EntryPointVersion);
                    // The component name prefixes the function, and the '/' of the interface file
                    // comes out as a backslash.
                    Assert.Equal("Lib::Math\\Add.gvi", add.FunctionName.ToString());
                    // The argument lists differ, so the hashes must too.
                    Assert.NotEqual(main.ArgumentsHashCode, add.ArgumentsHashCode);
                }
            }
            finally
            {
                Directory.Delete(folder, true);
            }
        }
    }
}

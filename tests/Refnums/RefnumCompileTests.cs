using System;
using System.IO;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Tests.ActiveX;
using NationalInstruments.NativeTarget.Runtime;
using NativeTargetExample;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Refnums
{
    /// <summary>A VI of the start with refnum controls, compiled through the host's composition; its DFIR carries each helper's runtime information.</summary>
    [Collection("Type library registry")]
    public class RefnumCompileTests
    {
        [Fact]
        public void CompiledDfir_CarriesTheRuntimeInformationOfEachRefnumHelper()
        {
            // The type library is registered first so the ActiveX controls can name it by its id
            // and version.
            Guid library = TypeLibraryRegistry.RegisterDescription("Greeter Library", "1.0", TypeLibraryRegistry.GreeterDescription);
            // A unique file name keeps runs from reusing one file.
            string path = Path.Combine(TypeLibraryRegistry.Folder, "Refnums-" + Guid.NewGuid().ToString("N") + ".vi");
            // Each line declares a terminal with a name, a type and an index; the wire joins the
            // two ActiveX terminals, which share a type.
            File.WriteAllText(path,
                "control jobs queue<i32> 0\n" +
                "control store edvr<dbl> 1\n" +
                "control callee virefnum 2\n" +
                "control greeter activex<" + library + "@1.0,Greeter> 3\n" +
                "control text dotnet<System.Text.StringBuilder> 4\n" +
                "indicator greeterOut activex<" + library + "@1.0,Greeter> 5\n" +
                "wire greeter greeterOut\n");
            using (var host = new PluginHost(typeof(NativeTargetCompiler).Assembly))
            {
                var result = CompileCommand.Compile(host, ViFile.Read(path)).Single();
                Assert.True(result.Succeeded, result.Describe());
                string json = result.SerializedDfir;
                // The DFIR holds the type text as a JSON string, so expected fragments are quoted
                // the same way and their outer quotes trimmed before searching.
                string Quoted(string typeTextPart) => JsonTypeSerialization.Quote(typeTextPart).Trim('"');
                Assert.Contains(Quoted("{\"kind\":\"Refnum\",\"name\":\"Queue\",\"refnumKind\":\"Queue\",\"element\":{\"kind\":\"Int32\"}}"), json);
                Assert.Contains(Quoted("\"refnumKind\":\"DataValueReference\",\"refnumInfo\":\"1\""), json);
                Assert.Contains(Quoted("\"refnumKind\":\"ExecutionReference\",\"executionReference\":\"VirtualInstrument\""), json);
                // Only the assembly's simple name is matched; the rest of the qualified name
                // depends on the runtime.
                Assert.Contains(Quoted("\"name\":\"DotNet\",\"assemblyQualifiedName\":\"System.Text.StringBuilder, mscorlib"), json);
                // The ActiveX info is quoted twice: once inside the refnum's string, once as part
                // of the DFIR string.
                Assert.Contains(Quoted("\"name\":\"ActiveX\",\"refnumKind\":\"ActiveX\",\"refnumInfo\":") +
                    Quoted(JsonTypeSerialization.Quote($"\\\"{{{library}}}\\\":1.0:\\\"{{6f0e52a2-8f0b-4b1e-9d3c-0000000000c1}}\\\":\\\"{{6f0e52a2-8f0b-4b1e-9d3c-000000000001}}\\\"")), json);
            }
        }
    }
}

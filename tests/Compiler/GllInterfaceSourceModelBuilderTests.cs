using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.Dfir.Component;
using NationalInstruments.Linking;
using NationalInstruments.MocCommon.Components.SourceModel;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.SourceModel;
using NationalInstruments.SourceModel.Envoys;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Compiler
{
    public class GllInterfaceSourceModelBuilderTests
    {
        [Fact]
        public void GllInterface_GetsANamespaceEnvoyPerNamespace_AndAnEnvoyPerExportedFunctionUnderIt()
        {
            using (var host = new CompositionHost(typeof(GllInterfaceSourceModelBuilder).Assembly))
            {
                var target = new Envoy(new Project(host), "InProcessNativeDesktopTarget");
                var global = new Namespace(string.Empty);
                var math = new Namespace("Math");
                global.Subspaces.Add(math);
                global.ExportedMembers.Add(Member("Lib", "Main.gvi"));
                math.ExportedMembers.Add(Member("Lib", "Math", "Add.gvi"));

                var file = new GllInterfaceSourceModelBuilder(host).BuildSourceModel(new GllRoot("Lib", global), target);

                Assert.Equal("Lib", file.Envoy.Name);
                var globalEnvoy = ((GllInterfaceDefinition)file.Envoy.ReferenceDefinition).GlobalNamespaceEnvoy;
                Assert.Equal(new[] { "Math", "Main.gvi" }, globalEnvoy.Children.Select(e => e.Name));
                Assert.Equal(new[] { "Add.gvi" }, globalEnvoy.Children.First().Children.Select(e => e.Name));
                Assert.Equal(GllInterfaceDefinition.ExportedFunctionKeyword, globalEnvoy.Children.First().Children.Single().Keyword);
            }
        }

        private static ComponentMember Member(string component, params string[] path) =>
            new ComponentMember(ExtendedQualifiedName.CreateDefinitionName(new QualifiedName(path), component), false, true);
    }
}

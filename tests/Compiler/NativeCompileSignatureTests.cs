using System.Linq;
using System.Runtime.InteropServices;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;
using NationalInstruments.NativeTarget.Compiler;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Compiler
{
    public class NativeCompileSignatureTests
    {
        [Fact]
        public void Signature_MapsConnectorPaneClassesAndTheirParentsToRuntimeNames_AndChangesWithTheConnectorPane()
        {
            var compiler = new TestCompiler();
            var parentName = Name("Parent.gcls");
            var childName = Name("Child.gcls");
            var parent = PFTypes.Factory.DefineClass("Parent.gcls").CreateType();
            // Child derives from Parent and adds one Int32 field. Only Child is on the connector
            // pane.
            var child = new NIClassBuilder("Child.gcls", false) { BaseType = parent }.DefineField(PFTypes.Int32, "x").CreateType();
            var vi = DfirRoot.Create(new SpecAndQName(compiler.CreateDefaultBuildSpec(Name("Caller.gvi"), ReadOnlySymbolTable.Empty), Name("Caller.gvi")));
            DataItem.Create(vi, "in", child, 0, DataItemConnectorPaneConfiguration.Control);
            // Both classes are signature dependencies under the "Lib" names. That is what lets the
            // parent be mapped as well.
            vi.AddDependencies(vi, signatureDependencies: new[]
            {
                new SignatureDependency(new SpecAndQName(vi.BuildSpec, childName), child),
                new SignatureDependency(new SpecAndQName(vi.BuildSpec, parentName), parent),
            });

            var mapping = NativeCompileSignature.FillClassRuntimeNameMapping(vi, ClassRuntimeNameMapping.Empty, compiler.Cache);

            Assert.Equal("Lib::Child.gcls", mapping[child]);
            Assert.Equal("Lib::Parent.gcls", mapping[parent]);

            var signature = Create(vi, new uint[] { 0x100 }, 7, mapping);
            // A copy of the mapping compares equal, so equality compares the names the mapping
            // holds, not the instance.
            Assert.Equal(signature, Create(vi, new uint[] { 0x100 }, 7, new ClassRuntimeNameMapping(mapping)));
            Assert.Equal(signature.GetHashCode(), Create(vi, new uint[] { 0x100 }, 7, mapping).GetHashCode());
            // The settings differ only in the 0x8000 bit, yet the signatures differ.
            Assert.NotEqual(signature, Create(vi, new uint[] { 0x8100 }, 7, mapping));
            Assert.NotEqual(signature, Create(vi, new uint[] { 0x100 }, 8, mapping));
            Assert.NotEqual(signature, Create(vi, new uint[] { 0x100 }, 7, ClassRuntimeNameMapping.Empty));
            Assert.Equal(new uint[] { 0x100 }, signature.GetParameterSettings());
        }

        /// <summary>
        /// Everything but the parameter settings, checksum and class mapping is fixed, so each
        /// inequality below comes from one of those three.
        /// </summary>
        private static NativeCompileSignature Create(DfirRoot vi, uint[] parameterSettings, int checksum, ClassRuntimeNameMapping mapping) =>
            new NativeCompileSignature(vi.Name, Enumerable.Empty<CompileSignatureParameter>(), vi.Reentrancy, false, false, ThreadAffinity.AnyThread,
                false, false, ExecutionPriority.Normal, CallingConvention.StdCall, 0x200u, parameterSettings, new[] { "in" }, checksum, mapping);

        private static ExtendedQualifiedName Name(string name) => ExtendedQualifiedName.CreateDefinitionName(new QualifiedName(name), "Lib");

        private sealed class TestCompiler : DelegatingTargetCompiler
        {
            /// <summary>
            /// Only the target name is given. The test uses just the cache and the default build
            /// spec.
            /// </summary>
            public TestCompiler()
                : base(null, null, null, new QualifiedName("Target"), null)
            {
            }
        }
    }
}

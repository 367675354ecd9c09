using System.Linq;
using System.Threading.Tasks;
using NationalInstruments.Compiler;
using NationalInstruments.Compiler.SemanticAnalysis;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Compiler.Dfir;
using NationalInstruments.NativeTarget.Compiler.Transforms;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Dfir
{
    public class TypeReplacementTests
    {
        /// <summary>
        /// Records the last name requested and returns a root holding one VI refnum indicator.
        /// </summary>
        private sealed class InstantiateCompiler : IAnyMocCompiler
        {
            public SpecAndQName Requested;

            public Task<DfirRoot> GetTargetDfirAsync(SpecAndQName specAndQName, CompileCancellationToken cancellationToken, ProgressToken progressToken, string reason)
            {
                Requested = specAndQName;
                var instantiate = DfirRoot.Create(specAndQName);
                TestGraph.Indicator(instantiate.BlockDiagram, DfirTypes.VIRefnum, 0);
                return Task.FromResult(instantiate);
            }
        }

        [Fact]
        public void ChannelConstants_BecomeInstantiateCalls_AndChannelTypesBecomeVIRefnums()
        {
            var root = TestGraph.NewRoot();
            // The enumeration's first item name becomes the first identifier of the qualified name
            // that is compiled.
            var channel = DfirTypes.MakeAsyncChannelType(PFTypes.Int32, PFTypes.UInt16.MakeEnumeration("Stream_I32", "Other"));
            var constant = Constant.Create(root.BlockDiagram, null, channel);
            var consumer = PFTypes.Factory.DefineFunction("reader");
            // After replacement this parameter has to become a VI refnum passed by reference.
            consumer.DefineParameter(channel, "channel", NIParameterPassingRule.Required, NIParameterPassingRule.NotAllowed);
            var call = MethodCall.Create(root.BlockDiagram, consumer.CreateType());
            WiringHelpers.WireTogether(constant.OutputTerminal, call.InputTerminals[0]);
            // A channel nested in a cluster is replaced too, and the indicator's data item type
            // has to follow.
            var clusterWithChannel = PFTypes.Factory.DefineCluster().DefineField(channel, "c").DefineField(PFTypes.Double, "d").CreateType();
            var bundleSink = TestGraph.Indicator(root.BlockDiagram, clusterWithChannel);
            var compiler = new InstantiateCompiler();

            TestGraph.Run(new ChannelWireTypeReplaceTransform(compiler), root);

            Assert.Null(constant.ParentNode);
            Assert.Equal(new[] { "Stream_I32", "Instantiate.gvi" }, compiler.Requested.QualifiedName.Name.Identifiers);
            var instantiate = (MethodCall)call.InputTerminals[0].GetImmediateSourceTerminal().ParentNode;
            // The instantiate callee's only data accessor sits on its own block diagram.
            Assert.Same(instantiate.Callee.BlockDiagram, instantiate.Callee.DataItems.Single().DataAccessors.Single().ParentNode);
            Assert.Equal(DfirTypes.VIRefnum, call.InputTerminals[0].DataType);
            var parameter = call.Overloads.Single().GetParameters().Single();
            Assert.Equal(DfirTypes.VIRefnum, parameter.GetDataType());
            Assert.Equal(NIParameterPassingRule.ByReference, parameter.GetInputParameterPassingRule());
            Assert.Equal(PFTypes.Factory.DefineCluster().DefineField(DfirTypes.VIRefnum, "c").DefineField(PFTypes.Double, "d").CreateType(), bundleSink.DataType);
            Assert.Equal(bundleSink.DataType, ((DataAccessor)bundleSink.ParentNode).DataItem.DataType);
        }

        [Fact]
        public void ClassPropertyNodes_BecomeFieldAccessors_OnlyWhenTheirTypesResolve()
        {
            // An empty component leaves the typedef unresolvable. Decomposition then aborts with a
            // message in the transform's category and produces no accessor.
            foreach (var component in new[] { "lib", "" })
            {
                var root = TestGraph.NewRoot();
                var coordinate = PFTypes.Double.MakeTypedef("Coordinate.gtype", component);
                var classType = PFTypes.Factory.DefineClass("Point.gcls").DefineField(coordinate, "x").CreateType();
                var propertyNode = PropertyNode.Create(root.BlockDiagram, classType);
                propertyNode.AddPropertyItem(NIFieldAccessPolicies.Read, coordinate, "x");
                var decomposition = new NativeClassFieldAccessorPropertyNodeDecomposition();
                var associator = new DecompositionTerminalAssociator();
                var run = decomposition.DecomposeAsync(propertyNode, root.BlockDiagram, associator, null);

                if (component.Length == 0)
                {
                    Assert.Throws<TargetCompileAbortedDueToErrorException>(() => run.GetAwaiter().GetResult());
                    Assert.Contains(propertyNode.GetDfirMessages(), m => m.Category == NativeClassFieldAccessorPropertyNodeDecomposition.TransformCategory);
                    continue;
                }
                var accessor = (ValueClassFieldAccessorNode)run.GetAwaiter().GetResult().NewNodes.Single();
                var item = accessor.PropertyItems.Single();
                Assert.Equal(new[] { "x" }, item.Property.Path.MemberNames);
                Assert.Equal(Direction.Output, item.Terminal.Direction);
                Assert.Equal(NIFieldAccessPolicies.Read, accessor.Action);
                // A resolved field typedef is recorded as the root's only signature dependency.
                Assert.Equal("Coordinate.gtype", root.SignatureDependencies.Single().Name.Name.Last);
            }
        }
    }
}

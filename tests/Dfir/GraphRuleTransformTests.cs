using System.Linq;
using NationalInstruments.Compiler;
using NationalInstruments.DataTypes;
using NationalInstruments.DataTypes.Attributes;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;
using NationalInstruments.NativeTarget.Compiler.Dfir;
using NationalInstruments.NativeTarget.Compiler.Transforms;
using NationalInstruments.Restricted.NativeTarget.Compiler.Transforms;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Dfir
{
    /// <summary>
    /// Each test builds a small graph, runs one transform over it, and asserts both what the
    /// transform changes and what it must leave alone.
    /// </summary>
    public class GraphRuleTransformTests
    {
        [Fact]
        public void FixedSizeArrays_BecomeVariable_ExceptOnConstantsAndTwoLegacyPrimitives()
        {
            var root = TestGraph.NewRoot();
            var fixedArray = PFTypes.Double.MakeFixedSizeArray(4);
            var sum = AddArrayElementsPrimitive.Create(root.BlockDiagram);
            // Only the outer dimension is fixed-size; the expected result has no fixed size left
            // at any level.
            sum.NumericArrayTerminal.DataType = PFTypes.Int32.MakeArray(1).MakeFixedSizeArray(2);
            // Constants are exempt, so this one keeps its fixed-size type.
            var constant = Constant.Create(root.BlockDiagram, null, fixedArray);
            // This primitive, resource id 3135, is one of the two exempt legacy primitives, so its
            // terminal keeps the fixed-size type.
            var keeper = LegacyPrimitive.Create(root.BlockDiagram, "keeper", 3135, true, false, 1);
            keeper.Terminals[0].DataType = fixedArray;

            TestGraph.Run(new FixedSizeArrayRemover(), root);

            Assert.Equal(PFTypes.Int32.MakeArray(1).MakeArray(1), sum.NumericArrayTerminal.DataType);
            Assert.True(constant.DataType.IsFixedSizeArray());
            Assert.True(keeper.Terminals[0].DataType.IsFixedSizeArray());
        }

        [Fact]
        public void InheritedFeedbackNodes_AreInitializedWithADefaultConstant()
        {
            var root = TestGraph.NewRoot();
            var inherited = FeedbackInputNode.Create(root.BlockDiagram, InitStyle.Inherited);
            inherited.OutputNode.InitTerminal.DataType = PFTypes.Int32;
            // A node with Feedback init style must get no generated initializer; only Inherited
            // style does.
            var explicitInit = FeedbackInputNode.Create(root.BlockDiagram, InitStyle.Feedback);

            TestGraph.Run(new WireFeedbackNodeInitializer(), root);

            var init = (Constant)inherited.OutputNode.InitTerminal.GetImmediateSourceTerminal().ParentNode;
            // The generated constant holds 0 and takes its type from the init terminal.
            Assert.Equal(0, init.Value);
            Assert.Equal(PFTypes.Int32, init.DataType);
            Assert.False(explicitInit.OutputNode.InitTerminal.IsConnected);
        }

        [Fact]
        public void TrigWordLengthLimit_IsRaisedTo35_NeverLowered()
        {
            var root = TestGraph.NewRoot();
            var low = SinePrimitive.Create(root.BlockDiagram);
            // 20 is below the limit and is raised to 35; 40 is above it and stays 40. The root's
            // own parameters also end up at 35.
            low.SetFixedPointParameters(new FixedPointParameters { MaximumTrigFunctionWordLength = 20 });
            var high = CosinePrimitive.Create(root.BlockDiagram);
            high.SetFixedPointParameters(new FixedPointParameters { MaximumTrigFunctionWordLength = 40 });

            TestGraph.Run(TrigWordLengthLimitRelaxation.Create(), root);

            Assert.Equal(35, root.GetFixedPointParameters().MaximumTrigFunctionWordLength);
            Assert.Equal(35, low.GetFixedPointParameters().MaximumTrigFunctionWordLength);
            Assert.Equal(40, high.GetFixedPointParameters().MaximumTrigFunctionWordLength);
        }

        [Fact]
        public void PanelAccessDuringRun_AddsAReserveFrameEnablingPanelUpdates()
        {
            // An indicator with no other access to its data item needs no reserve frame, so none
            // may be added.
            var quiet = TestGraph.NewRoot();
            TestGraph.Indicator(quiet.BlockDiagram, PFTypes.Int32, 0);
            TestGraph.Run(new EnableFrontPanelUpdatesOnReserveTransform(), quiet);
            Assert.Empty(quiet.BlockDiagram.Nodes.OfType<Frame>());

            var root = TestGraph.NewRoot();
            var indicator = TestGraph.Indicator(root.BlockDiagram, PFTypes.Int32, 0);
            // A second accessor to the indicator's data item, inside a frame, is what counts as
            // panel access during the run.
            DataAccessor.Create(Frame.Create(root.BlockDiagram).Diagram, ((DataAccessor)indicator.ParentNode).DataItem, Direction.Input);

            TestGraph.Run(new EnableFrontPanelUpdatesOnReserveTransform(), root);

            var frame = root.BlockDiagram.Nodes.OfType<Frame>().Single(f => f.GetCodeProcedure() == CodeProcedure.Reserve);
            var call = frame.Diagram.Nodes.OfType<MethodCall>().Single();
            Assert.Equal("NCGEnableFrontPanelUpdatesForVI", call.MethodType.GetName());
            var reference = (LegacyNode)call.InputTerminals.First().GetImmediateSourceTerminal().ParentNode;
            Assert.Equal("fpRefConst", reference.Resource);
            Assert.Equal(true, reference.Attributes["isThisVIRef"]);
        }

        [Fact]
        public void ReserveDependencies_GetStrictStaticReferences()
        {
            var root = TestGraph.NewRoot();
            var method = PFTypes.Factory.DefineFunction("callee").CreateType();
            // The dependency's runtime name and connector pane type must carry over unchanged onto
            // the generated reference node.
            var dependency = new SignatureDependency(new SpecAndQName(root.BuildSpec, ExtendedQualifiedName.CreateDefinitionName(new Core.QualifiedName("callee.gvi"), "app")), method);
            ReserveDependency.Add(root, new ReserveDependency("callee_runtime", dependency, method));

            TestGraph.Run(new AddStaticVIReferencesForReserveDependencies(), root);

            var reference = root.BlockDiagram.Nodes.OfType<StaticVIReferenceNode>().Single();
            Assert.Equal("callee_runtime", reference.RuntimeName);
            Assert.True(reference.IsStrict);
            Assert.Equal(method, reference.ReferencedVIConnectorPaneType);
        }
    }
}

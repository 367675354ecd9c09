using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices;
using System.Web.Script.Serialization;
using NationalInstruments.Compiler;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.Linking;
using NationalInstruments.NativeTarget.Compiler;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.NativeTarget.Runtime.Marshaling;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Compiler
{
    /// <summary>The DFIR serializer's JSON for small graphs, parsed back and checked.</summary>
    public class JSONSerializerTests
    {
        private static readonly QualifiedName Target = new QualifiedName("Target");

        /// <summary>
        /// Main.gvi: x (control) + 5 (constant) goes through a tunnel into a while loop and out again to
        /// y (indicator); the loop stops on a false constant.
        /// </summary>
        private static DfirRoot BuildGraph(out Constant five, out AddPrimitive add, out WhileLoop loop)
        {
            // Defined under "app", so the written VI name is "app::Main.gvi" without the Target
            // prefix.
            var name = ExtendedQualifiedName.CreateDefinitionName(QualifiedName.Join(Target, new QualifiedName("Main.gvi")), "app");
            var root = DfirRoot.Create(new SpecAndQName(new BuildSpec(null, "app", null, null, name), name));
            var diagram = root.BlockDiagram;
            var x = DataAccessor.Create(diagram, DataItem.Create(root, "x", PFTypes.Int32, 0, DataItemConnectorPaneConfiguration.Control), Direction.Output);
            var y = DataAccessor.Create(diagram, DataItem.Create(root, "y", PFTypes.Int32, 1, DataItemConnectorPaneConfiguration.Indicator), Direction.Input);
            five = Constant.Create(diagram, 5);
            add = AddPrimitive.Create(diagram);
            // Every terminal of the add is typed Int32, matching the two data items it sits
            // between.
            foreach (var terminal in add.Terminals)
            {
                terminal.DataType = PFTypes.Int32;
            }
            loop = WhileLoop.Create(diagram);
            var tunnelIn = Tunnel.Create(loop, Direction.Input);
            var tunnelOut = Tunnel.Create(loop, Direction.Output);
            var stop = Constant.Create(loop.Diagram, false);
            // StopIfTrue fed a false constant. The condition becomes the third border node
            // ("cond") after the two tunnels, and this wire is one of the loop diagram's two.
            WiringHelpers.WireTogether(stop.OutputTerminal, loop.CreateLoopCondition(LoopConditionType.StopIfTrue).GetInnerTerminal(0, 0));
            WiringHelpers.WireTogether(x.Terminal, add.XTerminal);
            WiringHelpers.WireTogether(five.OutputTerminal, add.YTerminal);
            WiringHelpers.WireTogether(add.XPlusYTerminal, tunnelIn.GetOuterTerminal(0));
            // The inner ends of the tunnels are joined directly. This is the loop diagram's second
            // wire.
            WiringHelpers.WireTogether(tunnelIn.GetInnerTerminal(0, 0), tunnelOut.GetInnerTerminal(0, 0));
            WiringHelpers.WireTogether(tunnelOut.GetOuterTerminal(0), y.Terminal);
            return root;
        }

        /// <summary>
        /// Runs the serializer to completion with no connector pane mapping. JavaScriptSerializer
        /// turns JSON objects into dictionaries, arrays into object[] and small whole numbers into
        /// int.
        /// </summary>
        private static Dictionary<string, object> Serialize(JSONSerializer serializer, DfirRoot root)
        {
            serializer.SerializeAsync(root, null, null).GetAwaiter().GetResult();
            return (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(serializer.JsonString.ToString());
        }

        private static IEnumerable<Dictionary<string, object>> Objects(object array) => ((object[])array).Cast<Dictionary<string, object>>();

        /// <summary>
        /// A missing key gives an empty list, so a node without inputs or outputs compares equal to
        /// none.
        /// </summary>
        private static IEnumerable<int> TerminalIds(Dictionary<string, object> node, string key) =>
            node.TryGetValue(key, out var terminals) ? Objects(terminals).Select(t => (int)t["I"]) : Enumerable.Empty<int>();

        [Fact]
        public void Serialize_SmallGraph_WritesTheVIWithItsDataItemsNodesStructureAndWires()
        {
            var root = BuildGraph(out var five, out var add, out var loop);
            using (var serializer = new JSONSerializer(Target))
            {
                var vi = Serialize(serializer, root);

                Assert.Equal("vi", vi["t"]);
                Assert.Equal("app::Main.gvi", vi["name"]);
                Assert.Equal(new[] { "x", "y" }, Objects(vi["I"]).Select(i => (string)i["n"]));
                Assert.Equal(new[] { 0, 1 }, Objects(vi["I"]).Select(i => (int)i["i"]));

                var diagram = Objects(vi["D"]).Single();
                var nodes = Objects(diagram["N"]).ToList();
                // Nodes are written in the order they were created. Wires go to "W", not "N".
                Assert.Equal(new[] { "data", "data", "constant", "primitive", "while" }, nodes.Select(n => (string)n["t"]));
                var primitive = nodes[3];
                Assert.Equal(add.ResourceId, (int)primitive["p"]);
                // "i" lists the input terminal ids in InputTerminals order, and "o" lists the
                // outputs.
                Assert.Equal(add.InputTerminals.Select(t => t.UniqueId), TerminalIds(primitive, "i"));
                Assert.Equal(new[] { add.XPlusYTerminal.UniqueId }, TerminalIds(primitive, "o"));

                // The loop holds its own diagram (with the stop constant and its wire) and its border nodes.
                var whileLoop = nodes[4];
                // "c" holds the condition type as its enum integer.
                Assert.Equal((int)LoopConditionType.StopIfTrue, (int)whileLoop["c"]);
                var loopDiagram = Objects(whileLoop["D"]).Single();
                Assert.Equal(new[] { "constant" }, Objects(loopDiagram["N"]).Select(n => (string)n["t"]));
                Assert.Equal(2, Objects(loopDiagram["W"]).Count());
                Assert.Equal(new[] { "tnl", "tnl", "cond" }, Objects(whileLoop["B"]).Select(b => (string)b["t"]));

                // Each wire of the block diagram lists the terminal feeding it, then the terminals it feeds.
                var expectedWires = root.BlockDiagram.Nodes.OfType<Wire>()
                    .Select(w => new[] { w.SourceTerminal.ConnectedTerminal.UniqueId }.Concat(w.SinkTerminals.Select(s => s.ConnectedTerminal.UniqueId)).ToArray());
                // Expected in BlockDiagram.Nodes order. Each wire id is that of the node terminal
                // it connects to, not the wire's own terminal.
                Assert.Equal(expectedWires, Objects(diagram["W"]).Select(w => ((object[])w["T"]).Cast<int>().ToArray()));
            }
        }

        [Fact]
        public void MarshalValue_WritesTheConstantWhoseIdTheJsonHolds()
        {
            var root = BuildGraph(out var five, out var add, out var loop);
            using (var serializer = new JSONSerializer(Target))
            {
                var vi = Serialize(serializer, root);
                var constant = Objects(Objects(vi["D"]).Single()["N"]).First(n => (string)n["t"] == "constant");
                // "o" of the constant holds its output terminal id, while "v" holds an id for
                // MarshalValue rather than the value 5.
                Assert.Equal(new[] { five.OutputTerminal.UniqueId }, TerminalIds(constant, "o"));

                var library = NativeCompilerLibrary.Instance;
                using (var type = NativeDataType.FromNIType(PFTypes.Int32, JsonTypeSerialization.Default, library))
                {
                    // AllocHGlobal leaves the bytes as they were, so the first 8 are zeroed before
                    // the Int32 is written. 16 bytes leave room to spare.
                    IntPtr buffer = Marshal.AllocHGlobal(16);
                    try
                    {
                        Marshal.WriteInt64(buffer, 0);
                        serializer.MarshalValue((int)constant["v"], buffer, type.TdrPointer);
                        Assert.Equal(5, new NativeMarshal(library, JsonTypeSerialization.Default).Read(buffer, type.TdrPointer));
                    }
                    finally
                    {
                        Marshal.FreeHGlobal(buffer);
                    }
                }
            }
        }

        [Fact]
        public void Serialize_SubVICall_NamesTheCalleeAndItsTerminalsByConnectorPane()
        {
            var calleeName = ExtendedQualifiedName.CreateDefinitionName(QualifiedName.Join(Target, new QualifiedName("Callee.gvi")), "lib");
            var callee = DfirRoot.Create(new SpecAndQName(new BuildSpec(null, "lib", null, null, calleeName), calleeName));
            DataItem.Create(callee, "a", PFTypes.Int32, 0, DataItemConnectorPaneConfiguration.Control);
            DataItem.Create(callee, "b", PFTypes.Int32, 1, DataItemConnectorPaneConfiguration.Indicator);
            var function = PFTypes.Factory.DefineFunction("Callee.gvi");
            function.DefineParameter(PFTypes.Int32, "a", NIParameterPassingRule.Required, NIParameterPassingRule.NotAllowed);
            function.DefineParameter(PFTypes.Int32, "b", NIParameterPassingRule.NotAllowed, NIParameterPassingRule.Reference);
            callee.MethodType = function.CreateType();

            var root = BuildGraph(out var five, out var add, out var loop);
            // Only the callee's first terminal is wired, from the add's result.
            var call = MethodCall.Create(root.BlockDiagram, callee);
            WiringHelpers.WireTogether(add.XPlusYTerminal, call.Terminals[0]);
            // The signature callback yields null. The mapping knows the callee only through the
            // explicit update below.
            var mapping = new NativeConnectorPaneInfoMapping((name, signature) => System.Threading.Tasks.Task.FromResult<NativeCompileSignature>(null));
            // Pane setting 7 comes out as "CF", and per-terminal settings 1 and 2 come out as
            // "PT", in the order of the names.
            mapping.UpdateConnectorPaneInfoAsync(calleeName, new ConnectorPaneSettings(7), new uint[] { 1, 2 }, new[] { "a", "b" }, 0).GetAwaiter().GetResult();
            using (var serializer = new JSONSerializer(Target))
            {
                serializer.SerializeAsync(root, mapping, null).GetAwaiter().GetResult();
                var vi = (Dictionary<string, object>)new JavaScriptSerializer().DeserializeObject(serializer.JsonString.ToString());
                var subVI = Objects(Objects(vi["D"]).Single()["N"]).Single(n => (string)n["t"] == "subvi");

                Assert.Equal("lib::Callee.gvi", subVI["name"]);
                Assert.Equal(7, (int)subVI["CF"]);
                var terminals = Objects(subVI["P"]).ToList();
                Assert.Equal(call.Terminals.Select(t => t.UniqueId), terminals.Select(t => (int)t["I"]));
                Assert.Equal(new[] { "a", "b" }, terminals.Select(t => (string)t["N"]));
                // "i" is the connector pane index given when the callee's data items were made.
                Assert.Equal(new[] { 0, 1 }, terminals.Select(t => (int)t["i"]));
                // The output passed by reference gets the reference bit on top of its connector pane settings.
                Assert.Equal(new[] { 1, 2 | 2048 }, terminals.Select(t => (int)t["PT"]));
            }
        }

        [Fact]
        public void Serialize_PairedNodes_AreWrittenOnce_AndCaseRangesInOrder()
        {
            var root = BuildGraph(out var five, out var add, out var loop);
            var diagram = root.BlockDiagram;
            var forLoop = ForLoop.Create(diagram);
            // The loop count is wired from the same constant that already feeds the add.
            var count = LoopMax.Create(forLoop);
            // Only the right end is created. The left end is reached through
            // AssociatedLeftShiftRegister, and both go into one "shft" object with the left under
            // "l".
            var shiftRegister = RightShiftRegister.Create(forLoop);
            var feedback = FeedbackInputNode.Create(forLoop.Diagram, InitStyle.Feedback);
            // The feedback init node gets no entry of its own in "B". It shows up only as the "x"
            // index shared by the loop and the feedback node.
            feedback.InitBorderNode = FeedbackInitNode.Create(forLoop);
            var caseStructure = CaseStructure.Create(diagram, 2);
            // Ranges are added out of order, 7 before 1..3. Each is written as a one-key object
            // whose key is the range text.
            caseStructure.Selector.AddRange(new CaseRange(7), 1);
            caseStructure.Selector.AddRange(new CaseRange(1, 3), 0);
            WiringHelpers.WireTogether(five.OutputTerminal, count.GetOuterTerminal(0));
            using (var serializer = new JSONSerializer(Target))
            {
                var nodes = Objects(Objects(Serialize(serializer, root)["D"]).Single()["N"]).ToList();

                // One object per shift register holding both ends, and the loop's feedback index shared with its feedback node.
                var loopJson = nodes.Single(n => (string)n["t"] == "for");
                Assert.Equal(new[] { "max", "shft" }, Objects(loopJson["B"]).Select(b => (string)b["t"]));
                var register = Objects(loopJson["B"]).Single(b => (string)b["t"] == "shft");
                var left = (Dictionary<string, object>)register["l"];
                // The left register's terminal ids: inputs first, then outputs.
                Assert.Equal(shiftRegister.AssociatedLeftShiftRegister.Terminals.Select(t => t.UniqueId), TerminalIds(left, "i").Concat(TerminalIds(left, "o")));
                var feedbackJson = Objects(Objects(loopJson["D"]).Single()["N"]).Single();
                Assert.Equal("feedback", feedbackJson["t"]);
                Assert.Equal((int)loopJson["x"], (int)feedbackJson["x"]);

                var caseJson = nodes.Single(n => (string)n["t"] == "case");
                var selector = Objects(caseJson["B"]).Single(b => (string)b["t"] == "sel");
                Assert.Equal(new[] { "1..3", "7" }, Objects(selector["r"]).Select(r => r.Keys.Single()));
            }
        }

        [Fact]
        public void Serialize_PrimitiveWithAnOverriddenTerminal_WritesItsConcreteModes()
        {
            var root = BuildGraph(out var five, out var add, out var loop);
            // Default overflow is written as its concrete mode, HardClip. The quantization mode is
            // written as given.
            add.XPlusYTerminal.Override(PFTypes.Int32, OverflowMode.Default, QuantizationMode.RoundToNegInfinity);
            using (var serializer = new JSONSerializer(Target))
            {
                var vi = Serialize(serializer, root);
                var primitive = Objects(Objects(vi["D"]).Single()["N"]).First(n => (string)n["t"] == "primitive");
                Assert.Equal((int)OverflowMode.HardClip, (int)primitive["w"]);
                Assert.Equal((int)QuantizationMode.RoundToNegInfinity, (int)primitive["W"]);
            }
        }

        [Fact]
        public void Serialize_OrderConnections_AreListedOnNodesAndWires_AndTheJsonStaysValid()
        {
            var root = BuildGraph(out var five, out var add, out var loop);
            // The constant's output connects to the wire carrying it to the add.
            var wire = (Wire)five.OutputTerminal.ConnectedTerminal.ParentNode;
            // One order connection starts from a node and one from a wire. Each source lists its
            // target's UniqueId under "O".
            Node.CreateOrderConnection(five, loop);
            Node.CreateOrderConnection(wire, add);
            using (var serializer = new JSONSerializer(Target))
            {
                var vi = Serialize(serializer, root);
                var diagram = Objects(vi["D"]).Single();
                var constant = Objects(diagram["N"]).First(n => (string)n["t"] == "constant");
                Assert.Equal(five.UniqueId, (int)constant["U"]);
                Assert.Equal(new object[] { loop.UniqueId }, (object[])constant["O"]);

                // Only the wire with an order connection carries "U", so Single finds it.
                var serializedWire = Objects(diagram["W"]).Single(w => w.ContainsKey("U"));
                Assert.Equal(wire.UniqueId, (int)serializedWire["U"]);
                Assert.Equal(new object[] { add.UniqueId }, (object[])serializedWire["O"]);
            }
        }
    }
}

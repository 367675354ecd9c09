using System.Linq;
using NationalInstruments.DataTypes;
using NationalInstruments.DataValues;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Compiler.Dfir;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Dfir
{
    /// <summary>
    /// The copy must be functionally equivalent and wired to its own ears, never to the original's.
    /// </summary>
    public class NativeTimedLoopTests
    {
        [Fact]
        public void Copy_KeepsTimingAndOneEarPerSide_AndCopiesWiredContents()
        {
            var root = DfirRoot.Create();
            var loop = NativeTimedLoop.Create(root.BlockDiagram, "alarm", "src", "2", true, false);
            var constant = Constant.Create(loop.Diagram, 5, PFTypes.Int32);
            // The reader is wired to the left ear's inner terminal, so the copy has to rebuild
            // that wire against the copied ear.
            WiringHelpers.WireTogether(loop.LeftEar.GetInnerTerminal(0, 0), PropertyNode.Create(loop.Diagram, NativeTimedLoopPrivateData.Type).InstanceInTerminal);

            var copy = (NativeTimedLoop)loop.Copy(root.BlockDiagram, new NodeCopyInfo());

            Assert.True(copy.IsFunctionallyEquivalentTo(loop));
            // A copy has exactly two border nodes, left ear first, then right ear.
            Assert.Equal(new[] { copy.LeftEar, copy.RightEar }, copy.BorderNodes.Cast<NativeTimedLoopEar>());
            Assert.True(copy.LeftEar.IsLeftEar && !copy.RightEar.IsLeftEar);
            Assert.Equal(NativeTimedLoopPrivateData.Type, copy.LeftEar.GetOuterTerminal(0).DataType);
            Assert.Equal(5, copy.Diagram.Nodes.OfType<Constant>().Single().Value);
            var copiedReader = copy.Diagram.Nodes.OfType<PropertyNode>().Single();
            Assert.Same(copy.LeftEar.GetInnerTerminal(0, 0), copiedReader.InstanceInTerminal.GetImmediateSourceTerminal());
            // Copying must not add or drop nodes inside the loop.
            Assert.Equal(loop.Diagram.Nodes.Count, copy.Diagram.Nodes.Count);
        }

        [Fact]
        public void PrivateData_RoundTripsThroughItsClusterValue_ByFieldName()
        {
            // With these defaults the left ear input reads back with period 1000, start -1,
            // priority 100 and Normal mode.
            var info = new NativeTimedLoopDefaultTimingSourceInfo(false, false, "alarm", "1 kHz Clock", "1");
            var data = NativeTimedLoopPrivateData.CreateLeftEarDefaultInput(info);
            var value = (ICluster)data.BuildValue();

            // The cluster's field names follow the type's field order, and reading it back looks
            // fields up by name.
            Assert.Equal(NativeTimedLoopPrivateData.Type.GetFields().Select(f => f.GetName()), value.Names);
            Assert.Equal(PFTypes.Int64, NativeTimedLoopPrivateData.GetFieldType(NativeTimedLoopPrivateData.PeriodFieldName));

            var back = NativeTimedLoopPrivateData.CreateFromOutputData(value);
            Assert.Equal(1000L, back.Period);
            Assert.Equal(-1L, back.Start);
            Assert.Equal(100, back.Priority);
            Assert.Equal("alarm", back.StructureName);
            Assert.Equal(NativeTimedLoopMode.Normal, back.Mode);

            // The right ear default differs from the left only in asserting DoNotChange mode.
            var noChange = NativeTimedLoopPrivateData.CreateRightEarDefaultInput(info);
            Assert.Equal(NativeTimedLoopMode.DoNotChange, noChange.Mode);
        }
    }
}

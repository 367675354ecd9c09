using NationalInstruments.DataTypes;
using NationalInstruments.DataValues;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Flattening
{
    /// <summary>Types and values flattened for the runtime by the flattener and unflattened again.</summary>
    public class NITypeFlattenerTests
    {
        [Fact]
        public void FlattenedTypeAndValue_UnflattenToTheValue()
        {
            var type = PFTypes.Factory.DefineCluster()
                .DefineField(PFTypes.String, "name")
                .DefineField(PFTypes.Int32.MakeArray(1), "counts")
                .CreateType();
            var value = new DynamicCluster(new[] { "name", "counts" }, new object[] { "pump", new[] { 3, 1, 4 } });

            using (var flattener = new NITypeFlattener())
            {
                string flatType = flattener.CreateRuntimeTypeString(type, null);
                string flatValue = flattener.CreateRuntimeValueString(type, value);
                var back = (ICluster)flattener.UnflattenToManagedData(flatType, flatValue);

                Assert.Equal("pump", back[0]);
                Assert.Equal(new[] { 3, 1, 4 }, back[1]);
            }
        }
    }
}

using System;
using NationalInstruments.DataTypes;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.Restricted.NativeTarget;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Flattening
{
    /// <summary>Types flattened by the engine's flattener and read back.</summary>
    public class NITypeFlattenerInteropTests
    {
        /// <summary>
        /// A cluster of a string, a 1-D double array and a timestamp mixes variable-length and
        /// fixed-size fields.
        /// </summary>
        private static readonly NIType Reading = PFTypes.Factory.DefineCluster()
            .DefineField(PFTypes.String, "channel")
            .DefineField(PFTypes.Double.MakeArray(1), "samples")
            .DefineField(PFTypes.Timestamp, "taken")
            .CreateType();

        /// <summary>
        /// The type as JSON in the runtime type info form, the input the flattener reads.
        /// </summary>
        private static string Json(NIType type) => JsonTypeSerialization.Default.BasicTypeFromNIType(type, NativeDataType.RuntimeTypeInfo);

        [Fact]
        public void FlatType_AndFlatTypedVariant_UnflattenToTheTypeThatWasFlattened()
        {
            // The null context is enough to flatten and read back types.
            var context = NativeLVContext.NullContext;
            var serializer = new NativeJsonTypeSerialization();

            byte[] flatType = NITypeFlattenerInterop.FlattenJsonEncodedType(context, Json(Reading), string.Empty);
            Assert.Equal(Reading, NITypeFlattenerInterop.Unflatten(context, serializer, flatType));

            byte[] flatVariant = NITypeFlattenerInterop.FlattenJsonEncodedTypeAsTypedVariant(context, Json(Reading), string.Empty, 20);
            Assert.Equal(Reading, NITypeFlattenerInterop.ExtractTypeFromFlattenedVariant(context, serializer, flatVariant));
        }

        [Fact]
        public void BytesThatAreNoFlatType_AndJsonThatIsNoType_AreRefused()
        {
            var context = NativeLVContext.NullContext;
            // Bytes that are no flat type throw ArgumentException for both reads, and so does JSON
            // cut off after its first key.
            Assert.Throws<ArgumentException>(() => NITypeFlattenerInterop.Unflatten(context, null, new byte[] { 1, 2, 3 }));
            Assert.Throws<ArgumentException>(() => NITypeFlattenerInterop.ExtractTypeFromFlattenedVariant(context, null, new byte[] { 1, 2, 3 }));
            Assert.Throws<ArgumentException>(() => NITypeFlattenerInterop.FlattenJsonEncodedType(context, "{\"kind\":", string.Empty));
        }
    }
}

using System;
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.DataValues;
using NationalInstruments.NativeTarget.Runtime;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Flattening
{
    /// <summary>
    /// Types and values flattened for the runtime by the target compiler's type serializer and unflattened by the
    /// execution target's, as the host composes them.
    /// </summary>
    public class TargetTypeSerializerTests
    {
        /// <summary>
        /// Unix epoch in UTC; the timestamp check counts whole seconds from here.
        /// </summary>
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>The target's type serializers as the host gets them: the compiler's (the flattener) and the execution target's.</summary>
        private sealed class Serializers : IDisposable
        {
            /// <summary>
            /// One host over the flattener's assembly supplies both the compiler's and the
            /// execution target's serializer.
            /// </summary>
            private readonly PluginHost _host = new PluginHost(typeof(NITypeFlattener).Assembly);

            public Serializers()
            {
                // These casts fail if the host composes other types for these services.
                Compiler = (NITypeFlattener)_host.Compiler.TargetTypeSerializer;
                ExecutionTarget = (NativeExecutionTarget)_host.TargetServices.ExecutionTarget;
            }

            public NITypeFlattener Compiler { get; }

            public NativeExecutionTarget ExecutionTarget { get; }

            public ITargetTypeSerializer Target => ExecutionTarget.TargetTypeSerializer;

            /// <summary>Flattens through the compiler's serializer; the value the execution target unflattens, and the type unflattened.</summary>
            public (object Value, NIType Type) RoundTrip(NIType type, object value)
            {
                // The flat type is base64; the compiler flattens the value, the execution target
                // unflattens it, and the type string is decoded and unflattened separately.
                string flatType = Compiler.CreateRuntimeTypeString(type, null);
                object back = Target.UnflattenToManagedData(flatType, Compiler.CreateRuntimeValueString(type, value));
                var json = _host.Composition.GetSharedExportedValue<IJsonTypeSerialization>();
                return (back, NITypeFlattener.Unflatten(ExecutionTarget.LVContext, json, Convert.FromBase64String(flatType)));
            }

            public void Dispose() => _host.Dispose();
        }

        [Fact]
        public void Scalars_ComeBackAsTheirValues()
        {
            using (var serializers = new Serializers())
            {
                // A 250 ms fraction checks that sub-second precision survives.
                var time = new DateTime(2024, 5, 1, 12, 0, 0, 250, DateTimeKind.Utc);
                var colors = PFTypes.UInt16.MakeEnumeration("Red", "Green", "Blue");
                // long.MinValue checks the sign and the full 64 bits.
                Assert.Equal((object)long.MinValue, serializers.RoundTrip(PFTypes.Int64, long.MinValue).Value);
                Assert.Equal((object)true, serializers.RoundTrip(PFTypes.Boolean, true).Value);
                // An enumeration over UInt16 comes back as ushort 2, not int, and its type keeps
                // its item names.
                Assert.Equal((object)(ushort)2, serializers.RoundTrip(colors, 2).Value);
                Assert.Equal(colors, serializers.RoundTrip(colors, 2).Type);
                // The fixed-point value comes back as a double.
                Assert.Equal((object)-2.75, serializers.RoundTrip(PFTypes.Factory.MakeFixedPointSpecifyWordLength(true, 16, 8), -2.75).Value);
                var stamp = (PrecisionDateTime)serializers.RoundTrip(PFTypes.Timestamp, time).Value;
                // The fraction counts 2^64 parts of a second: 250 ms is 0.25 × 2^64, which divided
                // by 2^64 and times 10,000,000 ticks gives 2,500,000 ticks.
                Assert.Equal(time, Epoch.AddSeconds(stamp.WholeSeconds).AddTicks((long)Math.Round(stamp.FractionalSeconds / Math.Pow(2, 64) * TimeSpan.TicksPerSecond)));
                // Complex single, double and fixed-point complex all come back as ComplexNumber.
                foreach (var complexType in new[] { PFTypes.ComplexSingle, PFTypes.ComplexDouble, PFTypes.Factory.MakeFixedPointSpecifyWordLength(true, 16, 8).PromoteRealToComplex() })
                {
                    var complex = (ComplexNumber)serializers.RoundTrip(complexType, new ComplexNumber(1.5, -0.25)).Value;
                    // 1.5 and -0.25 are exact in binary, so exact equality holds even in single
                    // precision.
                    Assert.Equal((1.5, -0.25), (complex.Real, complex.Imaginary));
                }
            }
        }

        [Fact]
        public void Strings_AndPaths_ComeBackWithEveryCharacter()
        {
            using (var serializers = new Serializers())
            {
                // Non-ASCII letters, quotes and a symbol check the encoding; an empty string must
                // come back empty.
                Assert.Equal("Grüße, \"Welt\" ✓", serializers.RoundTrip(PFTypes.String, "Grüße, \"Welt\" ✓").Value);
                Assert.Equal(string.Empty, serializers.RoundTrip(PFTypes.String, string.Empty).Value);
                // A path with a space must come back unchanged.
                Assert.Equal("/tmp/a b/c.txt", serializers.RoundTrip(PFTypes.Path, "/tmp/a b/c.txt").Value);
            }
        }

        [Fact]
        public void Arrays_ComeBackWithTheirShape()
        {
            using (var serializers = new Serializers())
            {
                // A 3×2 matrix: the two dimensions must survive, not only the six values.
                var matrix = new[,] { { 1.5, 2 }, { 3, 4 }, { 5, 6 } };
                var type = PFTypes.Double.MakeArray(2);
                var (value, backType) = serializers.RoundTrip(type, matrix);
                Assert.Equal(matrix, value);
                Assert.Equal(type, backType);
                // An empty string array comes back as an empty string[].
                Assert.Empty((string[])serializers.RoundTrip(PFTypes.String.MakeArray(1), new string[0]).Value);
            }
        }

        /// <summary>Clusters, nested ones too, unflattened by the execution target's serializer and by the compiler's own.</summary>
        [Fact]
        public void Clusters_ComeBackFieldByField_NestedOnesToo()
        {
            using (var serializers = new Serializers())
            {
                var inner = PFTypes.Factory.DefineCluster().DefineField(PFTypes.Boolean, "ok").DefineField(PFTypes.String.MakeArray(1), "tags").CreateType();
                var type = PFTypes.Factory.DefineCluster().DefineField(PFTypes.Int8, "n").DefineField(inner, "inner").CreateType();
                // Field values are given in the order the type declares its fields.
                var value = new DynamicCluster(new[] { "n", "inner" }, new object[] { (sbyte)-7, new DynamicCluster(new[] { "ok", "tags" }, new object[] { true, new[] { "a", "b" } }) });

                var (back, backType) = serializers.RoundTrip(type, value);

                var cluster = (ICluster)back;
                var innerBack = (ICluster)cluster[1];
                // Fields are read back by index: n at 0, inner at 1.
                Assert.Equal((object)(sbyte)-7, cluster[0]);
                Assert.Equal((object)true, innerBack[0]);
                Assert.Equal(new[] { "a", "b" }, innerBack[1]);
                Assert.Equal(type, backType);

                // The compiler's flattener reads its own flat value back as well.
                var fromCompiler = (ICluster)serializers.Compiler.UnflattenToManagedData(
                    serializers.Compiler.CreateRuntimeTypeString(type, null), serializers.Compiler.CreateRuntimeValueString(type, value));
                Assert.Equal((object)(sbyte)-7, fromCompiler[0]);
                Assert.Equal(new[] { "a", "b" }, ((ICluster)fromCompiler[1])[1]);
            }
        }

        [Fact]
        public void Variants_ComeBackWithTheirTypeAndData_AnEmptyOneEmpty()
        {
            using (var serializers = new Serializers())
            {
                var carried = PFTypes.Factory.DefineCluster().DefineField(PFTypes.Int32, "a").DefineField(PFTypes.String, "b").CreateType();
                // The variant carries the cluster {3, "x"} with its own type, which must come back
                // as well.
                var variant = (NIVariant)serializers.RoundTrip(PFTypes.Variant, new NIVariant(new DynamicCluster(new[] { "a", "b" }, new object[] { 3, "x" }), carried)).Value;
                Assert.Equal(carried, variant.Type);
                Assert.Equal((object)"x", ((ICluster)variant.Data)[1]);
                // A null variant comes back as null.
                Assert.Null(serializers.RoundTrip(PFTypes.Variant, null).Value);
            }
        }

        [Fact]
        public void Refnums_ComeBackAsTheirRefnumTypes_InsideClustersToo()
        {
            using (var serializers = new Serializers())
            {
                var dotNet = typeof(System.Text.StringBuilder).ConvertDotNetTypeToNITypeDeprecated();
                foreach (var type in new[] { PFTypes.MakeQueue(PFTypes.Int32), dotNet })
                {
                    // A queue and a .NET refnum both flatten as the 32-bit value 5 and come back
                    // as uint.
                    var (value, backType) = serializers.RoundTrip(type, 5u);
                    Assert.Equal((object)5u, value);
                    Assert.Equal(type, backType);
                }
                var holder = PFTypes.Factory.DefineCluster().DefineField(dotNet, "d").CreateType();
                // A refnum field inside a cluster keeps its type.
                Assert.Equal(holder, serializers.RoundTrip(holder, new DynamicCluster(new[] { "d" }, new object[] { 5u })).Type);
            }
        }

        [Fact]
        public void AValueThatDoesNotMatchItsType_IsRefused()
        {
            using (var serializers = new Serializers())
            {
                string flatType = serializers.Compiler.CreateRuntimeTypeString(PFTypes.Int64, null);
                // Two bytes are too few for the eight an Int64 needs, so both serializers refuse
                // them.
                string tooShort = Convert.ToBase64String(new byte[] { 1, 2 });
                Assert.Throws<NIErrorException>(() => serializers.Target.UnflattenToManagedData(flatType, tooShort));
                Assert.Throws<NIErrorException>(() => serializers.Compiler.UnflattenToManagedData(flatType, tooShort));
                // 300 is outside Int8's range of -128 to 127, so flattening throws.
                Assert.Throws<OverflowException>(() => serializers.Compiler.CreateRuntimeValueString(PFTypes.Int8, 300));
            }
        }
    }
}

using System;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.DataTypes;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.NativeTarget.Runtime.Engine;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Refnums
{
    /// <summary>.NET refnum types written for the engine by the host's type serialization and read back, through the plug-in's .NET refnum helper.</summary>
    public class RefnumNITypeHelperTests
    {
        private static CompositionHost NewHost() => new CompositionHost(typeof(CoreRefnumNativeExecutionHelper).Assembly);

        /// <summary>The engine's type text of <paramref name="type"/>, and the NIType the runtime side makes of that engine type.</summary>
        private static (string Text, NIType Back) RoundTrip(CompositionHost host, NIType type)
        {
            // The cast requires the host to export the native serialization.
            var serializer = (NativeJsonTypeSerialization)host.GetSharedExportedValue<IJsonTypeSerialization>();
            // The native type is disposed on leaving, so its text and the visitor's result are
            // read inside the block.
            using (var native = NativeDataType.FromNIType(type, serializer, NativeExecutionLibrary.Instance))
            {
                var visitor = new NativeDataTypeToNITypeVisitor(serializer);
                visitor.Visit(native);
                // The text is looked up by the native type's pointer in the engine, not built from
                // the NIType.
                return (NativeEngine.Instance.FindType(native.TdrPointer).Text, visitor.NIType);
            }
        }

        [Fact]
        public void DotNetRefnums_NameTheirType_AndAnUnknownTypeIsUnset()
        {
            using (var host = NewHost())
            {
                NIType uri = RoundTrip(host, typeof(Uri).ConvertDotNetTypeToNITypeDeprecated()).Back;
                Assert.Equal("System.Uri", uri.GetName());
                // The round trip keeps Uri's full assembly name, not just the type name.
                Assert.Equal(typeof(Uri).Assembly.FullName, DotNetTypeParseHelperDeprecated.GetAssemblyFullName(uri));

                var helper = host.GetExports<IRefnumNativeDataTypeToNITypeExecutionHelper>().Select(e => e.Value).OfType<DotNetRefnumNativeDataTypeToNITypeExecutionHelper>().Single();
                // A type text naming an assembly that cannot be loaded still makes a native type.
                using (var unknown = new NativeDataType(NativeEngine.Instance.NewType("{\"kind\":\"Refnum\",\"name\":\"DotNet\",\"assemblyQualifiedName\":\"No.Such.Type, Nowhere\"}"), NativeExecutionLibrary.Instance))
                {
                    // The helper gives NIType.Unset for a type it cannot resolve.
                    Assert.Equal(NIType.Unset, helper.GetNIType(unknown, null));
                }
            }
        }
    }
}

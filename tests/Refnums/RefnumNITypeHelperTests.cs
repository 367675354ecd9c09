using System;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.NativeTarget.Runtime.Engine;
using NationalInstruments.NativeTarget.Tests.ActiveX;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Refnums
{
    /// <summary>Refnum types written for the engine by the host's type serialization and read back, through the plug-in's refnum helpers.</summary>
    [Collection("Type library registry")]
    public class RefnumNITypeHelperTests
    {
        private static CompositionHost NewHost() => new CompositionHost(typeof(CoreRefnumNativeExecutionHelper).Assembly);

        /// <summary>The engine's type text of <paramref name="type"/>, and the NIType the runtime side makes of that engine type.</summary>
        private static (string Text, NIType Back) RoundTrip(CompositionHost host, NIType type)
        {
            var serializer = (NativeJsonTypeSerialization)host.GetSharedExportedValue<IJsonTypeSerialization>();
            using (var native = NativeDataType.FromNIType(type, serializer, NativeExecutionLibrary.Instance))
            {
                var visitor = new NativeDataTypeToNITypeVisitor(serializer);
                visitor.Visit(native);
                return (NativeEngine.Instance.FindType(native.TdrPointer).Text, visitor.NIType);
            }
        }

        [Fact]
        public void CoreRefnums_GoToTheEngineWithTheirKind_AndComeBackWithTheirElementTypes()
        {
            using (var host = NewHost())
            {
                foreach (var type in new[]
                {
                    PFTypes.MakeQueue(PFTypes.Int32), PFTypes.MakeNotifier(PFTypes.String), PFTypes.MakeDataValueReference(PFTypes.Double),
                    PFTypes.MakeExternalDataValueReference(PFTypes.MakeQueue(PFTypes.Boolean)), DfirTypes.VIRefnum, PFTypes.GenericRefnum,
                })
                {
                    Assert.Equal(type, RoundTrip(host, type).Back);
                }
                Assert.Contains("\"refnumKind\":\"Queue\"", RoundTrip(host, PFTypes.MakeQueue(PFTypes.Int32)).Text);
                Assert.Contains("\"refnumKind\":\"DataValueReference\",\"refnumInfo\":\"1\"", RoundTrip(host, PFTypes.MakeExternalDataValueReference(PFTypes.Double)).Text);
                Assert.Contains("\"executionReference\":\"VirtualInstrument\"", RoundTrip(host, DfirTypes.VIRefnum).Text);
                Assert.Contains("\"refnumKind\":\"AsynchronousChannel\"", RoundTrip(host, DfirTypes.MakeAsyncChannelType(PFTypes.Int32, PFTypes.Boolean)).Text);
            }
        }

        [Fact]
        public void DotNetRefnums_NameTheirType_AndAnUnknownTypeIsUnset()
        {
            using (var host = NewHost())
            {
                NIType uri = RoundTrip(host, typeof(Uri).ConvertDotNetTypeToNITypeDeprecated()).Back;
                Assert.Equal("System.Uri", uri.GetName());
                Assert.Equal(typeof(Uri).Assembly.FullName, DotNetTypeParseHelperDeprecated.GetAssemblyFullName(uri));

                var helper = host.GetExports<IRefnumNativeDataTypeToNITypeExecutionHelper>().Select(e => e.Value).OfType<DotNetRefnumNativeDataTypeToNITypeExecutionHelper>().Single();
                using (var unknown = new NativeDataType(NativeEngine.Instance.NewType("{\"kind\":\"Refnum\",\"name\":\"DotNet\",\"assemblyQualifiedName\":\"No.Such.Type, Nowhere\"}"), NativeExecutionLibrary.Instance))
                {
                    Assert.Equal(NIType.Unset, helper.GetNIType(unknown, null));
                }
            }
        }

        [Fact]
        public void ActiveXRefnum_GoesToTheEngineAsItsLibraryAndClass_AndComesBackAsTheClass()
        {
            Guid library = TypeLibraryRegistry.RegisterDescription("Greeter Library", "1.0", TypeLibraryRegistry.GreeterDescription);
            Guid iGreeter = new Guid("6f0e52a2-8f0b-4b1e-9d3c-000000000001"), greeter = new Guid("6f0e52a2-8f0b-4b1e-9d3c-0000000000c1");
            using (var host = NewHost())
            {
                NIType type = host.GetActiveXLibraryManager().CreateNITypeForActiveXClass(library, 1, 0, greeter, iGreeter);
                var (text, back) = RoundTrip(host, type);
                Assert.Contains("\"refnumKind\":\"ActiveX\",\"refnumInfo\":" + JsonTypeSerialization.Quote($"\\\"{{{library}}}\\\":1.0:\\\"{{{greeter}}}\\\":\\\"{{{iGreeter}}}\\\""), text);
                Assert.Equal(("Greeter", library, greeter, iGreeter), (back.GetName(), back.GetTypeLibraryGuid(), back.GetCoClassGuid(), back.GetInterfaceGuid()));
                Assert.Equal(type.GetFields().Select(f => f.GetName()), back.GetFields().Select(f => f.GetName()));
            }
        }
    }
}

using System;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.NativeTarget.Tests.ActiveX;
using NationalInstruments.Restricted.NativeTarget;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Refnums
{
    [Collection("Type library registry")]
    public class RefnumNITypeHelperTests
    {
        /// <summary>The engine type of <paramref name="typeText"/> turned back into an NIType by the first of the plug-in's helpers that takes it.</summary>
        private static NIType BackFromEngine(CompositionHost host, string typeText)
        {
            var serializer = host.GetSharedExportedValue<IJsonTypeSerialization>();
            using (var type = new NativeDataType(NativeExecutionLibrary.Instance.NativeInstance.Engine.NewType(typeText), NativeExecutionLibrary.Instance))
            {
                return host.GetExports<IRefnumNativeDataTypeToNITypeExecutionHelper>().Select(e => e.Value.GetNIType(type, serializer))
                    .FirstOrDefault(t => !t.IsUnset());
            }
        }

        private static NIType RoundTrip(CompositionHost host, NIType type)
        {
            var serializer = host.GetSharedExportedValue<IJsonTypeSerialization>();
            using (var native = NativeDataType.FromNIType(type, serializer, NativeExecutionLibrary.Instance))
            {
                return BackFromEngine(host, NativeExecutionLibrary.Instance.NativeInstance.Engine.FindType(native.TdrPointer).Text);
            }
        }

        [Fact]
        public void CoreRefnums_ComeBackFromTheEngine_WithTheirElementTypes()
        {
            using (var host = new CompositionHost(typeof(CoreRefnumNativeExecutionHelper).Assembly))
            {
                foreach (var type in new[]
                {
                    PFTypes.MakeQueue(PFTypes.Int32), PFTypes.MakeNotifier(PFTypes.String), PFTypes.MakeDataValueReference(PFTypes.Double),
                    PFTypes.MakeExternalDataValueReference(PFTypes.Double), DfirTypes.VIRefnum, PFTypes.GenericRefnum,
                })
                {
                    Assert.Equal(type, RoundTrip(host, type));
                }
            }
        }

        [Fact]
        public void DotNetRefnums_NameTheirType_AndAnUnknownTypeIsUnset()
        {
            using (var host = new CompositionHost(typeof(DotNetRefnumNativeDataTypeToNITypeExecutionHelper).Assembly))
            {
                NIType uri = BackFromEngine(host, "{\"kind\":\"Refnum\",\"name\":\"DotNet\",\"assemblyQualifiedName\":" + JsonTypeSerialization.Quote(typeof(Uri).AssemblyQualifiedName) + "}");
                Assert.Equal("System.Uri", uri.GetName());
                Assert.Equal(typeof(Uri).Assembly.FullName, DotNetTypeParseHelperDeprecated.GetAssemblyFullName(uri));
                Assert.Equal(NIType.Unset, BackFromEngine(host, "{\"kind\":\"Refnum\",\"name\":\"DotNet\",\"assemblyQualifiedName\":\"No.Such.Type, Nowhere\"}"));
            }
        }

        [Fact]
        public void ActiveXRefnum_GoesToTheEngineAsItsLibraryAndClass_AndComesBackAsTheClass()
        {
            Guid library = TypeLibraryRegistry.RegisterDescription("Greeter Library", "1.0", TypeLibraryRegistry.GreeterDescription);
            Guid iGreeter = new Guid("6f0e52a2-8f0b-4b1e-9d3c-000000000001"), greeter = new Guid("6f0e52a2-8f0b-4b1e-9d3c-0000000000c1");
            using (var host = new CompositionHost(typeof(ActiveXRefnumNativeExecutionJsonSerializerHelper).Assembly))
            {
                NIType type = host.GetActiveXLibraryManager().CreateNITypeForActiveXClass(library, 1, 0, greeter, iGreeter);
                var helper = host.GetExports<IRefnumNativeExecutionJSONSerializerHelper>().Select(e => e.Value).Single(h => h.HandlesRefnumType(type));
                var information = helper.GetNativeExecutionInformation(type);
                Assert.Equal(RefnumKind.ActiveX, information.Kind);
                Assert.Equal($"\\\"{{{library}}}\\\":1.0:\\\"{{{greeter}}}\\\":\\\"{{{iGreeter}}}\\\"", information.AdditionalStringToSerialize);

                // The engine's ActiveX refnum type carries that string; the plug-in makes the class again from it.
                NIType back = BackFromEngine(host, "{\"kind\":\"Refnum\",\"name\":\"ActiveX\",\"activeX\":" + JsonTypeSerialization.Quote(information.AdditionalStringToSerialize) + "}");
                Assert.Equal(("Greeter", library, greeter, iGreeter), (back.GetName(), back.GetTypeLibraryGuid(), back.GetCoClassGuid(), back.GetInterfaceGuid()));
                Assert.Equal(type.GetFields().Select(f => f.GetName()), back.GetFields().Select(f => f.GetName()));
            }
        }
    }
}

using System;
using System.Linq;
using System.Text;
using NationalInstruments.Composition;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Runtime;
using NationalInstruments.NativeTarget.Tests.ActiveX;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Refnums
{
    /// <summary>Each refnum kind flattened for the runtime by the target compiler's type serializer (as the host composes it) and unflattened.</summary>
    [Collection("Type library registry")]
    public class RefnumFlattenTests
    {
        [Fact]
        public void EachRefnumKind_ComesBackThroughItsHelper_AChannelAsAGenericRefnum()
        {
            Guid library = TypeLibraryRegistry.RegisterDescription("Greeter Library", "1.0", TypeLibraryRegistry.GreeterDescription);
            Guid iGreeter = new Guid("6f0e52a2-8f0b-4b1e-9d3c-000000000001"), greeter = new Guid("6f0e52a2-8f0b-4b1e-9d3c-0000000000c1");
            using (var host = new PluginHost(typeof(NITypeFlattener).Assembly))
            {
                NIType activeX = host.Composition.GetActiveXLibraryManager().CreateNITypeForActiveXClass(library, 1, 0, greeter, iGreeter);
                var same = new[]
                {
                    PFTypes.MakeQueue(PFTypes.Int32), PFTypes.MakeNotifier(PFTypes.String), PFTypes.MakeDataValueReference(PFTypes.Double),
                    PFTypes.MakeExternalDataValueReference(PFTypes.MakeQueue(PFTypes.Boolean)), DfirTypes.VIRefnum, PFTypes.GenericRefnum,
                    PFTypes.Occurrence, typeof(Uri).ConvertDotNetTypeToNITypeDeprecated(),
                };
                var builder = PFTypes.Factory.DefineCluster();
                for (int i = 0; i < same.Length; i++)
                {
                    builder.DefineField(same[i], "r" + i);
                }
                NIType type = builder.DefineField(activeX, "activeX").DefineField(DfirTypes.MakeAsyncChannelType(PFTypes.Int32, PFTypes.Boolean), "channel").CreateType();

                var flatType = Convert.FromBase64String(host.Compiler.TargetTypeSerializer.CreateRuntimeTypeString(type, null));
                var back = NITypeFlattener.Unflatten(((NativeExecutionTarget)host.TargetServices.ExecutionTarget).LVContext,
                    host.Composition.GetSharedExportedValue<IJsonTypeSerialization>(), flatType).GetFields().Select(f => f.GetDataType()).ToList();

                Assert.Equal(same, back.Take(same.Length));
                // The ActiveX class comes back with its library, version, class, interface and members (its library name is the one the engine gives).
                NIType activeXBack = back[same.Length];
                Assert.Equal(("Greeter", library, 1, 0, greeter, iGreeter), (activeXBack.GetName(), activeXBack.GetTypeLibraryGuid(), activeXBack.GetTypeLibraryMajorVersion(),
                    activeXBack.GetTypeLibraryMinorVersion(), activeXBack.GetCoClassGuid(), activeXBack.GetInterfaceGuid()));
                Assert.Equal(activeX.GetFields().Select(f => f.GetName()), activeXBack.GetFields().Select(f => f.GetName()));
                // An occurrence goes to the engine as the Core helper's refnum kind, not as a kind of its own.
                Assert.Contains("\"refnumKind\":\"Occurrence\"", Encoding.UTF8.GetString(flatType));
                // The channel helper writes its kind; no helper of the plug-in turns it back, so it is a generic refnum.
                Assert.Contains("\"refnumKind\":\"AsynchronousChannel\"", Encoding.UTF8.GetString(flatType));
                Assert.Equal(PFTypes.GenericRefnum, back[same.Length + 1]);
            }
        }
    }
}

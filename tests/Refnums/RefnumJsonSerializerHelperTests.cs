using System;
using System.Linq;
using NationalInstruments.Composition;
using NationalInstruments.DataTypes;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Runtime;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Refnums
{
    public class RefnumJsonSerializerHelperTests
    {
        /// <summary>The helper of the plug-in's exports that takes <paramref name="type"/>, as the type serialization asks them.</summary>
        private static RefnumNativeExecutionInformation Ask(CompositionHost host, NIType type) =>
            host.GetExports<IRefnumNativeExecutionJSONSerializerHelper>().Select(e => e.Value)
                .Single(h => h.HandlesRefnumType(type)).GetNativeExecutionInformation(type);

        [Fact]
        public void CoreAndChannelRefnums_GiveTheirKindAndExtraString()
        {
            using (var host = new CompositionHost(typeof(CoreRefnumNativeExecutionJsonSerializerHelper).Assembly))
            {
                // Ask uses Single, so exactly one helper must take each type; two helpers claiming
                // one type fail the test.
                Assert.Equal(RefnumKind.Queue, Ask(host, PFTypes.MakeQueue(PFTypes.Int32)).Kind);
                Assert.Equal(RefnumKind.Notifier, Ask(host, PFTypes.MakeNotifier(PFTypes.String)).Kind);
                Assert.Equal(RefnumKind.Occurrence, Ask(host, PFTypes.Occurrence).Kind);
                Assert.Equal(RefnumKind.GenericRefnum, Ask(host, PFTypes.GenericRefnum).Kind);
                // A queue carries no extra string: null, not empty.
                Assert.Null(Ask(host, PFTypes.MakeQueue(PFTypes.Int32)).AdditionalStringToSerialize);

                // Internal and external data value references share a kind; the extra string tells them apart.
                var internalReference = Ask(host, PFTypes.MakeDataValueReference(PFTypes.Double));
                var externalReference = Ask(host, PFTypes.MakeExternalDataValueReference(PFTypes.Double));
                Assert.Equal(RefnumKind.DataValueReference, internalReference.Kind);
                // Internal gives "0" and external "1"; the compiled edvr control's
                // "refnumInfo":"1" rests on this.
                Assert.Equal("0", internalReference.AdditionalStringToSerialize);
                Assert.Equal(RefnumKind.DataValueReference, externalReference.Kind);
                Assert.Equal("1", externalReference.AdditionalStringToSerialize);

                // A VI refnum is told apart by its execution reference class id.
                Assert.Equal(ExecutionReferenceNativeClassId.VirtualInstrument, Ask(host, DfirTypes.VIRefnum).ExecutionReferenceClassId);
                // Channel types come from DFIR types, not PFTypes, yet one of the loaded helpers
                // still takes them.
                Assert.Equal(RefnumKind.AsynchronousChannel, Ask(host, DfirTypes.MakeAsyncChannelType(PFTypes.Int32, PFTypes.Boolean)).Kind);

                // A type no helper takes, and the core helper asked for one it does not take.
                Assert.DoesNotContain(host.GetExports<IRefnumNativeExecutionJSONSerializerHelper>(), e => e.Value.HandlesRefnumType(PFTypes.Int32));
                // Asked directly, the core helper throws ArgumentException for a type no helper
                // takes.
                Assert.Throws<ArgumentException>(() => new CoreRefnumNativeExecutionJsonSerializerHelper().GetNativeExecutionInformation(PFTypes.Int32));
            }
        }
    }
}

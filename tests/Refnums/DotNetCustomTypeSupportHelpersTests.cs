using System.Linq;
using NationalInstruments.DataTypes;
using Xunit;

namespace NationalInstruments.NativeTarget.Tests.Refnums
{
    public class DotNetCustomTypeSupportHelpersTests
    {
        [Fact]
        public void CallbackMethodTypes_NameTheEngineExportsAndTheirParameters()
        {
            // Renders a method type as name(parameters), marking a parameter "in" or "out" only
            // where that side's passing rule is Required.
            string Describe(NIType method) => method.GetName() + "(" + string.Join(", ", method.GetParameters().Select(p =>
                p.GetName() + (p.GetInputParameterPassingRule() == NIParameterPassingRule.Required ? " in" : string.Empty) +
                (p.GetOutputParameterPassingRule() == NIParameterPassingRule.Required ? " out" : string.Empty))) + ")";

            Assert.Equal("NCGMarshalAsPointerGetAddressOfWireData(sourceDataPointer in, isUdr in, destinationInteger out)",
                Describe(DotNetCustomTypeSupportHelpers.GetAddressOfWireDataCallbackMethodType));
            Assert.Equal("NCGMarshalAsPointerCopyDataToWire(copyInfoStruct in, isUdr in, outputData out)",
                Describe(DotNetCustomTypeSupportHelpers.CopyDataToWireMethodType));
            Assert.Equal("NCGDeallocateUdrRefObjCookie(memoryToDeallocate in)",
                Describe(DotNetCustomTypeSupportHelpers.DeallocateRefObjCookieAllocationCallbackMethodType));
            // The output parameter of the address callback is typed as a pointer to IntPtr.
            Assert.Equal(PFTypes.IntPtr.MakePointer(), DotNetCustomTypeSupportHelpers.GetAddressOfWireDataCallbackMethodType.GetParameters().Last().GetDataType());
            // The callbacks resolve against the application library name.
            Assert.Equal(NativeMethodType.AppLibraryName, NativeMethodType.GetLibraryPath(DotNetCustomTypeSupportHelpers.CopyDataToWireMethodType));
        }
    }
}

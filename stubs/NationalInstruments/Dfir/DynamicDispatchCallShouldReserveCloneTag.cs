// Stand-in for the host framework's DynamicDispatchCallShouldReserveCloneTag: marks dynamic dispatch
// calls whose callee clone must be reserved per call site (kept in a named token of the root).
namespace NationalInstruments.Dfir
{
    public static class DynamicDispatchCallShouldReserveCloneTag
    {
        private static readonly AttributeDescriptor _tokenName = new AttributeDescriptor("DynamicDispatchCallShouldReserveClone", true);

        public static bool GetShouldReserveClonePerDynamicCallsite(MethodCall methodCall) =>
            methodCall.DfirRoot.HasNamedBaseAttributeToken(_tokenName) && methodCall.DfirRoot.GetNamedSparseAttributeToken<bool>(_tokenName).GetAttribute(methodCall);
    }
}

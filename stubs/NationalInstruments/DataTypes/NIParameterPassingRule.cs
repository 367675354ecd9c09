// Stand-in for the host framework's NIParameterPassingRule: how a parameter is passed in or out.
namespace NationalInstruments.DataTypes
{
    public enum NIParameterPassingRule
    {
        Unspecified, NotAllowed, Required, Recommended, Optional, OptionalByDefault, MustBeSpecified,
        FunctionSpecified, ByValue, ByReference, Value, Reference, ValueCopy, AddressOnly, AddressArray, ForcedDataValue,
    }
}

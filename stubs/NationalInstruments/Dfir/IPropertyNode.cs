// Stand-in for the host framework's IPropertyNode: a node reading/writing properties (fields) of an instance.
using NationalInstruments.Core;
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public interface IPropertyNode
    {
        NIType InstanceDataType { get; set; }
        NIType CallingScopeDeclaringType { get; }
        bool HasInstanceInTerminal { get; }
        bool HasInstanceOutTerminal { get; }
        Terminal InstanceInTerminal { get; }
        Terminal InstanceOutTerminal { get; }
        bool HasSubItemTerminal { get; set; }
        Terminal SubItemTerminal { get; }
        bool HasErrorTerminals { get; set; }
        Terminal ErrorInTerminal { get; }
        Terminal ErrorOutTerminal { get; }
        bool PullInstanceTypeFromConnectedTerminal { get; }
        NIFieldAccessPolicies Action { get; }
        PropertyNodeMode Mode { get; }
        EnumerableView<PropertyItemTerminalWrapper> PropertyItems { get; }
        bool IsPlaceholder { get; }
        bool AdaptPropertiesToType { get; set; }
        NIType? ValidateInstanceType(NIType instanceType);
        void ToggleHasSubItemTerminal(bool hasSubItemTerminal, NIType terminalType);
    }
}

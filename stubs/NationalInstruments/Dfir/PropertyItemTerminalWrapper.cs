// Stand-in for the host framework's PropertyItemTerminalWrapper: a property item with its node terminal and access.
using NationalInstruments.DataTypes;

namespace NationalInstruments.Dfir
{
    public class PropertyItemTerminalWrapper
    {
        public PropertyItemTerminalWrapper(Node owner, PropertyItem property, Terminal terminal, NIFieldAccessPolicies action)
        {
            Owner = owner;
            Property = property;
            Terminal = terminal;
            Action = action;
        }

        public Node Owner { get; }

        public PropertyItem Property { get; }

        public Terminal Terminal { get; }

        public NIFieldAccessPolicies Action { get; }
    }
}

// Stand-in for the host framework's TargetRestrictionSpecificUserMessages: the messages a target sets on what it cannot compile.
using NationalInstruments.DataTypes;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Dfir
{
    public static class TargetRestrictionSpecificUserMessages
    {
        public const string ResourceDictionaryName = "TargetRestrictionErrors";

        public static readonly DfirMessage UnsupportedNode = Create("UnsupportedNode");

        public static readonly DfirMessage EmptyPathOnLibrary = Create("EmptyPathOnLibrary");

        public static DfirMessage CreateUnsupportedTypeTerminalOnTargetMessage(NIType type) => Create("UnsupportedTypeTerminalOnTarget", type);

        public static DfirMessage CreateUnsupportedTypeConstantOnTargetMessage(NIType type) => Create("UnsupportedTypeConstantOnTarget", type);

        public static DfirMessage CreateUnsupportedTypeDataItemOnTargetMessage(NIType type) => Create("UnsupportedTypeDataItemOnTarget", type);

        public static DfirMessage CreateUnsupportedPropertyNodeInstanceTypeOnTargetMessage(NIType type) => Create("UnsupportedPropertyNodeInstanceTypeOnTarget", type);

        private static DfirMessage Create(string key, params object[] arguments) =>
            new DfirMessage(MessageSeverity.Error, BuiltInMessageCategory.Semantic, new MessageDescriptor(ResourceDictionaryName, key), arguments);
    }
}

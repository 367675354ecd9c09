// Stand-in for the host framework's MethodCallSpecificUserMessages: the messages set on method calls.
using NationalInstruments.Linking;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Dfir
{
    public static class MethodCallSpecificUserMessages
    {
        public static DfirMessage CreateTooManyTerminalsError(int terminalCount, int maximumTerminalCount, ExtendedQualifiedName targetName) =>
            new DfirMessage(MessageSeverity.Error, BuiltInMessageCategory.Semantic, new MessageDescriptor("MethodCallErrors", "TooManyTerminals"),
                terminalCount, maximumTerminalCount, targetName);
    }
}

// Stand-in for the host framework's CommonNodeUserMessages: messages shared by node kinds.
using NationalInstruments.Core;
using NationalInstruments.SourceModel;

namespace NationalInstruments.Dfir
{
    public static class CommonNodeUserMessages
    {
        public static DfirMessage CreateFailedToResolveTypeDependencyMessage(string category, QualifiedName typeName) =>
            new DfirMessage(MessageSeverity.Error, category, new MessageDescriptor("DfirErrors", "FailedToResolveTypeDependency"), typeName?.ToString());
    }
}

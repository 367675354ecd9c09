// Stand-in for the host framework's ComponentModelOfComputationUserMessages: makes the DFIR messages of component builds.
using NationalInstruments.Dfir;
using NationalInstruments.SourceModel;

namespace NationalInstruments.SharedOnly.Compiler
{
    public static class ComponentModelOfComputationUserMessages
    {
        /// <summary>An error message of <paramref name="category"/> for <paramref name="errorCode"/>.</summary>
        public static DfirMessage CreateDfirErrorForComponentErrorCode(MessageDescriptor errorCode, string category) =>
            new DfirMessage(MessageSeverity.Error, category, errorCode);
    }
}

// Stand-in for the host framework's ComponentModelOfComputationUserMessage: the messages of component builds.
using NationalInstruments.SourceModel;

namespace NationalInstruments.MocCommon.Components.Compiler
{
    public static class ComponentModelOfComputationUserMessage
    {
        public const string ResourceDictionaryName = "ComponentModelOfComputationErrors";

        public static readonly MessageDescriptor MissingAppBuilderLicense = new MessageDescriptor(ResourceDictionaryName, "MissingAppBuilderLicense");

        public static readonly MessageDescriptor MissingGllEarlyAccessLicense = new MessageDescriptor(ResourceDictionaryName, "MissingGllEarlyAccessLicense");

        public static readonly MessageDescriptor GLLCannotExportClass = new MessageDescriptor(ResourceDictionaryName, "GLLCannotExportClass");

        public static readonly MessageDescriptor MemberFunctionCannotBeExported = new MessageDescriptor(ResourceDictionaryName, "MemberFunctionCannotBeExported");

        public static readonly MessageDescriptor MemberFailedToCompile = new MessageDescriptor(ResourceDictionaryName, "MemberFailedToCompile");
    }
}

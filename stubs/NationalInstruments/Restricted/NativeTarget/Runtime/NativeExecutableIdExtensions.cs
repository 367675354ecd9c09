// Stand-in for the runtime engine's managed wrapper: reads the document parts of an executable id's name.
using NationalInstruments.Core;

namespace NationalInstruments.Restricted.NativeTarget.Runtime
{
    public static class NativeExecutableIdExtensions
    {
        /// <summary>The name of the document (VI) the id's executable was built from, without extra information.</summary>
        public static string GetDocumentName(this NativeExecutableId id) =>
            ExtendedQualifiedNameHelper.ParseDfirRootNameFromRuntimeString(id.Name).StripExtraInfo().DfirRootNameToRuntimeString();

        /// <summary>The extra information of the id's name (empty when it was built from the document as saved).</summary>
        public static string GetDocumentExtraInfo(this NativeExecutableId id) =>
            ExtendedQualifiedNameHelper.ParseDfirRootNameFromRuntimeString(id.Name).ExtraInfo;
    }
}

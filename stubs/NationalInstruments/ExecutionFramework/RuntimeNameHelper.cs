// Stand-in for the host framework's execution framework: reads parts of runtime names.
using NationalInstruments.Core;

namespace NationalInstruments.ExecutionFramework
{
    /// <summary>Reads parts of a runtime name ("component::name", see <see cref="ExtendedQualifiedNameHelper"/>).</summary>
    public static class RuntimeNameHelper
    {
        /// <summary>The component part of a runtime name, or "" when it has none.</summary>
        public static string GetComponentNameFromRuntimeString(string runtimeName)
        {
            int separator = runtimeName.IndexOf(ExtendedQualifiedNameHelper.ComponentSeparator, System.StringComparison.Ordinal);
            return separator < 0 ? string.Empty : runtimeName.Substring(0, separator);
        }
    }
}

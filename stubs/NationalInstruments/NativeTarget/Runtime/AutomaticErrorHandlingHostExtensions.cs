// Stand-in for the runtime engine's managed side: the host's default for automatic error handling.
using NationalInstruments.Composition;

namespace NationalInstruments.NativeTarget.Runtime
{
    public static class AutomaticErrorHandlingHostExtensions
    {
        /// <summary>
        /// Whether automatic error handling is on for projects that neither set it nor have a stored
        /// preference: the host framework turns it on.
        /// </summary>
        public static bool IsAutomaticErrorHandlingEnabledByDefault(this ICompositionHost host) => true;
    }
}

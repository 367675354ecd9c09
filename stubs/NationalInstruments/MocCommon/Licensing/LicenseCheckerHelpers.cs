// Stand-in for the host framework's licence checks. They stay in force: every licence answers "not activated".
using NationalInstruments.Composition;

namespace NationalInstruments.MocCommon.Licensing
{
    public static class LicenseCheckerHelpers
    {
        /// <summary>Whether the application builder licence is activated: never here.</summary>
        public static bool IsAppBuilderLicenseActivated(this ICompositionHost host) => false;

        /// <summary>Whether the early access licence for GLLs is activated: never here.</summary>
        public static bool IsEarlyAccessLicenseActivated(this ICompositionHost host) => false;
    }
}

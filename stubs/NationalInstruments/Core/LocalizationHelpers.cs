// Stand-in for the host framework's LocalizationHelpers: marks strings that are not to be localized.
namespace NationalInstruments.Core
{
    public static class LocalizationHelpers
    {
        /// <summary>Returns <paramref name="text"/> unchanged.</summary>
        public static string NotLocalized(this string text) => text;
    }
}

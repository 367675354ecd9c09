// Stand-in for the host framework's string helpers.
namespace NationalInstruments.Core
{
    public static class StringExtensions
    {
        /// <summary>Whether the text is null or empty.</summary>
        public static bool IsEmpty(this string text) => string.IsNullOrEmpty(text);
    }
}

/*
 * Supplies 16-bit language identifiers: a neutral one packed from primary and sublanguage codes,
 * and the current thread's UI culture LCID cut to its low 16 bits.
 */
using System.Threading;

namespace NationalInstruments.NativeTarget.Compiler
{
    internal static class LanguageCodes
    {
        private const ushort LANG_NEUTRAL = 0;
        private const ushort SUBLANG_NEUTRAL = 0;

        private static ushort MAKELANGID(ushort primaryLanguage, ushort subLanguage)
        {
            // Sublanguage goes in bits 10 and up, primary language in the low ten bits; neutral 0
            // and 0 gives 0.
            return (ushort)((subLanguage << 10) | primaryLanguage);
        }

        internal static ushort NeutralLanguageIdentifier
        {
            get { return MAKELANGID(LANG_NEUTRAL, SUBLANG_NEUTRAL); }
        }

        internal static ushort CurrentUiCultureLanguageIdentifier
        {
            get { return (ushort)Thread.CurrentThread.CurrentUICulture.LCID; }
        }
    }
}

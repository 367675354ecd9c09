// Stand-in for the host framework's CompileHelper: names usable in compiled code.
using System.Linq;

namespace NationalInstruments.Compiler
{
    public static class CompileHelper
    {
        /// <summary>The name with each character that is not a letter, digit or underscore replaced by an underscore.</summary>
        public static string ConvertToValidCompiledName(string name) =>
            new string((name ?? string.Empty).Select(c => char.IsLetterOrDigit(c) || c == '_' ? c : '_').ToArray());
    }
}

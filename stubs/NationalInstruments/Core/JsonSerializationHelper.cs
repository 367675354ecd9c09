// Stand-in for the host framework's JsonSerializationHelper: quoting and escaping of JSON string literals.
using System.Globalization;
using System.Text;

namespace NationalInstruments.Core
{
    public static class JsonSerializationHelper
    {
        /// <summary>The text in double quotes, unescaped (for keys and values known to need no escaping).</summary>
        public static string Quote(this string text) => "\"" + text + "\"";

        /// <summary>The text with JSON escapes; in double quotes when <paramref name="addQuotes"/>.</summary>
        public static string EscapeStringLiteral(this string text, bool addQuotes)
        {
            var builder = new StringBuilder();
            foreach (char c in text ?? string.Empty)
            {
                switch (c)
                {
                    case '"': builder.Append("\\\""); break;
                    case '\\': builder.Append("\\\\"); break;
                    case '\n': builder.Append("\\n"); break;
                    case '\r': builder.Append("\\r"); break;
                    case '\t': builder.Append("\\t"); break;
                    case '\b': builder.Append("\\b"); break;
                    case '\f': builder.Append("\\f"); break;
                    default:
                        if (c < ' ')
                        {
                            builder.Append("\\u").Append(((int)c).ToString("x4", CultureInfo.InvariantCulture));
                        }
                        else
                        {
                            builder.Append(c);
                        }
                        break;
                }
            }
            return addQuotes ? "\"" + builder + "\"" : builder.ToString();
        }

        /// <summary>The text as a quoted, escaped JSON string literal.</summary>
        public static string MakeStringLiteral(string text) => EscapeStringLiteral(text, true);

        /// <summary>The text a JSON string literal (quoted or not) stands for.</summary>
        public static string UnescapeStringLiteral(string literal) =>
            StringUtilities.UnescapeJsonQuotedStringWithBackslashes(literal.Length >= 2 && literal[0] == '"' && literal[literal.Length - 1] == '"' ? literal : "\"" + literal + "\"");
    }
}

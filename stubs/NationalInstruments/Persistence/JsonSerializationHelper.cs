// Stand-in for the host framework's JsonSerializationHelper: writes strings as JSON string literals.
using System.Globalization;
using System.Text;

namespace NationalInstruments.Persistence
{
    public static class JsonSerializationHelper
    {
        /// <summary>The text escaped for a JSON string, in double quotes when <paramref name="addQuotes"/>.</summary>
        public static string EscapeStringLiteral(string input, bool addQuotes)
        {
            var builder = new StringBuilder();
            if (addQuotes)
            {
                builder.Append('"');
            }
            foreach (char c in input ?? string.Empty)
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
            if (addQuotes)
            {
                builder.Append('"');
            }
            return builder.ToString();
        }
    }
}

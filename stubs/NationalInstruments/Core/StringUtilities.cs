// Stand-in for the host framework's StringUtilities.
using System.Text;

namespace NationalInstruments.Core
{
    public static class StringUtilities
    {
        /// <summary>The text of a JSON string literal: its quotes dropped and its backslash escapes undone.</summary>
        public static string UnescapeJsonQuotedStringWithBackslashes(string text)
        {
            if (text == null || text.Length < 2 || text[0] != '"' || text[text.Length - 1] != '"')
            {
                return text;
            }
            var builder = new StringBuilder();
            for (int i = 1; i < text.Length - 1; i++)
            {
                char c = text[i];
                if (c == '\\' && i + 1 < text.Length - 1)
                {
                    char next = text[++i];
                    switch (next)
                    {
                        case 'n': builder.Append('\n'); break;
                        case 'r': builder.Append('\r'); break;
                        case 't': builder.Append('\t'); break;
                        case 'b': builder.Append('\b'); break;
                        case 'f': builder.Append('\f'); break;
                        case 'u':
                            builder.Append((char)System.Convert.ToInt32(text.Substring(i + 1, 4), 16));
                            i += 4;
                            break;
                        default: builder.Append(next); break;
                    }
                }
                else
                {
                    builder.Append(c);
                }
            }
            return builder.ToString();
        }
    }
}

// Stand-in for the runtime engine: its reader of the JSON text the plug-in hands it.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Text;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>
    /// Reads JSON text into plain objects: objects become <see cref="Dictionary{TKey,TValue}"/> of
    /// string to object, arrays <see cref="List{T}"/> of object, numbers long or double, and
    /// strings, booleans and null themselves.
    /// </summary>
    public static class EngineJson
    {
        public static object Parse(string text)
        {
            int position = 0;
            object value = ReadValue(text, ref position);
            SkipSpace(text, ref position);
            if (position != text.Length)
            {
                throw new FormatException($"Unexpected text at {position}.");
            }
            return value;
        }

        /// <summary>Writes plain objects (as <see cref="Parse"/> returns them) as JSON text.</summary>
        public static string Write(object value)
        {
            var builder = new StringBuilder();
            Write(builder, value);
            return builder.ToString();
        }

        private static void Write(StringBuilder builder, object value)
        {
            switch (value)
            {
                case null:
                    builder.Append("null");
                    break;
                case string text:
                    builder.Append(JsonTypeSerialization.Quote(text));
                    break;
                case bool flag:
                    builder.Append(flag ? "true" : "false");
                    break;
                case Dictionary<string, object> map:
                    builder.Append('{');
                    bool firstPair = true;
                    foreach (var pair in map)
                    {
                        builder.Append(firstPair ? "" : ",").Append(JsonTypeSerialization.Quote(pair.Key)).Append(':');
                        Write(builder, pair.Value);
                        firstPair = false;
                    }
                    builder.Append('}');
                    break;
                case List<object> list:
                    builder.Append('[');
                    for (int i = 0; i < list.Count; i++)
                    {
                        builder.Append(i == 0 ? "" : ",");
                        Write(builder, list[i]);
                    }
                    builder.Append(']');
                    break;
                default:
                    builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
                    break;
            }
        }

        private static object ReadValue(string text, ref int position)
        {
            SkipSpace(text, ref position);
            if (position >= text.Length)
            {
                throw new FormatException("Unexpected end of JSON text.");
            }
            char c = text[position];
            switch (c)
            {
                case '{':
                    return ReadObject(text, ref position);
                case '[':
                    return ReadArray(text, ref position);
                case '"':
                    return ReadString(text, ref position);
                case 't':
                    return ReadWord(text, ref position, "true", true);
                case 'f':
                    return ReadWord(text, ref position, "false", false);
                case 'n':
                    return ReadWord(text, ref position, "null", null);
                default:
                    return ReadNumber(text, ref position);
            }
        }

        private static Dictionary<string, object> ReadObject(string text, ref int position)
        {
            var result = new Dictionary<string, object>();
            position++;
            SkipSpace(text, ref position);
            if (text[position] == '}')
            {
                position++;
                return result;
            }
            while (true)
            {
                SkipSpace(text, ref position);
                string key = ReadString(text, ref position);
                SkipSpace(text, ref position);
                Expect(text, ref position, ':');
                result[key] = ReadValue(text, ref position);
                SkipSpace(text, ref position);
                if (text[position] == ',')
                {
                    position++;
                    continue;
                }
                Expect(text, ref position, '}');
                return result;
            }
        }

        private static List<object> ReadArray(string text, ref int position)
        {
            var result = new List<object>();
            position++;
            SkipSpace(text, ref position);
            if (text[position] == ']')
            {
                position++;
                return result;
            }
            while (true)
            {
                result.Add(ReadValue(text, ref position));
                SkipSpace(text, ref position);
                if (text[position] == ',')
                {
                    position++;
                    continue;
                }
                Expect(text, ref position, ']');
                return result;
            }
        }

        private static string ReadString(string text, ref int position)
        {
            Expect(text, ref position, '"');
            var builder = new StringBuilder();
            while (text[position] != '"')
            {
                char c = text[position++];
                if (c != '\\')
                {
                    builder.Append(c);
                    continue;
                }
                char escaped = text[position++];
                switch (escaped)
                {
                    case 'n': builder.Append('\n'); break;
                    case 'r': builder.Append('\r'); break;
                    case 't': builder.Append('\t'); break;
                    case 'b': builder.Append('\b'); break;
                    case 'f': builder.Append('\f'); break;
                    case 'u':
                        builder.Append((char)int.Parse(text.Substring(position, 4), NumberStyles.HexNumber, CultureInfo.InvariantCulture));
                        position += 4;
                        break;
                    default: builder.Append(escaped); break;
                }
            }
            position++;
            return builder.ToString();
        }

        private static object ReadNumber(string text, ref int position)
        {
            int start = position;
            while (position < text.Length && "+-0123456789.eE".IndexOf(text[position]) >= 0)
            {
                position++;
            }
            string number = text.Substring(start, position - start);
            if (number.Length == 0)
            {
                throw new FormatException($"Unexpected character '{text[start]}' at {start}.");
            }
            if (long.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out long integer))
            {
                return integer;
            }
            return double.Parse(number, NumberStyles.Float, CultureInfo.InvariantCulture);
        }

        private static object ReadWord(string text, ref int position, string word, object value)
        {
            if (string.CompareOrdinal(text, position, word, 0, word.Length) != 0)
            {
                throw new FormatException($"Unexpected text at {position}.");
            }
            position += word.Length;
            return value;
        }

        private static void Expect(string text, ref int position, char c)
        {
            if (position >= text.Length || text[position] != c)
            {
                throw new FormatException($"Expected '{c}' at {position}.");
            }
            position++;
        }

        private static void SkipSpace(string text, ref int position)
        {
            while (position < text.Length && char.IsWhiteSpace(text[position]))
            {
                position++;
            }
        }
    }
}

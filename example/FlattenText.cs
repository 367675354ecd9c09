using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using NationalInstruments.Core;
using NationalInstruments.DataTypes;
using NationalInstruments.DataValues;
using NationalInstruments.Dfir;

namespace NativeTargetExample
{
    /// <summary>
    /// The plain text form of the flatten command's types and values (see README, "flatten"): types as in VI files
    /// plus enums, refnums and variants; values as their managed forms.
    /// </summary>
    public static class FlattenText
    {
        /// <summary>
        /// PrecisionDateTime whole seconds are counted from this UTC instant when a timestamp is
        /// written out.
        /// </summary>
        private static readonly CultureInfo Invariant = CultureInfo.InvariantCulture;
        private static readonly DateTime Epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

        /// <summary>
        /// Keys are matched exactly and case-sensitively; a name here wins before any generic or
        /// refnum parsing.
        /// </summary>
        private static readonly Dictionary<string, NIType> Scalars = new Dictionary<string, NIType>
        {
            { "i8", PFTypes.Int8 }, { "i16", PFTypes.Int16 }, { "i32", PFTypes.Int32 }, { "i64", PFTypes.Int64 },
            { "u8", PFTypes.UInt8 }, { "u16", PFTypes.UInt16 }, { "u32", PFTypes.UInt32 }, { "u64", PFTypes.UInt64 },
            { "sgl", PFTypes.Single }, { "dbl", PFTypes.Double }, { "ext", PFTypes.Extended },
            { "csg", PFTypes.ComplexSingle }, { "cdb", PFTypes.ComplexDouble },
            { "bool", PFTypes.Boolean }, { "string", PFTypes.String }, { "path", PFTypes.Path }, { "timestamp", PFTypes.Timestamp },
            { "variant", PFTypes.Variant },
        };

        /// <summary>Reads a type.</summary>
        public static NIType ParseType(string text)
        {
            text = text.Trim();
            if (Scalars.TryGetValue(text, out var scalar))
            {
                return scalar;
            }
            // The text is generic only when it has '<' and ends in '>'. Arguments are split at
            // top-level commas, so "array<cluster<a:i32,b:dbl>,2>" gives kind "array" and args
            // ["cluster<a:i32,b:dbl>", "2"].
            int open = text.IndexOf('<');
            bool generic = open >= 0 && text.EndsWith(">", StringComparison.Ordinal);
            string kind = generic ? text.Substring(0, open) : null;
            var args = generic ? Split(text.Substring(open + 1, text.Length - open - 2), ',') : new List<string>();
            // Refnums get the first look; an unset result means the text is not a refnum, so the
            // built-in kinds below are tried.
            var refnum = RefnumTypes.Parse(text, kind, args, ParseType);
            if (!refnum.IsUnset())
            {
                return refnum;
            }
            switch (kind)
            {
                case "fxp":
                case "cfxp":
                    // Exactly sign, word length and integer word length, e.g. fxp<s,16,8>.
                    if (args.Count != 3 || (args[0] != "s" && args[0] != "u"))
                    {
                        throw new FormatException("a fixed-point type is fxp<s|u,word length,integer word length>");
                    }
                    var fixedPoint = PFTypes.Factory.MakeFixedPointSpecifyWordLength(args[0] == "s", uint.Parse(args[1], Invariant), int.Parse(args[2], Invariant));
                    // cfxp is the complex form of the same fixed-point type.
                    return kind == "fxp" ? fixedPoint : fixedPoint.PromoteRealToComplex();
                // Rank defaults to 1, so array<dbl> and array<dbl,1> are the same type.
                case "array": return ParseType(args[0]).MakeArray(args.Count > 1 ? int.Parse(args[1], Invariant) : 1);
                case "cluster":
                    var cluster = PFTypes.Factory.DefineCluster();
                    foreach (var field in args)
                    {
                        // Splits at the first colon, so a field name cannot hold a colon but its
                        // type can. Fields are defined in the order written.
                        int colon = field.IndexOf(':');
                        if (colon < 0)
                        {
                            throw new FormatException("a cluster field is name:type");
                        }
                        cluster.DefineField(ParseType(field.Substring(colon + 1)), field.Substring(0, colon));
                    }
                    return cluster.CreateType();
                // The first argument is the underlying type; the remaining names take values 0, 1,
                // 2... in order.
                case "enum": return ParseType(args[0]).MakeEnumeration(args.Skip(1).ToArray());
                default: throw new FormatException("unknown type '" + text + "'");
            }
        }

        /// <summary>Reads a value of <paramref name="type"/> as the managed form the runtime's marshaling takes.</summary>
        public static object ParseValue(string text, NIType type)
        {
            text = text.Trim();
            switch (type.Kind)
            {
                case NITypeKind.Array: return ParseArray(text, type.GetElementType(), type.GetRank());
                case NITypeKind.Cluster:
                    var fields = type.GetFields().ToList();
                    var values = Bracketed(text, '{', '}');
                    if (values.Count != fields.Count)
                    {
                        throw new FormatException("the cluster has " + fields.Count + " fields: '" + text + "'");
                    }
                    // Values are matched to fields by position, not by name.
                    return new DynamicCluster(fields.Select(f => f.GetName()), values.Select((v, i) => ParseValue(v, fields[i].GetDataType())));
                case NITypeKind.String:
                case NITypeKind.Path:
                    // Quotes are optional. Inside quotes, only the \" and \\ escapes that
                    // FormatValue writes are undone.
                    return text.Length >= 2 && text[0] == '"' && text[text.Length - 1] == '"'
                        ? text.Substring(1, text.Length - 2).Replace("\\\"", "\"").Replace("\\\\", "\\") : text;
                case NITypeKind.Timestamp:
                    // A time without a zone is taken as UTC, and one with an offset is converted
                    // to UTC, matching the Z that FormatValue writes.
                    return DateTime.TryParse(text.Trim('"'), Invariant, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal, out var time)
                        ? time : throw new FormatException("'" + text + "' is not a time (ISO 8601)");
                case NITypeKind.Boolean: return bool.TryParse(text, out bool flag) ? flag : throw new FormatException("'" + text + "' is not true or false");
                case NITypeKind.Enum:
                    int index = type.GetEnumerationNames().ToList().IndexOf(text);
                    // A name gives its index; anything else is read as a plain integer, which lets
                    // FormatValue's numeric output for out-of-range values read back.
                    return index >= 0 ? index : ParseValue(text, PFTypes.Int64);
                case NITypeKind.Variant:
                    // '=' inside brackets or quotes does not split, so a string value may contain
                    // '='.
                    var parts = Split(text, '=');
                    var variantType = ParseType(parts[0]);
                    return parts.Count == 2 ? new NIVariant(ParseValue(parts[1], variantType), variantType) : throw new FormatException("a variant is type=value");
                case NITypeKind.ComplexSingle:
                case NITypeKind.ComplexDouble:
                case NITypeKind.ComplexExtended:
                case NITypeKind.ComplexFixedPoint:
                    // Splits at the last sign before the trailing 'i', skipping one exponent sign.
                    // For "1e-3-2e+5i", the '+' follows 'e', so the '-' at index 4 is used: real
                    // "1e-3", imaginary "-2e+5". Without a sign after the first character, the
                    // whole text is the real part.
                    int split = text.EndsWith("i", StringComparison.Ordinal) ? text.LastIndexOfAny(new[] { '+', '-' }) : -1;
                    if (split > 0 && char.ToLowerInvariant(text[split - 1]) == 'e')
                    {
                        split = text.LastIndexOfAny(new[] { '+', '-' }, split - 1);
                    }
                    return split > 0
                        ? new ComplexNumber(Number(text.Substring(0, split)), Number(text.Substring(split, text.Length - split - 1)))
                        : new ComplexNumber(Number(text), 0);
                case NITypeKind.Refnum:
                case NITypeKind.Occurrence: return uint.Parse(text, Invariant);
                default:
                    if (type.Kind >= NITypeKind.Int8 && type.Kind <= NITypeKind.UInt64)
                    {
                        // Integers of every width are held as decimal, which covers the full i64
                        // and u64 ranges. NumberStyles.Integer rejects a decimal point.
                        return decimal.TryParse(text, NumberStyles.Integer, Invariant, out decimal integer) ? integer : throw new FormatException("'" + text + "' is not an integer");
                    }
                    // Floating and fixed-point kinds are read as double.
                    return Number(text);
            }
        }

        /// <summary>Writes a value of <paramref name="type"/> (as given or as read back from the runtime) in the text form.</summary>
        public static string FormatValue(object value, NIType type)
        {
            switch (type.Kind)
            {
                case NITypeKind.Array:
                    var array = (Array)value;
                    var items = array.Cast<object>().Select(e => FormatValue(e, type.GetElementType())).ToList();
                    // Cast<object> walks a multidimensional array with the last index fastest, the
                    // order FormatNested expects.
                    return FormatNested(items, Enumerable.Range(0, array.Rank).Select(array.GetLength).ToArray(), 0, 0);
                case NITypeKind.Cluster:
                    var cluster = (ICluster)value;
                    var fields = type.GetFields().ToList();
                    return "{" + string.Join(", ", fields.Select((f, i) => FormatValue(cluster[i], f.GetDataType()))) + "}";
                case NITypeKind.String:
                case NITypeKind.Path: return "\"" + ((string)value).Replace("\\", "\\\\").Replace("\"", "\\\"") + "\"";
                case NITypeKind.Timestamp:
                    var time = value is PrecisionDateTime precise
                        ? Epoch.AddSeconds(precise.WholeSeconds).AddTicks((long)Math.Round(precise.FractionalSeconds / Math.Pow(2, 64) * TimeSpan.TicksPerSecond))
                        : (DateTime)value;
                    // FFFFFFF drops trailing zeros, and the dot too when the fraction is zero. The
                    // Z is literal, so the time is taken to be UTC.
                    return time.ToString("yyyy-MM-ddTHH:mm:ss.FFFFFFFZ", Invariant);
                case NITypeKind.Boolean: return (bool)value ? "true" : "false";
                case NITypeKind.Enum:
                    var names = type.GetEnumerationNames().ToList();
                    long index = Convert.ToInt64(value, Invariant);
                    // An index with no name is written as a number.
                    return index >= 0 && index < names.Count ? names[(int)index] : index.ToString(Invariant);
                case NITypeKind.Variant:
                    var variant = (NIVariant)value;
                    // A null variant is written as "empty".
                    return variant == null ? "empty" : variant.Type + "=" + FormatValue(variant.Data, variant.Type);
                case NITypeKind.ComplexSingle:
                case NITypeKind.ComplexDouble:
                case NITypeKind.ComplexExtended:
                case NITypeKind.ComplexFixedPoint:
                    var complex = (ComplexNumber)value;
                    // Only non-negative imaginary parts get a '+'; a negative one brings its own
                    // '-', so 1 and -2 give "1-2i".
                    return Format(complex.Real) + (complex.Imaginary < 0 ? "" : "+") + Format(complex.Imaginary) + "i";
                // Goes through float so "R" gives the shortest single digits: 0.1f widened to
                // double would print as 0.100000001490116.
                case NITypeKind.Single: return ((float)Convert.ToDouble(value, Invariant)).ToString("R", Invariant);
                default:
                    // Integer kinds keep the value's own text, so values past 2^53 are not rounded
                    // through double.
                    return value is IConvertible convertible && !(value is double) && !(value is float)
                        && type.Kind >= NITypeKind.Int8 && type.Kind <= NITypeKind.UInt64
                        ? convertible.ToString(Invariant) : Format(Convert.ToDouble(value, Invariant));
            }
        }

        private static string Format(double number) => number.ToString("R", Invariant);

        private static double Number(string text) =>
            double.TryParse(text, NumberStyles.Float, Invariant, out double number) ? number : throw new FormatException("'" + text + "' is not a number");

        private static string FormatNested(List<string> items, int[] sizes, int dimension, int start)
        {
            // Stride is the product of the later sizes. For sizes [2,3] at dimension 0 it is 3, so
            // row 1 starts at item 3.
            int stride = sizes.Skip(dimension + 1).Aggregate(1, (a, b) => a * b);
            var parts = Enumerable.Range(0, sizes[dimension]).Select(i => dimension == sizes.Length - 1
                ? items[start + i] : FormatNested(items, sizes, dimension + 1, start + i * stride));
            return "[" + string.Join(", ", parts) + "]";
        }

        /// <summary>A rank-<paramref name="rank"/> array written as nested [...] lists.</summary>
        private static Array ParseArray(string text, NIType elementType, int rank)
        {
            // -1 marks a dimension not yet seen. The first list found at a depth sets its size,
            // and every later list at that depth must match.
            var sizes = Enumerable.Repeat(-1, rank).ToArray();
            var elements = new List<object>();
            Collect(text, 0);
            // Dimensions never reached, as in "[]" for rank 2, become 0.
            sizes = sizes.Select(s => Math.Max(s, 0)).ToArray();
            var array = Array.CreateInstance(typeof(object), sizes);
            var indices = new int[rank];
            for (int i = 0; i < elements.Count; i++)
            {
                // Turns a flat position into indices, last index fastest. For sizes [2,3], item 4
                // gives [1,1].
                for (int d = rank - 1, rest = i; d >= 0; rest /= sizes[d], d--)
                {
                    indices[d] = rest % sizes[d];
                }
                array.SetValue(elements[i], indices);
            }
            return array;

            void Collect(string part, int dimension)
            {
                var items = Bracketed(part, '[', ']');
                if (sizes[dimension] >= 0 && sizes[dimension] != items.Count)
                {
                    throw new FormatException("the rows of '" + text + "' differ in length");
                }
                sizes[dimension] = items.Count;
                foreach (var item in items)
                {
                    if (dimension == rank - 1)
                    {
                        elements.Add(ParseValue(item, elementType));
                    }
                    else
                    {
                        Collect(item, dimension + 1);
                    }
                }
            }
        }

        private static List<string> Bracketed(string text, char open, char close)
        {
            if (text.Length < 2 || text[0] != open || text[text.Length - 1] != close)
            {
                throw new FormatException("'" + text + "' is not written " + open + "..." + close);
            }
            var inner = text.Substring(1, text.Length - 2);
            // Whitespace-only contents give an empty list, not one empty item.
            return inner.Trim().Length == 0 ? new List<string>() : Split(inner, ',');
        }

        /// <summary>Splits at <paramref name="separator"/> outside brackets and quotes.</summary>
        public static List<string> Split(string text, char separator)
        {
            var parts = new List<string>();
            int depth = 0, start = 0;
            bool quoted = false;
            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];
                // A quote after a backslash does not toggle quoting, matching the escapes written
                // for strings and paths.
                if (c == '"' && (i == 0 || text[i - 1] != '\\'))
                {
                    quoted = !quoted;
                }
                else if (!quoted && "<[{".IndexOf(c) >= 0)
                {
                    // All bracket kinds share one depth count, and separators split only at depth
                    // 0.
                    depth++;
                }
                else if (!quoted && ">]}".IndexOf(c) >= 0)
                {
                    depth--;
                }
                else if (!quoted && depth == 0 && c == separator)
                {
                    parts.Add(text.Substring(start, i - start).Trim());
                    start = i + 1;
                }
            }
            // There is always at least one part, so empty text gives one empty string.
            parts.Add(text.Substring(start).Trim());
            return parts;
        }
    }
}

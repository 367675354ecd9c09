// Stand-in for the host framework's file format version (NationalInstruments.SourceModel.Persistence):
// "major.minor.fix" + stage letter (d, a, b, f in that order) + build, e.g. "4.5.0f0".
using System;
using System.Globalization;
using System.Text.RegularExpressions;

namespace NationalInstruments.SourceModel.Persistence
{
    /// <summary>A schema version; compares by major, minor, fix, stage (d &lt; a &lt; b &lt; f), build.</summary>
    public sealed class SchemaVersion : IComparable<SchemaVersion>
    {
        private const string Stages = "dabf";
        private static readonly Regex _format = new Regex(@"^(\d+)\.(\d+)\.(\d+)([dabf])(\d+)$");
        private readonly int[] _parts;

        private SchemaVersion(int[] parts, string text)
        {
            _parts = parts;
            Text = text;
        }

        public string Text { get; }

        /// <summary>Parses "4.5.0f0"; throws FormatException for other text.</summary>
        public static SchemaVersion Parse(string text)
        {
            Match match = _format.Match(text ?? string.Empty);
            if (!match.Success)
            {
                throw new FormatException($"'{text}' is not a schema version.");
            }
            var parts = new[]
            {
                int.Parse(match.Groups[1].Value, CultureInfo.InvariantCulture),
                int.Parse(match.Groups[2].Value, CultureInfo.InvariantCulture),
                int.Parse(match.Groups[3].Value, CultureInfo.InvariantCulture),
                Stages.IndexOf(match.Groups[4].Value[0]),
                int.Parse(match.Groups[5].Value, CultureInfo.InvariantCulture),
            };
            return new SchemaVersion(parts, text);
        }

        public int CompareTo(SchemaVersion other)
        {
            for (int i = 0; i < _parts.Length; i++)
            {
                int c = _parts[i].CompareTo(other._parts[i]);
                if (c != 0)
                {
                    return c;
                }
            }
            return 0;
        }

        public static bool operator <=(SchemaVersion a, SchemaVersion b) => a.CompareTo(b) <= 0;

        public static bool operator >=(SchemaVersion a, SchemaVersion b) => a.CompareTo(b) >= 0;

        public override string ToString() => Text;
    }
}

// Stand-in for the runtime engine's managed wrapper: a string builder handed to the engine as UTF-8.
using System;
using System.Globalization;
using System.Text;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>Builds text that is handed to the runtime engine as UTF-8.</summary>
    public class Utf8StringBuilder : IDisposable
    {
        private readonly StringBuilder _builder = new StringBuilder();

        /// <summary>Length of the text in UTF-8 bytes.</summary>
        public long Length => Encoding.UTF8.GetByteCount(_builder.ToString());

        public Utf8StringBuilder Append(string value)
        {
            _builder.Append(value);
            return this;
        }

        public Utf8StringBuilder Append(int value) => Append(value.ToString(CultureInfo.InvariantCulture));

        public Utf8StringBuilder Append(uint value) => Append(value.ToString(CultureInfo.InvariantCulture));

        /// <summary>Appends the text of another builder.</summary>
        public Utf8StringBuilder Append(Utf8StringBuilder other) => Append(other.ToString());

        /// <summary>Empties the builder.</summary>
        public void Clear() => _builder.Clear();

        public void Dispose() => _builder.Clear();

        public override string ToString() => _builder.ToString();
    }
}

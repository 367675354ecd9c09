// Stand-in for the host framework's PrecisionDateTime: a time stamp of whole and fractional seconds.
using System;

namespace NationalInstruments.Core
{
    /// <summary>A time stamp: whole seconds since 1970-01-01 UTC and a binary fraction of a second (2^-64 s units).</summary>
    public struct PrecisionDateTime : IEquatable<PrecisionDateTime>
    {
        public PrecisionDateTime(long wholeSeconds, ulong fractionalSeconds)
        {
            WholeSeconds = wholeSeconds;
            FractionalSeconds = fractionalSeconds;
        }

        public long WholeSeconds { get; }

        public ulong FractionalSeconds { get; }

        public bool Equals(PrecisionDateTime other) => WholeSeconds == other.WholeSeconds && FractionalSeconds == other.FractionalSeconds;

        public override bool Equals(object obj) => obj is PrecisionDateTime other && Equals(other);

        public override int GetHashCode() => WholeSeconds.GetHashCode() ^ FractionalSeconds.GetHashCode();
    }
}

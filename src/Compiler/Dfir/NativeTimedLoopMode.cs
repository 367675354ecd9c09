namespace NationalInstruments.NativeTarget.Compiler.Dfir
{
    /// <summary>
    /// How a native timed loop handles the timing of its next iteration; the value is passed in the
    /// mode field of <see cref="NativeTimedLoopPrivateData"/>.
    /// </summary>
    public enum NativeTimedLoopMode : uint
    {
        /// <summary>
        /// Normal timing.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// Keep the mode the loop has; like the other "do not change" inputs, all bits set (-1).
        /// </summary>
        DoNotChange = uint.MaxValue,
    }
}

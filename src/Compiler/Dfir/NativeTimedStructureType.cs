namespace NationalInstruments.NativeTarget.Compiler.Dfir
{
    /// <summary>
    /// The kind of native timed structure.
    /// </summary>
    public enum NativeTimedStructureType : uint
    {
        /// <summary>
        /// A timed loop without frames
        /// </summary>
        TimedLoopNoFrames = 0,

        /// <summary>
        /// A timed loop
        /// </summary>
        TimedLoop = 1,

        /// <summary>
        /// A timed sequence
        /// </summary>
        TimedSequence = 2,
    }
}

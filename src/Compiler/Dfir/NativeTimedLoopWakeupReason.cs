namespace NationalInstruments.NativeTarget.Compiler.Dfir
{
    /// <summary>
    /// Why a native timed loop iteration woke up; read from the wakeup reason field of
    /// <see cref="NativeTimedLoopPrivateData"/>.
    /// </summary>
    public enum NativeTimedLoopWakeupReason : uint
    {
        /// <summary>
        /// The timing source fired.
        /// </summary>
        Normal = 0,

        /// <summary>
        /// The loop was aborted.
        /// </summary>
        Aborted = 1,
    }
}

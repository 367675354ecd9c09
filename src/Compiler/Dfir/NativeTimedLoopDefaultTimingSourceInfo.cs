namespace NationalInstruments.NativeTarget.Compiler.Dfir
{
    /// <summary>
    /// Represents the default timing source config of a native timed loop node for allocation processing
    /// </summary>
    public class NativeTimedLoopDefaultTimingSourceInfo
    {
        /// <summary>
        /// Creates a new <see cref="NativeTimedLoopDefaultTimingSourceInfo"/>.
        /// </summary>
        /// <param name="isSourceWired">Whether the default timing source is wired.</param>
        /// <param name="isStructureNameWired">Whether the structure name is wired.</param>
        /// <param name="alarmName">The alarm name.</param>
        /// <param name="defaultSourceName">The default source name.</param>
        /// <param name="defaultSourceType">The default source type.</param>
        public NativeTimedLoopDefaultTimingSourceInfo(bool isSourceWired, bool isStructureNameWired, string alarmName, string defaultSourceName, string defaultSourceType)
        {
            // Values are stored as given, with no check for null or empty names.
            DefaultSourceType = defaultSourceType;
            DefaultSourceName = defaultSourceName;
            AlarmName = alarmName;
            IsStructureNameWired = isStructureNameWired;
            IsSourceWired = isSourceWired;
        }

        /// <summary>
        /// Gets a value indicating whether the default timing source is wired (as opposed to not wired, having only a selected value).
        /// </summary>
        public bool IsSourceWired { get; private set; }

        /// <summary>
        /// Gets a value indicating whether the structure name is wired (as opposed to not wired, having only a selected value).
        /// </summary>
        public bool IsStructureNameWired { get; private set; }

        /// <summary>
        /// Gets the alarm name.
        /// </summary>
        public string AlarmName { get; private set; }

        /// <summary>
        /// Gets the default source name.
        /// </summary>
        public string DefaultSourceName { get; private set; }

        /// <summary>
        /// Gets the default source type.
        /// </summary>
        public string DefaultSourceType { get; private set; }
    }
}

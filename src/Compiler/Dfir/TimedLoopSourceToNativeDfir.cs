/*
 * Translates timing terminal field names from the source model into field names of the native
 * timed loop private data. A static table pairs each timing source, timing statistics, execution
 * system and error terminal name with its native field name, and GetNativeFieldName reduces a
 * given name to its base before looking it up. The table is filled once, when the class is first
 * used, and is only read afterwards.
 */
using System;
using System.Collections.Generic;
using NationalInstruments.Dfir;
using NationalInstruments.NativeTarget.Compiler.Dfir;

namespace NationalInstruments.NativeTarget.Compiler.Dfir
{
    public static class TimedLoopSourceToNativeDfir
    {
        /// <summary>
        /// Keys must be distinct: the collection initializer calls Add, so a repeated key would
        /// throw while the class is being initialized.
        /// </summary>
        private static readonly Dictionary<string, string> _timingSourceSourceToNativeDfirMap = new Dictionary<string, string> {
            { TimingSourceTerminals.Period, NativeTimedLoopPrivateData.PeriodFieldName },
            { TimingSourceTerminals.Source, NativeTimedLoopPrivateData.SourceNameFieldName },
            { TimingSourceTerminals.Structure, NativeTimedLoopPrivateData.NameFieldName },
            { TimingSourceTerminals.Deadline, NativeTimedLoopPrivateData.DeadlineFieldName },
            { TimingSourceTerminals.Offset, NativeTimedLoopPrivateData.OffsetFieldName },
            { TimingSourceTerminals.Timeout, NativeTimedLoopPrivateData.TimeoutFieldName },
            { TimingSourceTerminals.Mode, NativeTimedLoopPrivateData.ModeFieldName },
            { TimingStatisticsTerminals.FinishedLate, NativeTimedLoopPrivateData.PreviousIterationLateFieldName },
            { TimingStatisticsTerminals.ExpectedEnd, NativeTimedLoopPrivateData.PreviousIterationExpectedEndFieldName },
            { TimingStatisticsTerminals.ActualEnd ,NativeTimedLoopPrivateData.PreviousIterationActualEndFieldName },
            { TimingStatisticsTerminals.GlobalEndTime, NativeTimedLoopPrivateData.GlobalEndTimeFieldName },
            { TimingStatisticsTerminals.IterationDuration ,NativeTimedLoopPrivateData.IterationDurationFieldName },
            { TimingStatisticsTerminals.ExpectedStart ,NativeTimedLoopPrivateData.ExpectedIterationStartFieldName },
            { TimingStatisticsTerminals.ActualStart ,NativeTimedLoopPrivateData.ActualIterationStartFieldName },
            { TimingStatisticsTerminals.GlobalStartTime, NativeTimedLoopPrivateData.GlobalStartTimeFieldName },
            { TimingStatisticsTerminals.WakeupReason ,NativeTimedLoopPrivateData.WakeupReasonFieldName },
            { ExecutionSystemTerminals.Priority, NativeTimedLoopPrivateData.PriorityFieldName },
            { ExecutionSystemTerminals.Processor, NativeTimedLoopPrivateData.AssignedProcessorFieldName },
            { TimingErrorTerminals.Error, NativeTimedLoopPrivateData.ErrorFieldName },
        };

        /// <summary>
        /// The source name must not be null, and its base must be a key in the table, or this
        /// throws.
        /// </summary>
        public static string GetNativeFieldName(string sourceFieldName)
        {
            // Everything from the first underscore on is ignored, so "A_B_C" is looked up as "A",
            // and a name without an underscore is looked up whole.
            int firstUnderscoreIndex = sourceFieldName.IndexOf('_');
            string baseSourceFieldName = firstUnderscoreIndex >= 0 ? sourceFieldName.Substring(0, firstUnderscoreIndex) : sourceFieldName;

            // The dictionary indexer throws KeyNotFoundException for an unmapped base name rather
            // than returning null.
            return _timingSourceSourceToNativeDfirMap[baseSourceFieldName];
        }
    }
}

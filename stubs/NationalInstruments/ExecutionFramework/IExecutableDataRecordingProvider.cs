// Stand-in for the host framework's execution framework: an executable whose front-panel data can be recorded.
using NationalInstruments.Composition;
using NationalInstruments.Core;
using NationalInstruments.NativeTarget.Runtime;

namespace NationalInstruments.ExecutionFramework
{
    /// <summary>Records the values of an executable's front-panel data items into a log file.</summary>
    public interface IExecutableDataRecordingProvider
    {
        bool IsRecording { get; }

        /// <summary>Starts recording the named data items into <paramref name="logFilePath"/>; <paramref name="onComplete"/> is called once the log is complete.</summary>
        void StartPanelRecording(ICompositionHost host, string logFilePath, PrecisionDateTime timestamp, string[] compiledControlNames,
            string[] controlNames, RecordCompleteCallback onComplete);

        void StopPanelRecording();
    }
}

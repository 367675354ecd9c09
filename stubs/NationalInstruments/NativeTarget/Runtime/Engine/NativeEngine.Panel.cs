// Stand-in for the runtime engine: front-panel recording of a running VI.
using System;
using NationalInstruments.ExecutionFramework;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>Panel recording exports: which VIs record which controls to which file.</summary>
    public sealed partial class NativeEngine
    {
        private readonly Dictionary<VIReference, PanelRecording> _recordings = new Dictionary<VIReference, PanelRecording>();

        /// <summary>A recording in progress.</summary>
        public sealed class PanelRecording
        {
            public string LogPath { get; internal set; }
            public byte[] Timestamp { get; internal set; }
            public string[] CompiledControlNames { get; internal set; }
            public string[] ControlNames { get; internal set; }
            public RecordCompleteCallback RecordComplete { get; internal set; }
        }

        /// <summary>The recording in progress for a VI, or null.</summary>
        public PanelRecording FindRecording(VIReference viRef)
        {
            lock (_lock)
            {
                return _recordings.TryGetValue(viRef, out var recording) ? recording : null;
            }
        }

        public MgErr NCGStartPanelRecording(VIReference viRef, string logPath, IntPtr timeStamp, string[] compiledControlNames,
            string[] controlNames, int numControls, RecordCompleteCallback recordComplete)
        {
            lock (_lock)
            {
                if (!_vis.ContainsKey(viRef) || _recordings.ContainsKey(viRef))
                {
                    return MgErr.MgArgErr;
                }
                var timestamp = new byte[16];
                Marshal.Copy(timeStamp, timestamp, 0, timestamp.Length);
                _recordings[viRef] = new PanelRecording
                {
                    LogPath = logPath,
                    Timestamp = timestamp,
                    CompiledControlNames = compiledControlNames,
                    ControlNames = controlNames,
                    RecordComplete = recordComplete,
                };
            }
            return MgErr.NoError;
        }

        public MgErr NCGStopPanelRecording(VIReference viRef)
        {
            PanelRecording recording;
            lock (_lock)
            {
                if (!_recordings.TryGetValue(viRef, out recording))
                {
                    return MgErr.MgArgErr;
                }
                _recordings.Remove(viRef);
            }
            var name = new Utf8Marshaler().MarshalManagedToNative(recording.LogPath);
            try
            {
                recording.RecordComplete(name, System.Text.Encoding.UTF8.GetByteCount(recording.LogPath));
            }
            finally
            {
                new Utf8Marshaler().CleanUpNativeData(name);
            }
            return MgErr.NoError;
        }
    }
}

// Stand-in for the runtime engine: front-panel recording of a running VI: the log file named at the start gets a line
// with the VI and the start time, then a line per value a run passes through a recorded data item.
using System;
using NationalInstruments.ExecutionFramework;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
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
                var timestampBytes = new byte[16];
                Marshal.Copy(timeStamp, timestampBytes, 0, timestampBytes.Length);
                var seconds = BitConverter.ToInt64(timestampBytes, 0) + BitConverter.ToUInt64(timestampBytes, 8) / Math.Pow(2, 64);
                try
                {
                    File.WriteAllText(logPath, "recording of " + _vis[viRef].Name + " started " +
                        new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(seconds).ToString("o", CultureInfo.InvariantCulture) + Environment.NewLine);
                }
                catch (Exception e) when (e is IOException || e is UnauthorizedAccessException)
                {
                    return e is DirectoryNotFoundException ? MgErr.FileNotFound : MgErr.InvalidFile;
                }
                _recordings[viRef] = new PanelRecording
                {
                    LogPath = logPath,
                    Timestamp = timestampBytes,
                    CompiledControlNames = compiledControlNames,
                    ControlNames = controlNames,
                    RecordComplete = recordComplete,
                };
            }
            return MgErr.NoError;
        }

        /// <summary>
        /// Writes a value a run passes through the data item <paramref name="compiledName"/> of a recorded VI into its log, one line
        /// each: the display name, the compiled name and the value (a number, Boolean or string as text, other data in Base64).
        /// </summary>
        private void Record(VIReference viRef, string compiledName, EngineValue value)
        {
            var recording = FindRecording(viRef);
            int index = recording == null ? -1 : Array.IndexOf(recording.CompiledControlNames, compiledName);
            if (index >= 0)
            {
                File.AppendAllText(recording.LogPath, recording.ControlNames[index] + " (" + compiledName + ") = " + Text(value) + Environment.NewLine);
            }
        }

        private static string Text(EngineValue value)
        {
            string kind = EngineType.Parse(value.TypeText).Kind;
            var data = value.Data;
            switch (kind)
            {
                case "Boolean": return (data[0] != 0).ToString();
                case "Int8": return ((sbyte)data[0]).ToString(CultureInfo.InvariantCulture);
                case "UInt8": return data[0].ToString(CultureInfo.InvariantCulture);
                case "Int16": return BitConverter.ToInt16(data, 0).ToString(CultureInfo.InvariantCulture);
                case "UInt16": return BitConverter.ToUInt16(data, 0).ToString(CultureInfo.InvariantCulture);
                case "Int32": return BitConverter.ToInt32(data, 0).ToString(CultureInfo.InvariantCulture);
                case "UInt32": return BitConverter.ToUInt32(data, 0).ToString(CultureInfo.InvariantCulture);
                case "Int64": return BitConverter.ToInt64(data, 0).ToString(CultureInfo.InvariantCulture);
                case "UInt64": return BitConverter.ToUInt64(data, 0).ToString(CultureInfo.InvariantCulture);
                case "Single": return BitConverter.ToSingle(data, 0).ToString("R", CultureInfo.InvariantCulture);
                case "Double": return BitConverter.ToDouble(data, 0).ToString("R", CultureInfo.InvariantCulture);
                case "String": return "\"" + System.Text.Encoding.UTF8.GetString(data, 4, data.Length - 4) + "\"";
                default: return Convert.ToBase64String(data);
            }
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

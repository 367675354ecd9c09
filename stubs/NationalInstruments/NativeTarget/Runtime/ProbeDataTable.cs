// Stand-in for the runtime engine's managed side: the latest value of each probed signal.
using System;
using System.Collections.Generic;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>Keeps the latest value of each probed signal (read when it arrives) and when it arrived.</summary>
    public sealed class ProbeDataTable : IDisposable
    {
        private readonly Dictionary<string, KeyValuePair<object, DateTime>> _values = new Dictionary<string, KeyValuePair<object, DateTime>>();

        public void OnProbeDataAvailable(string signalId, NativeDataBuffer buffer)
        {
            object value = buffer.GetManagedValue();
            lock (_values)
            {
                _values[signalId] = new KeyValuePair<object, DateTime>(value, DateTime.Now);
            }
        }

        public bool GetLatestProbeValue(string probeId, out object currentValue, out DateTime lastUpdate)
        {
            lock (_values)
            {
                bool found = _values.TryGetValue(probeId, out var entry);
                currentValue = entry.Key;
                lastUpdate = entry.Value;
                return found;
            }
        }

        public void ClearProbeValues(string probeId)
        {
            lock (_values)
            {
                _values.Remove(probeId);
            }
        }

        public void Dispose()
        {
            lock (_values)
            {
                _values.Clear();
            }
        }
    }
}

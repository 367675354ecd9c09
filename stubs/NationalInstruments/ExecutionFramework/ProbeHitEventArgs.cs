// Stand-in for the host framework's execution framework: a probed signal got a value.
using System;

namespace NationalInstruments.ExecutionFramework
{
    public abstract class ProbeHitEventArgs : EventArgs
    {
        protected ProbeHitEventArgs(string probeId, int cloneId)
        {
            ProbeId = probeId;
            CloneId = cloneId;
        }

        /// <summary>The signal probed.</summary>
        public string ProbeId { get; }

        /// <summary>The clone that produced the value (0: the VI itself).</summary>
        public int CloneId { get; }

        /// <summary>The value.</summary>
        public abstract object SignalData { get; }
    }
}

// Stand-in for the host framework's execution framework: counts the listeners of a debug event that is about to be emitted.
using System;

namespace NationalInstruments.ExecutionFramework
{
    /// <summary>Counts the done messages expected; the last one runs the all-ready action.</summary>
    public sealed class SimpleDebuggingPreEventBookkeeper
    {
        private readonly object _lock = new object();
        private readonly Action _allReady;
        private int _expected;

        public SimpleDebuggingPreEventBookkeeper(Action allReady)
        {
            _allReady = allReady;
        }

        public void IncrementExpectedDoneMessagesCount()
        {
            lock (_lock)
            {
                _expected++;
            }
        }

        /// <summary>A listener finished its work for the event.</summary>
        public void DoneHandlingPreEvent()
        {
            lock (_lock)
            {
                if (--_expected > 0)
                {
                    return;
                }
            }
            _allReady();
        }
    }
}

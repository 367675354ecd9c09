// Stand-in for the host framework's execution framework: counts the listeners of one highlighted node
// and lets execution go on once all are done.
using System;

namespace NationalInstruments.ExecutionFramework
{
    /// <summary>
    /// Counts the done messages expected; the last one (or a cancel) runs the finished action, once.
    /// An invalid bookkeeper (its executable stopped) runs nothing.
    /// </summary>
    public sealed class SimpleHighlightExecutionEventBookkeeper : IHighlightExecutionEventBookkeeper
    {
        private readonly object _lock = new object();
        private readonly Action _finished;
        private int _expected;
        private bool _over;

        public SimpleHighlightExecutionEventBookkeeper(Action finished)
        {
            _finished = finished;
        }

        public bool IsInvalid { get; private set; }

        public void IncrementExpectedDoneMessagesCount()
        {
            lock (_lock)
            {
                _expected++;
            }
        }

        public void DoneHandlingExecutionHighlighting()
        {
            lock (_lock)
            {
                if (_over || --_expected > 0)
                {
                    return;
                }
                _over = true;
            }
            _finished();
        }

        /// <summary>Lets execution go on now, whoever is still busy.</summary>
        public void CancelExecutionHighlighting()
        {
            lock (_lock)
            {
                if (_over)
                {
                    return;
                }
                _over = true;
            }
            _finished();
        }

        /// <summary>The executable stopped: nothing is to go on.</summary>
        public void BecomeInvalid()
        {
            lock (_lock)
            {
                _over = true;
                IsInvalid = true;
            }
        }
    }
}

// Stand-in for the host framework's DisposeAction: runs an action when disposed.
using System;

namespace NationalInstruments.Core
{
    /// <summary>Runs an action once, when disposed.</summary>
    public sealed class DisposeAction : IDisposable
    {
        private Action _action;

        public DisposeAction(Action action)
        {
            _action = action;
        }

        public void Dispose()
        {
            var action = _action;
            _action = null;
            action?.Invoke();
        }
    }
}

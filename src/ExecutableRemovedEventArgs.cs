/*
 * Event data holding one identity string, set by the constructor and still writable afterward.
 */
using System;

namespace NationalInstruments.NativeTarget
{
    public class ExecutableRemovedEventArgs : EventArgs
    {
        public string Identity { get; set; }

        public ExecutableRemovedEventArgs(string identity)
        {
            Identity = identity;
        }
    }
}

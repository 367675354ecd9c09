// Stand-in for the host framework's execution framework: the reference external code uses for an application instance.
using System;

namespace NationalInstruments.ExecutionFramework
{
    /// <summary>Names an application instance (an engine context) to external code.</summary>
    public struct ApplicationReference
    {
        public ApplicationReference(IntPtr value)
        {
            Value = value;
        }

        public IntPtr Value { get; }
    }
}

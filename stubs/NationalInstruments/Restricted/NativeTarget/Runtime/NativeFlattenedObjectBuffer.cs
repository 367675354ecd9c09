// Stand-in for the runtime engine's managed wrapper: a flattened object held in engine memory.
using System;
using NationalInstruments.NativeTarget.Runtime;

namespace NationalInstruments.Restricted.NativeTarget.Runtime
{
    /// <summary>
    /// A flattened object (a compiled VI or class) in engine memory: an engine handle whose block
    /// holds the object's bytes. The default value is the null buffer.
    /// </summary>
    public struct NativeFlattenedObjectBuffer
    {
        public NativeFlattenedObjectBuffer(IntPtr value)
        {
            Value = value;
        }

        /// <summary>The engine handle.</summary>
        public IntPtr Value { get; }

        /// <summary>Frees the engine handle, if any.</summary>
        public void DisposeHandle(NativeDataLibrary library)
        {
            if (Value != IntPtr.Zero)
            {
                library.DSDisposeHandle(Value);
            }
        }
    }
}

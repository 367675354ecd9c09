// Stand-in for the runtime engine's managed side: moves a managed flattened object into engine memory.
using NationalInstruments.Restricted.NativeTarget.Runtime;

namespace NationalInstruments.NativeTarget.Runtime
{
    public static class ManagedFlattenedObjectBufferHelper
    {
        /// <summary>A new engine buffer holding the bytes of <paramref name="buffer"/>, allocated by the runtime's library.</summary>
        public static NativeFlattenedObjectBuffer AllocateRuntimeNativeFlattenedObjectBuffer(ManagedFlattenedObjectBuffer buffer) =>
            buffer.AllocateNativeFlattenedObjectBuffer(NativeRuntimeExecutionLibrary.Instance);
    }
}

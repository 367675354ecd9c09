using NationalInstruments.Core;
using NationalInstruments.NativeTarget.Runtime;

using System;

namespace NationalInstruments.NativeTarget
{
    /// <summary>
    /// Class used to manage an opaque data pointer for the native target.
    /// Incapsulzes a basic IntPtr (though it is really a final IntPtr) that will be disposed when 
    /// this instance is disposed.
    /// </summary>
    /// <remarks>
    /// This doesn't support marshaling, to maintain performance.
    /// However, it does pin this data pointer.  Since this will be used as a 
    /// method argument, we need to keep it valid for the duration of the call.
    /// </remarks>
    public sealed class NativeDataPointer : IDisposable
    {
        NativeDataLibrary _nativeDataLibrary;

        /// <summary>
        /// Return the internal data pointer to the caller.
        /// </summary>
        public IntPtr DataPointer { get; private set; }

        /// <summary>
        /// Create an unitialized data pointer.
        /// </summary>
        /// <param name="dataPointer">The native data pointer</param>
        /// <param name="nativeDataLibrary">The native dataLibrary that we used to call <see cref="NativeDataLibrary.DSNewPtr"/></param>
        public NativeDataPointer(IntPtr dataPointer, NativeDataLibrary nativeDataLibrary)
        {
            // Ownership passes to this instance: Dispose or the finalizer frees the pointer
            // through the given library.
            DataPointer = dataPointer;
            _nativeDataLibrary = nativeDataLibrary;
        }

        /// <summary>
        /// Disposes the object.
        /// </summary>
        public void Dispose()
        {
            // The lock keeps two concurrent Dispose calls from both seeing a non-zero pointer and
            // freeing it twice.
            lock (this)
            {
                Dispose(true);
            }

            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            // The pointer is zeroed after freeing, which makes later Dispose calls and the
            // finalizer do nothing.
            if (DataPointer != IntPtr.Zero)
            {
                _nativeDataLibrary.DSDisposePointer(DataPointer);
                DataPointer = IntPtr.Zero;
            }
        }
        /// <summary>
        /// Finalizes an instance of the <see cref="NativeDataPointer" /> class.
        /// </summary>
        ~NativeDataPointer()
        {
            try
            {
                // The finalizer does not take the lock, because no other reference can exist once
                // finalization starts.
                Dispose(false);
            }
            catch (Exception e) when (ExceptionHelper.ShouldExceptionBeCaught(e))
            {
                // Silent exceptions OK in finalizers.
                // On fatal exceptions we want things to go down as quickly as possible, so even a finalizers may not run.
            }
        }
    }
}

// Stand-in for the runtime engine: its memory manager (the DS* exports).
using System;
using System.Collections.Generic;
using System.Runtime.InteropServices;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>
    /// The engine's memory manager. A pointer is a block of global memory; a handle is a global
    /// pointer to such a block, whose size the engine keeps.
    /// </summary>
    public sealed partial class NativeEngine
    {
        private readonly Dictionary<IntPtr, int> _handleSizes = new Dictionary<IntPtr, int>();

        /// <summary>
        /// An allocation failure throws OutOfMemoryException in this stub, unlike the engine's
        /// DSNewPtr, which returns a null pointer instead.
        /// </summary>
        public IntPtr DSNewPtr(int size) => Marshal.AllocHGlobal(Math.Max(1, size));

        public IntPtr DSNewPClr(UIntPtr size)
        {
            int length = (int)size.ToUInt64();
            IntPtr pointer = DSNewPtr(length);
            for (int i = 0; i < length; i++)
            {
                Marshal.WriteByte(pointer, i, 0);
            }
            return pointer;
        }

        public MgErr DSDisposePointer(IntPtr pointer)
        {
            if (pointer == IntPtr.Zero)
            {
                return MgErr.MgArgErr;
            }
            Marshal.FreeHGlobal(pointer);
            return MgErr.NoError;
        }

        public IntPtr DSNewHandle(int size)
        {
            IntPtr handle = Marshal.AllocHGlobal(IntPtr.Size);
            Marshal.WriteIntPtr(handle, Marshal.AllocHGlobal(Math.Max(1, size)));
            lock (_handleSizes)
            {
                _handleSizes[handle] = size;
            }
            return handle;
        }

        public int DSGetHandleSize(IntPtr handle)
        {
            lock (_handleSizes)
            {
                return _handleSizes.TryGetValue(handle, out int size) ? size : throw new ArgumentException("Not a handle of the runtime engine.");
            }
        }

        public MgErr DSSetHandleSize(IntPtr handle, UIntPtr size)
        {
            int length = (int)size.ToUInt64();
            lock (_handleSizes)
            {
                if (!_handleSizes.ContainsKey(handle))
                {
                    return MgErr.MgArgErr;
                }
                Marshal.WriteIntPtr(handle, Marshal.ReAllocHGlobal(Marshal.ReadIntPtr(handle), (IntPtr)Math.Max(1, length)));
                _handleSizes[handle] = length;
            }
            return MgErr.NoError;
        }

        public MgErr DSDisposeHandle(IntPtr handle)
        {
            lock (_handleSizes)
            {
                if (!_handleSizes.Remove(handle))
                {
                    return MgErr.MgArgErr;
                }
            }
            Marshal.FreeHGlobal(Marshal.ReadIntPtr(handle));
            Marshal.FreeHGlobal(handle);
            return MgErr.NoError;
        }
    }
}

// Stand-in for the runtime engine: one C# method per export the plug-in binds, named as the export.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>
    /// The runtime engine. Each public method is an export, named as the plug-in names it; the
    /// partial files group them by area. It keeps plain tables (contexts, loaded VIs, classes,
    /// components, debugging state) and calls back what the plug-in registered. It makes no
    /// machine code. Memory it hands out is allocated through its own DS* functions.
    /// </summary>
    public sealed partial class NativeEngine
    {
        /// <summary>The one engine of the process.</summary>
        public static NativeEngine Instance { get; } = new NativeEngine();

        private readonly object _lock = new object();
        private long _nextHandle = 0x1000;

        private NativeEngine()
        {
        }

        /// <summary>A fresh, never reused handle value.</summary>
        private long NextHandle()
        {
            lock (_lock)
            {
                return _nextHandle += 0x10;
            }
        }

        /// <summary>Reads the bytes of an engine handle.</summary>
        private byte[] ReadHandle(IntPtr handle)
        {
            var bytes = new byte[DSGetHandleSize(handle)];
            Marshal.Copy(Marshal.ReadIntPtr(handle), bytes, 0, bytes.Length);
            return bytes;
        }

        /// <summary>A new engine handle holding <paramref name="bytes"/>.</summary>
        private IntPtr NewHandle(byte[] bytes)
        {
            IntPtr handle = DSNewHandle(bytes.Length);
            Marshal.Copy(bytes, 0, Marshal.ReadIntPtr(handle), bytes.Length);
            return handle;
        }

        /// <summary>A new engine handle holding a length-prefixed UTF-8 string.</summary>
        internal IntPtr NewStringHandle(string text) => NewStringHandle(Encoding.UTF8.GetBytes(text ?? string.Empty));

        /// <summary>A new engine handle holding an int32 length and <paramref name="bytes"/>.</summary>
        internal IntPtr NewStringHandle(byte[] bytes)
        {
            IntPtr handle = DSNewHandle(4 + bytes.Length);
            IntPtr block = Marshal.ReadIntPtr(handle);
            Marshal.WriteInt32(block, bytes.Length);
            Marshal.Copy(bytes, 0, block + 4, bytes.Length);
            return handle;
        }
    }
}

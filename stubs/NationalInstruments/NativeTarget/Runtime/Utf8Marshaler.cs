// Stand-in for the runtime engine's managed wrapper: UTF-8 strings across the engine boundary.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace NationalInstruments.NativeTarget.Runtime
{
    /// <summary>
    /// Marshals strings (and <see cref="Utf8StringBuilder"/>s) as zero-terminated UTF-8 in global
    /// memory, and reads UTF-8 the engine hands back.
    /// </summary>
    public sealed class Utf8Marshaler : ICustomMarshaler
    {
        private static readonly Utf8Marshaler _instance = new Utf8Marshaler();

        /// <summary>Called by the interop layer for a custom-marshaled parameter.</summary>
        public static ICustomMarshaler GetInstance(string cookie) => _instance;

        public IntPtr MarshalManagedToNative(object managedObject)
        {
            if (managedObject == null)
            {
                return IntPtr.Zero;
            }
            byte[] bytes = Encoding.UTF8.GetBytes(managedObject.ToString());
            IntPtr native = Marshal.AllocHGlobal(bytes.Length + 1);
            Marshal.Copy(bytes, 0, native, bytes.Length);
            Marshal.WriteByte(native, bytes.Length, 0);
            return native;
        }

        public object MarshalNativeToManaged(IntPtr native) => NativeToString(native);

        public void CleanUpNativeData(IntPtr native)
        {
            if (native != IntPtr.Zero)
            {
                Marshal.FreeHGlobal(native);
            }
        }

        public void CleanUpManagedData(object managedObject)
        {
        }

        public int GetNativeDataSize() => -1;

        /// <summary>Reads a zero-terminated UTF-8 string; null for a null pointer.</summary>
        public static string NativeToString(IntPtr native)
        {
            if (native == IntPtr.Zero)
            {
                return null;
            }
            int length = 0;
            while (Marshal.ReadByte(native, length) != 0)
            {
                length++;
            }
            return NativeToString(native, length);
        }

        /// <summary>Reads <paramref name="length"/> bytes of UTF-8.</summary>
        public static string NativeToString(IntPtr native, int length)
        {
            var bytes = new byte[length];
            Marshal.Copy(native, bytes, 0, length);
            return Encoding.UTF8.GetString(bytes);
        }
    }
}

// Stand-in for the runtime engine: the layout of variant data.
using System;
using System.Runtime.InteropServices;
using System.Text;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>
    /// Variant data in engine memory: a handle (zero for an empty variant) to an int32 length, the
    /// value's type text in UTF-8 of that length, and the value flattened by that type.
    /// </summary>
    public static class EngineVariant
    {
        /// <summary>A new variant handle holding a value of type <paramref name="typeText"/>, flattened.</summary>
        public static IntPtr NewHandle(string typeText, byte[] flattenedValue, NativeEngine engine)
        {
            byte[] text = Encoding.UTF8.GetBytes(typeText);
            IntPtr handle = engine.DSNewHandle(4 + text.Length + flattenedValue.Length);
            IntPtr block = Marshal.ReadIntPtr(handle);
            Marshal.WriteInt32(block, text.Length);
            Marshal.Copy(text, 0, block + 4, text.Length);
            Marshal.Copy(flattenedValue, 0, block + 4 + text.Length, flattenedValue.Length);
            return handle;
        }

        /// <summary>Reads the variant in <paramref name="slot"/>; false for an empty variant.</summary>
        public static bool Read(IntPtr slot, NativeEngine engine, out string typeText, out byte[] flattenedValue)
        {
            IntPtr handle = Marshal.ReadIntPtr(slot);
            typeText = null;
            flattenedValue = null;
            if (handle == IntPtr.Zero)
            {
                return false;
            }
            IntPtr block = Marshal.ReadIntPtr(handle);
            int textLength = Marshal.ReadInt32(block);
            var text = new byte[textLength];
            Marshal.Copy(block + 4, text, 0, textLength);
            typeText = Encoding.UTF8.GetString(text);
            flattenedValue = new byte[engine.DSGetHandleSize(handle) - 4 - textLength];
            Marshal.Copy(block + 4 + textLength, flattenedValue, 0, flattenedValue.Length);
            return true;
        }
    }
}

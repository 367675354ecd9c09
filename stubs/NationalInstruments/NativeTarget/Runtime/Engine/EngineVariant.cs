// Stand-in for the runtime engine: the layout of variant data.
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;

namespace NationalInstruments.NativeTarget.Runtime.Engine
{
    /// <summary>
    /// Variant data in engine memory: a handle (zero for an empty variant) to an int32 length and
    /// the value's type text in UTF-8 of that length, then an int32 length and the value flattened
    /// by that type. The flat form of a variant is the int32 size of that block and the block.
    /// </summary>
    public static class EngineVariant
    {
        /// <summary>A new variant handle holding a value of type <paramref name="typeText"/>, flattened.</summary>
        public static IntPtr NewHandle(string typeText, byte[] flattenedValue, NativeEngine engine)
        {
            byte[] text = Encoding.UTF8.GetBytes(typeText);
            var block = new byte[8 + text.Length + flattenedValue.Length];
            BitConverter.GetBytes(text.Length).CopyTo(block, 0);
            text.CopyTo(block, 4);
            BitConverter.GetBytes(flattenedValue.Length).CopyTo(block, 4 + text.Length);
            flattenedValue.CopyTo(block, 8 + text.Length);
            return NewHandle(block, engine);
        }

        /// <summary>Reads the variant in <paramref name="slot"/>; false for an empty variant.</summary>
        public static bool Read(IntPtr slot, out string typeText, out byte[] flattenedValue)
        {
            byte[] block = ReadBlock(slot);
            typeText = null;
            flattenedValue = null;
            if (block.Length == 0)
            {
                return false;
            }
            int textLength = BitConverter.ToInt32(block, 0);
            typeText = Encoding.UTF8.GetString(block, 4, textLength);
            flattenedValue = new byte[BitConverter.ToInt32(block, 4 + textLength)];
            Array.Copy(block, 8 + textLength, flattenedValue, 0, flattenedValue.Length);
            return true;
        }

        /// <summary>Writes the variant in <paramref name="slot"/> in its flat form.</summary>
        public static void Flatten(IntPtr slot, BinaryWriter writer)
        {
            byte[] block = ReadBlock(slot);
            writer.Write(block.Length);
            writer.Write(block);
        }

        /// <summary>Reads a variant's flat form into <paramref name="slot"/> (which must hold an empty variant).</summary>
        public static void Unflatten(BinaryReader reader, IntPtr slot, NativeEngine engine)
        {
            byte[] block = reader.ReadBytes(reader.ReadInt32());
            Marshal.WriteIntPtr(slot, block.Length == 0 ? IntPtr.Zero : NewHandle(block, engine));
        }

        private static byte[] ReadBlock(IntPtr slot)
        {
            IntPtr handle = Marshal.ReadIntPtr(slot);
            if (handle == IntPtr.Zero)
            {
                return new byte[0];
            }
            IntPtr block = Marshal.ReadIntPtr(handle);
            int textLength = Marshal.ReadInt32(block);
            var bytes = new byte[8 + textLength + Marshal.ReadInt32(block, 4 + textLength)];
            Marshal.Copy(block, bytes, 0, bytes.Length);
            return bytes;
        }

        private static IntPtr NewHandle(byte[] block, NativeEngine engine)
        {
            IntPtr handle = engine.DSNewHandle(block.Length);
            Marshal.Copy(block, 0, Marshal.ReadIntPtr(handle), block.Length);
            return handle;
        }
    }
}

/*
 * Checks a raw bitmap icon frame buffer and reads its size and bit depth from fixed byte offsets.
 * The constructor rejects short buffers, then reads and checks the width, then checks the height
 * against that width, and only then sets Width and Height. BitsPerPixel is read from the buffer on
 * every access.
 */
using System;
using NationalInstruments.ComponentEditor.Compiler;

namespace NationalInstruments.NativeTarget.Compiler
{
    internal class BmpIconImageFrame : IconImageFrame
    {
        private const int WidthOffsetInBuffer = 4;
        private const int HeightOffsetInBuffer = 8;
        private const int BitsPerPixelOffsetInBuffer = 14;
        private const int MinimumLength = 18;

        private readonly byte[] _buffer;

        public BmpIconImageFrame(byte[] buffer)
        {      
            // Buffers of 18 bytes or fewer are rejected. The reads below need bytes 4–7, 8–11 and
            // 14–15, so every read stays inside any accepted buffer. A null buffer throws on
            // Length.
            if (buffer.Length <= MinimumLength)
            {
                throw new ComponentTargetIconFileInvalidException("This icon file is not supported/valid.");
            }

            this._buffer = buffer;
            int width = CheckWidth();
            int height = CheckHeight(width);
          
            Width = width;
            Height = height;
        }

        private int CheckWidth()
        {
            int dimension = BitConverter.ToInt32(this._buffer, WidthOffsetInBuffer);
            if (!IsDimensionInRange(dimension))
            {
                throw new ComponentTargetIconFileInvalidException("This icon file is not supported/valid:the width was out of range.");
            }
            return dimension;
        }

        private int CheckHeight(int width)
        {
            int dimensionInBuffer = BitConverter.ToInt32(this._buffer, HeightOffsetInBuffer);
            // The stored height must be exactly twice the width. For example, width 32 needs a
            // stored height of 64, and the halved value, 32, becomes Height.
            if (dimensionInBuffer != width * 2)
            {
                throw new ComponentTargetIconFileInvalidException("This icon file is not supported/valid:the height isn't correct.");
            }

            return dimensionInBuffer / 2;
        }

        public sealed override int Width { get; protected set; }
        public sealed override int Height { get; protected set; }
            
        public override int BitsPerPixel
        {
            get
            {
                return BitConverter.ToUInt16(this._buffer, BitsPerPixelOffsetInBuffer);
            }
        }
    }
}

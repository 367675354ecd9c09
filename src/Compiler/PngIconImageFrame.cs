using System;
using NationalInstruments.ComponentEditor.Compiler;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// Reads width, height and bit depth from the IHDR chunk of a PNG image inside an icon frame buffer.
    /// </summary>
    internal class PngIconImageFrame : IconImageFrame
    {
        private const int WidthOffsetInBuffer = 16;
        private const int HeightOffsetInBuffer = 20;
        private const int BitDepthOffsetInBuffer = 24;
        private const int ColorTypeOffsetInBuffer = 25;
        private const int MinimumLength = 26;

        private readonly byte[] _buffer;

        public PngIconImageFrame(byte[] buffer)
        {
            if (buffer.Length <= MinimumLength)
            {
                throw new ComponentTargetIconFileInvalidException("This icon file is not supported/valid.");
            }

            _buffer = buffer;
            Width = CheckDimension(ReadBigEndianInt32(WidthOffsetInBuffer), "width");
            Height = CheckDimension(ReadBigEndianInt32(HeightOffsetInBuffer), "height");
        }

        public sealed override int Width { get; protected set; }

        public sealed override int Height { get; protected set; }

        /// <summary>
        /// Bit depth times the channels of the PNG color type; -1 for a color type PNG does not define.
        /// </summary>
        public override int BitsPerPixel
        {
            get
            {
                int bitDepth = _buffer[BitDepthOffsetInBuffer];
                switch (_buffer[ColorTypeOffsetInBuffer])
                {
                    case 0: // grayscale
                    case 3: // indexed
                        return bitDepth;
                    case 2: // RGB
                        return bitDepth * 3;
                    case 4: // grayscale with alpha
                        return bitDepth * 2;
                    case 6: // RGBA
                        return bitDepth * 4;
                    default:
                        return -1;
                }
            }
        }

        private int ReadBigEndianInt32(int offset)
        {
            return (_buffer[offset] << 24) | (_buffer[offset + 1] << 16) | (_buffer[offset + 2] << 8) | _buffer[offset + 3];
        }

        private int CheckDimension(int dimension, string name)
        {
            if (!IsDimensionInRange(dimension))
            {
                throw new ComponentTargetIconFileInvalidException("This icon file is not supported/valid:the " + name + " was out of range.");
            }
            return dimension;
        }
    }
}

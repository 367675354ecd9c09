using System;
using System.Linq;
using NationalInstruments.ComponentEditor.Compiler;

namespace NationalInstruments.NativeTarget.Compiler
{
    /// <summary>
    /// This class holds all the representations of multi-resolution icon frames (actually also multi-color).
    /// </summary>
    internal abstract class IconImageFrame
    {
        /// <summary>
        /// Width of the icon image.
        /// </summary>
        public abstract int Width { get; protected set; }

        /// <summary>
        /// Height of the icon image.
        /// </summary>
        public abstract int Height { get; protected set; }

        /// <summary>
        /// Number of bits representing the color of each pixel.
        /// </summary>
        public abstract int BitsPerPixel { get; }

        /// <summary>
        /// Creates a PNG or a bitmap icon frame, depending on the content of the buffer.
        /// </summary>
        /// <param name="buffer">The image data of the frame</param>
        /// <returns>The icon frame</returns>
        public static IconImageFrame FromStream(byte[] buffer)
        {
            if (IsPng(buffer))
            {
                // Any buffer not starting with the PNG signature is handed to the bitmap reader,
                // which must reject data it cannot parse.
                return new PngIconImageFrame(buffer);
            }
            else
            {
                return new BmpIconImageFrame(buffer);
            }
        }

        private static bool IsPng(byte[] buffer)
        {
            var validPngSignature = new byte[] { 137, 80, 78, 71, 13, 10, 26, 10 };
            // A buffer no longer than the signature is rejected outright; an 8-byte buffer that
            // equals the signature still throws, because a signature with no image data is not a
            // valid icon.
            if (buffer.Length <= validPngSignature.Length)
            {
                throw new ComponentTargetIconFileInvalidException("This icon file is not supported/valid.");
            }

            return validPngSignature.SequenceEqual(buffer.Take(validPngSignature.Length));
        }

        /// <summary>
        /// Check if the bitmap width/height are within being 0-256
        /// </summary>
        /// <param name="length">Either the width or the height of the icon</param>
        /// <returns>If it is in range</returns>
        protected bool IsDimensionInRange(int length)
        {
            // Range is 1 to 256 inclusive; 0 and negative values fail.
            return (length <= 256) && (length > 0);
        }
    }
}

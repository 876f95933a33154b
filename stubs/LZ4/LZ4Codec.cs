// Stand-in for LZ4Codec (outside library not served by any registry): LZ4 compression of a byte
// array into a self-describing block and back, handed on to the served K4os.Compression.LZ4.
using System;
using K4os.Compression.LZ4;

namespace LZ4
{
    public static class LZ4Codec
    {
        /// <summary>
        /// Compresses inputLength bytes from inputOffset on, at most up to the end of the array (so
        /// int.MaxValue takes the rest), into a block that Unwrap turns back into those bytes.
        /// </summary>
        public static byte[] Wrap(byte[] inputBuffer, int inputOffset, int inputLength)
        {
            int length = (int)Math.Min((long)inputLength, inputBuffer.Length - inputOffset);
            return LZ4Pickler.Pickle(inputBuffer, inputOffset, length);
        }

        /// <summary>
        /// The bytes of a block made by Wrap; an empty array gives an empty array.
        /// </summary>
        public static byte[] Unwrap(byte[] inputBuffer)
        {
            if (inputBuffer.Length == 0)
            {
                return new byte[0];
            }
            return LZ4Pickler.Unpickle(inputBuffer);
        }
    }
}

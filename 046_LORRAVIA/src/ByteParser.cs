/*
 * Holds a BinaryWriter over a growable in-memory buffer and a BinaryReader over a given byte
 * array; ResetWriter must run first, or ToBytes returns null.
 */
using System.Linq;
using System.IO;

namespace LORRAVIA
{
    public class ByteParser
    {
        public BinaryWriter Writer { get; private set; }

        public void ResetWriter(int cap = 0) => Writer = new BinaryWriter(new MemoryStream(cap));

        // read everything written so far
        public byte[] ToBytes() => (Writer?.BaseStream as MemoryStream)?.ToArray();

        public BinaryReader Reader { get; private set; }

        // prepare
        public bool SetReader(byte[] data)
        {
            // Null or empty input leaves Reader as it was and returns false.
            if (data == null || (data.Any() == false))
                return false;

            Reader = new BinaryReader(new MemoryStream(data));

            return true;
        }
    }
}

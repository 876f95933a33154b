/*
 * Collects ints, doubles, length-prefixed UTF-8 strings and length-prefixed byte arrays in one
 * in-memory stream, in call order. BitReader reads them back only if its getters are called in the
 * same sequence. flush hands over everything written so far.
 */
using System;
using System.IO;
using System.Security;

namespace LORRAVIA.IO
{
    public class BitBuilder
    {
        private BinaryWriter _writer;

        public BitBuilder()
        {
            _writer = new BinaryWriter(new MemoryStream());
        }
        
        public void add_string(string s)
        {
            _writer.Write(BitConverterExtension.GetBytes(s));
        }
        
        public void add_int(int value)
        {
            _writer.Write(BitConverter.GetBytes(value));
        }

        public void add_double(double value)
        {
            _writer.Write(BitConverter.GetBytes(value));
        }

        public void add_bytes(byte[] bytes)
        {
            // The 4-byte count lets BitReader.get_bytes know how many bytes follow; for example, a
            // 3-byte array takes 7 bytes.
            add_int(bytes.Length);
            _writer.Write(bytes);
        }

        public byte[] flush()
        {
            _writer.BaseStream.Position = 0;
            var bytes = ((MemoryStream)_writer.BaseStream).ToArray();
            // A new writer is created so the next add starts an empty buffer.
            _writer = new BinaryWriter(new MemoryStream());
            return bytes;
        }
    }
}

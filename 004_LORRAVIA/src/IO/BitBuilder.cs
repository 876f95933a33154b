/*
 * Packs values into a byte array and reads them back in sequence. Numbers use BitConverter's
 * machine byte order, and nothing marks a value's type, so reads must follow the exact order of
 * writes. Archiver uses this pair for chunk headers: an int part index, then length-prefixed
 * bytes.
 */
using System;
using System.IO;
using System.Text;

namespace LORRAVIA.IO
{
    public class BitReader
    {
        private readonly byte[] _bytes;
        /// <summary>
        /// Read offset; each getter advances it by the size it consumed.
        /// </summary>
        private int _index;
        
        public BitReader(byte[] bytes)
        {
            _bytes = bytes;
            _index = 0;
        }

        public string get_string()
        {
            var s = BitConverterExtension.ToString(_bytes, _index, out var bytes_used);
            _index += bytes_used;
            return s;
        }

        public double get_double()
        {
            var n = BitConverter.ToDouble(_bytes, _index);
            _index += 8;
            return n;
        }

        public int get_int()
        {
            var n = BitConverter.ToInt32(_bytes, _index);
            _index += 4;
            return n;
        }

        public bool get_bool()
        {
            // A bool takes one byte.
            var b = BitConverter.ToBoolean(_bytes, _index);
            _index += 1;
            return b;
        }

        public byte[] get_bytes()
        {
            // The 4-byte length prefix written by add_bytes comes first.
            var length = BitConverter.ToInt32(_bytes, _index);
            _index += 4;
            var remaining = _bytes.Length - _index;
            // A declared length beyond the data yields a shorter array, but the offset still
            // advances by the full length.
            var take_length = Math.Min(length, remaining);
            var consumed_bytes = new byte[take_length];
            Buffer.BlockCopy(_bytes, _index, consumed_bytes, 0, take_length);
            _index += length;
            return consumed_bytes;
        }
    }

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

        public void add_bool(bool value)
        {
            _writer.Write(BitConverter.GetBytes(value));
        }

        public void add_double(double value)
        {
            _writer.Write(BitConverter.GetBytes(value));
        }

        public void add_bytes(byte[] bytes)
        {
            // Length prefix first, so get_bytes knows how much to take.
            add_int(bytes.Length);
            _writer.Write(bytes);
        }

        public byte[] flush()
        {
            _writer.BaseStream.Position = 0;
            var bytes = ((MemoryStream) _writer.BaseStream).ToArray();
            // A fresh writer after each flush lets one builder produce several independent arrays,
            // which the chunking loop relies on.
            _writer = new BinaryWriter(new MemoryStream());
            return bytes;
        }
    }
}

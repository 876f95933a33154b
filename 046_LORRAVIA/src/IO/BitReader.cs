/*
 * Reads back, in order, the values that BitBuilder wrote, using _index as a cursor that each
 * getter moves past the bytes it used. The buffer has no type tags, so getters must be called in
 * the same order as the matching add calls.
 */
using System;

namespace LORRAVIA.IO
{
    public class BitReader
    {
        private readonly byte[] _bytes;
        private int _index;

        public BitReader(byte[] bytes)
        {
            this._bytes = bytes;
            this._index = 0;            
        }

        public string get_string()
        {
            var str = BitConverterExtension.ToString(this._bytes, this._index, out int count);
            _index += count;
            return str;
        }
        
        public double get_double()
        {
            var d = BitConverter.ToDouble(this._bytes, this._index);
            this._index += sizeof(double);
            return d;
        }

        public int get_int()
        {
            int i = BitConverter.ToInt32(this._bytes, this._index);
            this._index += sizeof(int);
            return i;
        }

        public byte[] get_bytes()
        {
            var length = BitConverter.ToInt32(this._bytes, this._index);
            this._index += sizeof(int);
            var available = this._bytes.Length - this._index;
            // The copy is limited to the bytes left, so a prefix larger than what remains gives a
            // shorter array instead of an exception.
            var bytesToCopy = Math.Min(length, available);
            var copy = new byte[bytesToCopy];
            Buffer.BlockCopy(this._bytes, this._index, copy, 0, bytesToCopy);
            this._index += length;
            return copy;
        }
    }
}

/*
 * Converts strings, points, ints and nested int lists to and from flat byte arrays in the
 * platform's byte order. Strings and inner int lists get a 4-byte prefix, so each GetBytes
 * overload pairs with a reader here that walks the buffer by those prefixes. Points need no prefix
 * because each one is a fixed 24 bytes.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using devDept.Geometry;

namespace LORRAVIA.IO
{
    public class BitConverterExtension
    {
        public static byte[] GetBytes(IEnumerable<string> strings)
        {
            // The output is the same as joining GetBytes(string) for each item, so ToStringArray
            // can split it again.
            return strings.SelectMany(s =>
            {
                var bytes = System.Text.Encoding.UTF8.GetBytes(s);
                return BitConverter.GetBytes(bytes.Length).Concat(bytes);
            })
            .ToArray();
        }

        public static byte[] GetBytes(String s)
        {
            var bytes = System.Text.Encoding.UTF8.GetBytes(s);
            // The prefix is the UTF-8 byte count, not the character count, so "é" is stored as 2
            // bytes.
            return BitConverter.GetBytes(bytes.Length).Concat(bytes).ToArray();
        }

        public static String ToString(byte[] bytes, int start_index, out int byte_count)
        {
            int length = BitConverter.ToInt32(bytes, start_index);
            // The count returned includes the 4-byte prefix, so "abc" reports 7 and a caller can
            // step past the whole entry.
            byte_count = length + 4;
            return System.Text.Encoding.UTF8.GetString(bytes, start_index + 4, length);
        }
        
        public static byte[] GetBytes(Point3D point)
        {
            // X, Y and Z are written as three 8-byte doubles, 24 bytes per point.
            return new[] { point.X, point.Y, point.Z }.SelectMany(BitConverter.GetBytes).ToArray();
        }

        public static byte[] GetBytes(IEnumerable<Point3D> points)
        {
            return points.SelectMany(GetBytes).ToArray();
        }

        public static IEnumerable<Point3D> ToPointEnumerable(byte[] bytes)
        {
            const int point_size = 3 * sizeof(double);
            int start_index = 0;
            // Only whole 24-byte records are read, so a 50-byte buffer yields two points and its
            // last 2 bytes are ignored.
            while(bytes.Length - start_index >= point_size)
            {
                yield return ToPoint3D(bytes, start_index);
                start_index += point_size;
            }
        }

        public static Point3D ToPoint3D(byte[] bytes, int start_index = 0)
        {
            // Returns null instead of throwing when fewer than 24 bytes remain after start_index.
            if (bytes.Length - start_index < 3 * sizeof(double)) return null;
            var x = BitConverter.ToDouble(bytes, start_index);
            var y = BitConverter.ToDouble(bytes, start_index + sizeof(double));
            var z = BitConverter.ToDouble(bytes, start_index + 2 * sizeof(double));
            return new Point3D(x, y, z);
        }
        
        public static byte[] GetBytes(IEnumerable<int> array)
        {
            if (array == null)
            {
                throw new ArgumentNullException(nameof(array));
            }

            return array.SelectMany(BitConverter.GetBytes).ToArray();
        }

        public static byte[] GetBytes(List<List<int>> ints)
        {
            if (ints == null)
            {
                throw new ArgumentNullException(nameof(ints));
            }
            return ints.SelectMany(l =>
            {
                var bytes = l.SelectMany(BitConverter.GetBytes);
                // Each inner list is prefixed with its element count, not its byte length; for
                // example, the list [5, 6] becomes 12 bytes, with a count of 2 followed by two
                // ints.
                return BitConverter.GetBytes(l.Count).Concat(bytes);
            })
            .ToArray();
        }

        public static IEnumerable<String> ToStringArray(byte[] bytes)
        {
            int position = 0;
            // Every byte is taken to belong to a prefixed string, so the buffer must hold nothing
            // else.
            while (position < bytes.Length)
            {
                var length = BitConverter.ToInt32(bytes, position);
                position += 4;
                var s = System.Text.Encoding.UTF8.GetString(bytes, position, length);
                position += length;
                yield return s;
            }
        }

        public static IEnumerable<int> ToInt32Array(byte[] bytes, int start_index = 0, int length_in_bytes = -1)
        {
            const int int_size = 4;

            if(bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }
            
            // A negative length means the whole array is read, which matches the default of -1.
            length_in_bytes = length_in_bytes < 0 ? bytes.Length : length_in_bytes;

            for (int i = 0; i < length_in_bytes; i += int_size)
            {
                yield return BitConverter.ToInt32(bytes, start_index + i);
            }
        }

        public static IEnumerable<List<int>> ToArrayOfInt32Arrays(byte[] bytes)
        {
            if (bytes == null)
            {
                throw new ArgumentNullException(nameof(bytes));
            }

            int position = 0;
            while (position < bytes.Length)
            {
                var length = BitConverter.ToInt32(bytes, position);
                position += 4;
                // The prefix is an element count, so it is multiplied by 4; a count of 3 consumes
                // 12 bytes after the prefix.
                var byte_count = length * 4;
                // ToList builds each inner list in full before the cursor moves on to the next
                // prefix.
                yield return ToInt32Array(bytes, position, byte_count).ToList();
                position += byte_count;
            }
        }
    }
}

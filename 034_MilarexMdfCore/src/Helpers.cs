/*
 * Converts between .NET strings and the null-terminated UTF-8 byte buffers that native calls take
 * and fill, and copies raw memory. ToNullTerminatedUtf8 sends a single string out.
 * MarshaledArrayOfStrings is used when native code needs an array of string pointers. The decoders
 * turn returned buffers or pointers back into strings, stopping at the first zero byte.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Runtime.InteropServices;

namespace Milarex.Mdf.Core
{
    public static class Helpers
    {
        /// <summary>
        /// Holds one pinned GCHandle per string so the pointers in Array stay valid until Dispose.
        /// Callers dispose it after the native call returns, as PrepareReport does with a using
        /// block.
        /// </summary>
        public class MarshaledArrayOfStrings : IDisposable
        {
            private readonly List<GCHandle> pinnedHandles;
            private readonly IntPtr[] marshaledArray;

            public MarshaledArrayOfStrings(string[] values)
            {
                // To marshal an array of strings, we have to marshal each individual string
                // into a pinned buffer and then point to the buffer from an array of pointers.
                pinnedHandles = new List<GCHandle>(values.Length);
                marshaledArray = new IntPtr[values.Length];
                bool success = false;
                try
                {
                    for (int i = 0; i < values.Length; ++i)
                    {
                        byte[] valueBuffer = values[i].ToNullTerminatedUtf8();
                        GCHandle pinnedHandle = GCHandle.Alloc(valueBuffer, GCHandleType.Pinned);
                        pinnedHandles.Add(pinnedHandle);
                        // A null input string has no buffer, so its slot holds IntPtr.Zero and
                        // native code sees a null pointer.
                        marshaledArray[i] = valueBuffer == null ? IntPtr.Zero : Marshal.UnsafeAddrOfPinnedArrayElement(valueBuffer, 0);
                    }
                    success = true;
                }
                finally
                {
                    // If any conversion or pin throws, the handles pinned so far are freed here
                    // and the exception still propagates.
                    if (!success)
                    {
                        Dispose();
                    }
                }
            }

            public IntPtr[] Array => marshaledArray;

            public void Dispose()
            {
                for (int i = 0; i < pinnedHandles.Count; ++i)
                {
                    pinnedHandles[i].Free();
                }

                pinnedHandles.Clear();
            }
        }

        public static byte[] ToNullTerminatedUtf8(this string value)
        {
            if (value == null)
            {
                return null;
            }

            // A new byte array is zero-filled, so the extra last byte is the terminator. For "é",
            // UTF-8 needs 2 bytes, which gives a 3-byte buffer ending in 0.
            var buffer = new byte[Encoding.UTF8.GetByteCount(value) + 1 /* NULL terminator */];
            Encoding.UTF8.GetBytes(value, 0, value.Length, buffer, 0);
            return buffer;
        }

        public static string NullTerminatedUtf8ToString(byte[] buffer)
        {
            if (buffer == null)
            {
                return null;
            }

            // With no zero byte the whole buffer is decoded. For {0x41, 0x42, 0, 0x43}, count
            // becomes 2 and the result is "AB".
            var count = buffer.Length;
            for (int i = 0; i < buffer.Length; ++i)
            {
                if (buffer[i] == '\0')
                {
                    count = i;
                    break;
                }
            }

            return Encoding.UTF8.GetString(buffer, 0, count);
        }

        public static unsafe string NullTerminatedUtf8ToString(IntPtr pointer)
        {
            // Unlike the byte[] overload, a null pointer gives an empty string rather than null.
            if (pointer == IntPtr.Zero)
                return string.Empty;

            byte* cStringBuffer = (byte*)pointer;
            int length = 0;
            // The first pass only measures the length so the managed buffer can be sized exactly.
            // The int.MaxValue check throws before the counter could overflow.
            while (cStringBuffer[length] != '\0')
            {
                if (length == int.MaxValue)
                    throw new ArgumentException("Null terminated string exceeded max string length");
                else
                    length++;
            }
            byte[] stringBuffer = new byte[length];
            length = 0;
            while (cStringBuffer[length] != '\0')
            {
                stringBuffer[length] = cStringBuffer[length];
                length++;
            }

            return Encoding.UTF8.GetString(stringBuffer);
        }

        public static string KnownLengthUtf8ToString(byte[] buffer, int length)
        {
            return Encoding.UTF8.GetString(buffer, 0, length);
        }

        public static string[] EmptyStringArray()
        {
            return new string[0];
        }

        public static unsafe void MemoryCopy(void* source, void* destination, long destinationSizeInBytes, long sourceBytesToCopy)
        {
            var bytesToCopy = Math.Min(destinationSizeInBytes, sourceBytesToCopy);
            var src = (byte*)source;
            var dst = (byte*)destination;
            // Copy direction is chosen so overlapping bytes are read before they are overwritten.
            // With source at 100, destination at 102 and 4 bytes, copying backwards from the last
            // byte reads 103 and 102 before they are written. At most destinationSizeInBytes bytes
            // are copied.
            if (source > destination)
            {
                for (long i = 0; i < bytesToCopy; i++)
                {
                    *dst++ = *src++;
                }
            }
            else
            {
                src = (byte*)source + bytesToCopy - 1;
                dst = (byte*)destination + bytesToCopy - 1;
                for (long i = 0; i < bytesToCopy; i++)
                {
                    *dst-- = *src--;
                }
            }
        }

        public static unsafe void MemoryCopy(byte[] source, IntPtr destination, long destinationSizeInBytes)
        {
            fixed (byte* pointerToSource = source)
            {
                MemoryCopy(pointerToSource, destination.ToPointer(), destinationSizeInBytes, source.Length);
            }
        }

        // Intended to unmarshal a string list returned from a native dll that has been
        // converted from LPTCSTR array to a byte array stored in this format:
        //     String data, Null, String data, Null, Null
        public static string[] NullTerminatedUtf8StringListToArray(byte[] buffer)
        {
            if (buffer == null)
                throw new ArgumentNullException(nameof(buffer));

            // The first pass counts strings. Each outer step lands on a string's first byte, the
            // inner loop runs to its terminator, and the pass stops at the extra zero byte. For
            // "ab\0c\0\0" the count is 2 and the result is {"ab", "c"}. A buffer starting with
            // zero gives an empty array. A buffer without the extra zero runs past its end and
            // throws IndexOutOfRangeException.
            uint count = 0;
            for (int i = 0; buffer[i] != '\0'; ++i)
            {
                count++;
                while (buffer[++i] != '\0')
                {
                }
            }

            if (count == 0)
                return EmptyStringArray();

            string[] result = new string[count];

            int position = 0;
            uint arrayIndex = 0;
            for (int i = 0; buffer[i] != '\0'; ++i)
            {
                position = i;
                while (buffer[++i] != '\0')
                {
                }
                result[arrayIndex++] = Encoding.UTF8.GetString(buffer, position, i - position);
            }
            return result;
        }
    }
}

using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    /// <summary>
    /// A set of flags of an enum whose members are powers of two, kept as the bits of one byte.
    /// Every change raises NotifyFlagsChanged with the flags switched off and those switched on.
    /// </summary>
    public class ByteFlags<T> where T : struct, Enum
    {
        private byte _flags;

        public event FlagsChanged<T> NotifyFlagsChanged;

        public ByteFlags()
        {
        }

        public ByteFlags(params T[] flags)
        {
            foreach (T flag in flags)
                _flags |= ToBits(flag);
        }

        public ByteFlags(ByteFlags<T> other)
        {
            _flags = other._flags;
        }

        private static byte ToBits(T flag)
        {
            return Convert.ToByte(flag);
        }

        public bool IsFlagPresent(T flag)
        {
            byte bits = ToBits(flag);
            return bits != 0 && (_flags & bits) == bits;
        }

        /// <summary>
        /// True if the flag is set and no other is.
        /// </summary>
        public bool IsFlagOnlyPresent(T flag)
        {
            return IsFlagPresent(flag) && _flags == ToBits(flag);
        }

        public bool AnyFlagsPresent()
        {
            return _flags != 0;
        }

        public void SetFlag(T flag, bool isSet)
        {
            ChangeFlags(isSet ? (byte)(_flags | ToBits(flag)) : (byte)(_flags & ~ToBits(flag)));
        }

        public void ToggleFlag(T flag)
        {
            ChangeFlags((byte)(_flags ^ ToBits(flag)));
        }

        public void ClearFlags()
        {
            ChangeFlags(0);
        }

        /// <summary>
        /// Takes the flags of the other set; this set's listeners are kept.
        /// </summary>
        public void Copy(ByteFlags<T> other)
        {
            ChangeFlags(other._flags);
        }

        private void ChangeFlags(byte newFlags)
        {
            byte oldFlags = _flags;
            if (oldFlags == newFlags)
                return;
            _flags = newFlags;

            List<T> removed = new List<T>();
            List<T> added = new List<T>();
            foreach (T flag in (T[])Enum.GetValues(typeof(T)))
            {
                byte bits = ToBits(flag);
                if (bits == 0)
                    continue;
                bool wasSet = (oldFlags & bits) == bits;
                bool isSet = (newFlags & bits) == bits;
                if (wasSet && !isSet)
                    removed.Add(flag);
                else if (!wasSet && isSet)
                    added.Add(flag);
            }
            NotifyFlagsChanged?.Invoke(removed, added);
        }
    }
}

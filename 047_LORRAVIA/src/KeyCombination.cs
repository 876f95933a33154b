/*
 * Pairs a keyboard key with an optional modifier key and gives the pair value equality. Two
 * instances with the same key and modifier compare equal through ==, !=, both Equals overloads and
 * hashing. Both Equals overloads route through the == operator.
 */
using System;
using System.Windows.Input;

namespace LORRAVIA
{
    public class KeyCombination
    {
        public KeyCombination(Key k)
        {
            key = k;
            // Key.None stands for "no modifier", so a combination built from one key equals only
            // others built without a modifier.
            modifier = Key.None;
        }

        public KeyCombination(Key k, Key mod)
        {
            key = k;
            modifier = mod;
        }

        public static bool operator == (KeyCombination kc1, KeyCombination kc2)
        {
            // The reference check comes first, so two null operands compare equal before the null
            // checks below can return false.
            if (ReferenceEquals(kc1, kc2))
                return true;

            if (ReferenceEquals(kc1, null) || ReferenceEquals(kc2, null))
                return false;

            return (kc1.key == kc2.key && kc1.modifier == kc2.modifier);
        }

        public static bool operator != (KeyCombination kc1, KeyCombination kc2)
        {
            return !(kc1 == kc2);
        }

        public override bool Equals(object obj)
        {
            bool isEqual = false;

            //At first we make sure that obj is not null.
            if (obj == null || !this.GetType().Equals(obj.GetType()))
            {
                isEqual = false;
            }
            else
            {
                // This branch runs only when obj has exactly this runtime type, so an instance of
                // a derived type is never Equals to a base instance.
                isEqual = (this == (KeyCombination)(obj));
            }

            return isEqual;
        }

        public override int GetHashCode()
        {
            // Summing the two hashes ignores order, so (A, Ctrl) and (Ctrl, A) share a hash code
            // even though they are unequal.
            return 0 + key.GetHashCode() + modifier.GetHashCode();
        }

        public bool Equals(KeyCombination other)
        {
            return this == other;
        }

        /// <summary>
        /// Both properties are settable; changing one after the instance is used as a hash key
        /// changes its hash code, and the entry can no longer be found.
        /// </summary>
        public Key key { get; set; }
        public Key modifier { get; set; }
    }
}

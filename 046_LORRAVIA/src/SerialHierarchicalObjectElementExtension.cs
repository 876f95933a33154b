/*
 * Writes null strings as a fixed sentinel and maps that sentinel back to null on read, so null
 * survives a round trip.
 */
using System;

namespace LORRAVIA
{
    internal static class SerialHierarchicalObjectElementExtension
    {
        public static void WriteStringExtension(this SerialHierarchicalObjectElement shObject, string txt)
            => shObject?.Write(txt ?? "NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}");

        public static string ReadStringExtension(this SerialHierarchicalObjectElement shObject)
        {
            string s = shObject?.ReadString();
            return s != null && s.Equals("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}") ? null : s;
        }
    }
}

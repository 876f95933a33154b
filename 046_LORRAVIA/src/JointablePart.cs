/*
 * Holds plain data for a jointable part, with its stages and face geometry, where the third tuple
 * item lists faces as node-id lists. It also provides readers for serialized int and string
 * collections.
 */
using System;
using System.Collections.Generic;
using devDept.Geometry;

namespace LORRAVIA
{
    public class JointablePart
    {
        public string UID;
        public int Face;
        public string SolidUID = "";
        public Stage InstallStage;
        public Stage RemovalStage;
        public IReadOnlyList<Tuple<string, int, List<List<int>>, Vector3D>> FaceGeometry;

        public JointablePart(){}
    }

    public static class JointReaderUtility
    {
        /// <summary>
        /// Reads a marker string first; if the marker is null or the null sentinel, nothing more is
        /// read and false is returned. Otherwise it reads a count followed by that many values and
        /// appends them to s.
        /// </summary>
        public static bool ReadIntCollection(SerialHierarchicalObjectElement r, ICollection<int> s)
        {
            if(r == null || s == null)
                return false;

            string q = r.ReadString();
            if (q == null || q.Equals("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}"))
                return false;

            int n = r.ReadInt32();
            for (int i = 0; i < n; i++)
                s.Add(r.ReadInt32());

            return true;
        }

        public static bool ReadStrCollection(SerialHierarchicalObjectElement r, ICollection<string> s)
        {
            if (r == null || s == null)
                return false;

            string q = r.ReadString();
            if (q == null || q.Equals("NULL_{4E4F892B-E902-400B-9928-326F1F8D3D55}"))
                return false;

            int n = r.ReadInt32();
            for (int i = 0; i < n; i++)
                s.Add(r.ReadString());

            return true;
        }
    }
}

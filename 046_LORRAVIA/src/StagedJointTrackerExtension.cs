/*
 * Decides which of the two tetrahedra sharing a joint face is the attached solid. It compares each
 * element's own ordering of the face nodes against nids.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Mesh3DInterop;

namespace LORRAVIA
{
    public static class StagedJointTrackerExtension
    {
        public static bool GetFacesOfJoint(this StagedJointTracker sjt, List<int> nids, IMesher3D m, 
            out Tuple<int, List<int>> face_of_attached_solid, out Tuple<int, List<int>> face_of_opposite_solid)
        {
            face_of_attached_solid = null;
            face_of_opposite_solid = null;

            if (nids == null || !nids.Any() || !(m is TetrahedralMesher p) || sjt == null)
                return false;

            // The face must be shared by exactly two elements; boundary faces fail.
            if (!p.TryGetElementsConnectedToFace(nids, out IReadOnlyList<int> tids) || tids.Count != 2)
            {
                return false;
            }

            int f0id = tids.First();
            int f1id = tids.Last(), ff;

            if (!sjt.GetFaceOfSolidElement(f0id, nids, out List<int> f0nids) ||
                !sjt.GetFaceOfSolidElement(f1id, nids, out List<int> f1nids))
            {
                return false;
            }

            // Counts the positions where each element's face ordering differs from nids.
            int n0n = Enumerable.Range(0, nids.Count)
                                .Count(id => nids[id] != f0nids[id]);

            ff = Enumerable.Range(0, nids.Count)
                           .Count(id => nids[id] != f1nids[id]);

            // The element whose ordering differs more is treated as attached, and a tie picks f1.
            // Example: f0 {a,b,c} and f1 {a,c,b} against nids {a,b,c} give 0 and 2 mismatches, so
            // f1 is attached.
            bool f1a = n0n > ff;

            face_of_attached_solid = f1a ? new Tuple<int, List<int>>(f0id, f0nids) : new Tuple<int, List<int>>(f1id, f1nids);
            face_of_opposite_solid = f1a ? new Tuple<int, List<int>>(f1id, f1nids) : new Tuple<int, List<int>>(f0id, f0nids);

            return face_of_attached_solid != null && face_of_opposite_solid != null;
        }
    }
}

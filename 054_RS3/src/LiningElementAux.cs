/*
 * Stores and looks up per-stage node data for lining elements, and picks which mesh elements sit
 * on either side of a face. Two writer/reader pairs move stage-keyed maps through a hierarchical
 * serial object. One pair handles lists of integer triples and the other handles
 * integer-to-integer maps, with each stage saved by UID and resolved again through the project.
 * The lookup helpers return empty results instead of failing when a stage has no entry.
 * GetConnectingElements depends on IsElementOnSide to tell the shell-side element from the other
 * one by the face normal.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;
using devDept.Eyeshot.Entities;
using System.Collections.ObjectModel;
using devDept.Geometry;

namespace RS3
{
    class LiningElementAux
    {
        /// <summary>
        /// Writes the number of stages, then for each stage its UID, its triple count and the three
        /// integers of each triple. The matching fromSerialObject reads fields in exactly this
        /// order, so the two must change together.
        /// </summary>
        public static void toSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc, Dictionary<LORRAVIA.Stage, List<(int, int, int)>> stage2nids)
        {
            shObject.Write(stage2nids.Count);
            foreach (var item in stage2nids)
            {
                Stage s = item.Key;
                shObject.Write(s.UID);
                List<(int, int, int)> n = item.Value;
                shObject.Write(n.Count);
                foreach ((int n1, int n2, int n3) in n)
                {
                    shObject.Write(n1);
                    shObject.Write(n2);
                    shObject.Write(n3);
                }
            }
        }
        /// <summary>
        /// Reads the node id group object stage dictionary from serialized object
        /// </summary>
        public static void fromSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc, LORRAVIA.IStagedProject proj, out Dictionary<LORRAVIA.Stage, List<(int, int, int)>> stage2nids)
        {
            stage2nids = new Dictionary<LORRAVIA.Stage, List<(int, int, int)>>();
            int count = shObject.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string suid = shObject.ReadString();
                // The stage is resolved by UID through the project. If two records resolve to the
                // same stage, the later one replaces the earlier one.
                Stage s = proj.GetStage(suid);
                int nNodes = shObject.ReadInt32();
                List<(int, int, int)> n = new List<(int, int, int)>(nNodes);
                for (int j = 0; j < nNodes; j++)
                {
                    int n1 = shObject.ReadInt32();
                    int n2 = shObject.ReadInt32();
                    int n3 = shObject.ReadInt32();
                    n.Add((n1, n2, n3));
                }
                stage2nids[s] = n;
            }
        }
        /// <summary>
        /// Uses the same layout as the triple writer, but writes a key and a value for each entry
        /// instead of three integers.
        /// </summary>
        public static void toSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc, Dictionary<LORRAVIA.Stage, Dictionary<int, int>> stage2nids)
        {
            shObject.Write(stage2nids.Count);
            foreach (var item in stage2nids)
            {
                Stage s = item.Key;
                shObject.Write(s.UID);
                Dictionary<int, int> n = item.Value;
                shObject.Write(n.Count);
                foreach (var pair in n)
                {
                    shObject.Write(pair.Key);
                    shObject.Write(pair.Value);
                }
            }
        }
        /// <summary>
        /// Reads the node id group object stage dictionary from serialized object
        /// </summary>
        public static void fromSerialObject(LORRAVIA.SerialHierarchicalObjectElement shObject, LORRAVIA.SerialHierarchicalDocumentWithMetadata shDoc, LORRAVIA.IStagedProject proj, out Dictionary<LORRAVIA.Stage, Dictionary<int, int>> stage2nids)
        {
            stage2nids = new Dictionary<LORRAVIA.Stage, Dictionary<int, int>>();
            int count = shObject.ReadInt32();
            for (int i = 0; i < count; i++)
            {
                string suid = shObject.ReadString();
                Stage s = proj.GetStage(suid);
                int nNodes = shObject.ReadInt32();
                Dictionary<int, int> n = new Dictionary<int, int>(nNodes);
                for (int j = 0; j < nNodes; j++)
                {
                    int n1 = shObject.ReadInt32();
                    int n2 = shObject.ReadInt32();
                    // Uses indexer assignment, so a repeated key keeps its last value rather than
                    // throwing.
                    n[n1] = n2;
                }
                stage2nids[s] = n;
            }
        }
        
        /// <summary>
        /// A missing stage yields a fresh T that is not added to the dictionary, so changes to it
        /// are not kept.
        /// </summary>
        public static T GetNodeStaging<T>(Stage s, IReadOnlyDictionary<Stage, T> stage2nids) where T : new()
        {
            if (!stage2nids.ContainsKey(s)) return new T();
            return stage2nids[s];
        }

        // Gets the node list for the previous EXISTING stage
        public static IReadOnlyList<(int, int, int)> GetPrevNodeStaging(IStagedProject p, Stage s, Dictionary<Stage, List<(int, int, int)>> stage2nids, out Stage s_prev)
        {
            s_prev = null;
            // Returns empty when the map is empty, when s has no entry, or when there is only one
            // stage.
            if (!stage2nids.Any()) return Array.Empty<(int, int, int)>();

            // Get stages sorted from earliest to most recent
            var stages = stage2nids.Keys.ToList();
            // Orders stages from earliest to latest using the project's lessThan. Stages that are
            // neither less nor greater compare as equal.
            stages.Sort((x, y) =>
            {
                if (p.lessThan(x, y)) return -1;
                if (p.lessThan(y, x)) return 1;
                return 0;
            });
            if (!stages.Contains(s)) return Array.Empty<(int, int, int)>();

            // No previous staging if only one stage
            if (stages.Count < 2) return Array.Empty<(int, int, int)>();

            // Get latest stage before s
            s_prev = stages.LastOrDefault(g => p.subtract(g, s) < 0);
            if (s_prev == null) return Array.Empty<(int, int, int)>();
            if (!stage2nids.ContainsKey(s_prev)) return new List<(int, int, int)>();
            return stage2nids[s_prev];
        }

        /// <summary>
        /// Returns (shell, solid, other) element ids for the elements adjacent to the face, taken
        /// as the first and last entries of the face's adjacency list.
        /// </summary>
        public static (int, int, int) GetConnectingElements(IMesher3D m3D, IReadOnlyList<int> face, Vector3D normal, HashSet<string> solid_node_uids)
        {
            List<int> face_list = face.ToList();
            ReadOnlyCollection<int> elems = m3D.FaceNodeIDs_To_AdjElementIDs[face_list].AsReadOnly();
            // The first adjacent element counts as the shell element when its centre lies on the
            // side the normal points to. Otherwise the last one does.
            int shell_eid = IsElementOnSide(m3D, face_list, elems.First(), normal) ? elems.First() : elems.Last();
            // The solid element is chosen separately, by whether the first element's geometry UID
            // is in the solid set.
            int solid_eid = solid_node_uids.Contains(m3D.ElementID_To_GeometryUID[elems.First()]) ? elems.First() : elems.Last();
            // When the face has a single adjacent element, First and Last are the same, so all
            // three ids are equal.
            int other_solid_eid = elems.First() == shell_eid ? elems.Last() : elems.First();
            return (shell_eid, solid_eid, other_solid_eid);
        }
        public static bool IsElementOnSide(IMesher3D m3D, IReadOnlyList<int> face, int eID, Vector3D normal)
        {
            // Compares the element centre with the face centroid along the normal. For example, a
            // centroid at (0,0,0), a centre at (0,0,1) and a normal of (0,0,2) give a dot product
            // of 1, so the result is true.
            Point3D c = m3D.GetElementCentre(eID);
            Point3D m = new Point3D(0, 0, 0);
            foreach (int nID in face) m += m3D.Nodes[nID];
            // Math.Max keeps an empty face from dividing by zero. The centroid then stays at the
            // origin.
            m /= Math.Max(1, face.Count());
            var to_c = new Vector3D(m, c);
            to_c.Normalize();
            normal.Normalize();
            return Vector3D.Dot(to_c, normal) > 0;
        }
    }
}

/*
 * Turns a field point surface mesh into field points whose triangles are labelled with the UID of
 * the model volume each one lies in. TriangulateSurfaceToGenerateFieldPoints merges the surface
 * with the model's external mesh and runs the imprinter in a frame centred on the bounding box.
 * partitionTriangles then labels each output triangle. From those labels it records, per stage,
 * the triangles in excavated volumes and the triangles outside the ground surface. Finally it
 * shifts the points back and stores the triangles, the points and a per-point UID map on the
 * surface.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;


using devDept.Geometry;
using devDept.Serialization;
using devDept.Eyeshot;
using devDept.Eyeshot.Entities;

using EyeshotExtensions;
using CM2Util;
using CM2Interop;
using IGLUtil;
using LORRAVIA;
using LORRAVIA.IO;

using EntityOperators;
using EntityOperators.Map;
using Misc = CM2Util.Misc;

namespace Examine3
{
    public static class IFieldPointSurfaceExtension
    {
        /// <summary>
        /// Take in this Mesh, which represents a planar surface.
        /// </summary>
        /// <param name="surface"></param>
        /// <param name="meshToUse"></param>
        /// <param name="meshSettings"></param>
        /// <param name="impr"></param>
        public static void TriangulateSurfaceToGenerateFieldPoints(this IFieldPointSurface surface, Mesh meshToUse, Examine3FieldPointMeshSettings meshSettings, SurfaceImprinter impr, Examine3ModelGraph ex3ModelGraph)
        {
            List<Tuple<Mesh, string>> uidsAndMesh = null;

            List<IndexTriangle> mTris;
            List<Point3D> mVerts;
            KeyedHashset<int, int> vertToMTMap;
            // The surface mesh and the model's external mesh without its shell become one triangle
            // list, and uidsAndMesh receives each external part's mesh paired with its UID.
            Misc.Concat(new List<Mesh>() {meshToUse, ex3ModelGraph?.GetExternalMeshWithoutShell(out uidsAndMesh)}, out mTris, out mVerts, out vertToMTMap);

            impr.SetMesh(mTris, mVerts, vertToMTMap);
            // Work happens around the bounding box centre. With a centre of (100, 200, 50), the
            // input points move by (-100, -200, -50) here, and the part meshes move by the same
            // amount inside partitionTriangles through offset * -1.
            Point3D offset = Misc.GetBoundingBoxCentre(mVerts);
            impr.TranslateIPts(offset, -1);

            // Every part except the ground surface is used for partitioning. The ground surface,
            // if present, is held apart as intersection for the inside test.
            IEnumerable<Tuple<Mesh, string>> partitionCore = uidsAndMesh?.Where(
                (Tuple<Mesh, string> m_uid) => m_uid.Item2 != ex3ModelGraph.GroundSurfaceNode?.UID);

            Tuple<Mesh, string> intersection = null;

            if (uidsAndMesh != null &&
                uidsAndMesh.Any((Tuple<Mesh, string> m_uid) => m_uid.Item2 != null && m_uid.Item2 == ex3ModelGraph.GroundSurfaceNode?.UID))
            {
                intersection = uidsAndMesh.First((Tuple<Mesh, string> m_uid) => m_uid.Item2 == ex3ModelGraph.GroundSurfaceNode.UID);
            }

            // If imprinting or labelling fails, nothing on the surface has been changed yet.
            if (!impr.Run() || !partitionTriangles(impr, partitionCore, out string[] triangle_index_2_uid, ex3ModelGraph, surface.FieldPointSurfaceNode.UID,
                    intersection, offset != null ? offset * -1 : null))
            {
                return;
            }
            
            PropertyData excavatedCreator;
            excavatedCreator = ex3ModelGraph.Examine3Proj.ExcavatedMaterialOb();

            // Every project stage gets an empty set first, so the per-stage lookups below cannot
            // miss.
            surface.ExcavatedFieldPointElements = new Dictionary<Stage, HashSet<int>>();
            foreach (var stage in ex3ModelGraph.Examine3Proj.Stages)
            {
                surface.ExcavatedFieldPointElements[stage] = new HashSet<int>();

            }

            surface.FieldPointElementsOutsideBoundsOfGroundSurface = new HashSet<int>();

            Dictionary<string, GeometryNode> uidToExternalVolumeLeafNodeDict = ex3ModelGraph?.UID2ExternalVolumeLeafNode();
            // When there is no leaf map, the surface is left with empty excavation and outside
            // sets and with its earlier points and triangles.
            if (uidToExternalVolumeLeafNodeDict == null)
                return;

            for (int i = 0; i < triangle_index_2_uid.Length; i++)
            {
                if (uidToExternalVolumeLeafNodeDict.TryGetValue(triangle_index_2_uid[i], out GeometryNode node))
                {
                    foreach (Stage stage in ex3ModelGraph.Examine3Proj.Stages)
                    {
                        // A triangle counts as excavated in a stage when its volume's applied
                        // property for that stage equals, by ==, the object ExcavatedMaterialOb
                        // returned.
                        if (node.AppliedProperties[stage] == excavatedCreator)
                        {
                            surface.ExcavatedFieldPointElements[stage].Add(i);
                        }
                    }
                }

                // partitionTriangles relabels surface triangles inside the ground surface with the
                // ground UID, so any triangle still carrying the surface's own UID lies outside
                // it. Without a ground surface, no triangle is marked.
                if (ex3ModelGraph.GroundSurfaceNode != null && triangle_index_2_uid[i] == surface.FieldPointSurfaceNode.UID)
                {
                    surface.FieldPointElementsOutsideBoundsOfGroundSurface.Add(i);
                }
            }

            // Undoes the centring shift, then adds the model's global offset when one is set.
            impr.TranslateOPts(offset, 1);
            if (ex3ModelGraph.GlobalOffset != null)
            {
                impr.TranslateOPts(ex3ModelGraph.GlobalOffset.AsPoint);
            }

            surface.MeshTriangles = impr.OMTs.ToList();

            // The assignment goes through the WPF application dispatcher, which waits until the UI
            // thread has run it, so the next statement sees the new points.
            Application.Current.Dispatcher.Invoke(() => surface.FieldPoints = impr.OPts.ToList());

            // Ground labels are turned back into the surface UID first, so points inside the
            // ground surface report the surface itself.
            surface.FieldPointIndexToUIDs = getFieldPointIndexToUIDs(triangle_index_2_uid.Select((string uid) =>
                uid == ex3ModelGraph.GroundSurfaceNode?.UID ? surface.FieldPointSurfaceNode.UID : uid).ToArray(), surface.FieldPoints, surface.MeshTriangles);
        }

        /// <summary>
        /// Gives each point the UIDs of all triangles that use it. For example, a point shared by
        /// triangle 2 labelled A and triangle 5 labelled B gets {A, B}. Returns null when any input
        /// is null or when the label count differs from the triangle count.
        /// </summary>
        private static KeyedHashset<int, string> getFieldPointIndexToUIDs(string[] triangle_index_2_uid, List<Point3D> FieldPoints,
            IReadOnlyList<IndexTriangle> MeshTriangles)
        {
            if ((FieldPoints == null) || (MeshTriangles == null) || 
                triangle_index_2_uid == null || MeshTriangles.Count != triangle_index_2_uid.Length)
            {
                return null;
            }

            KeyedHashset<int, int> vertToMTMap = MeshUtility.Vert.VertToMTMap(MeshTriangles.ToArray(), FieldPoints.Count);

            if (vertToMTMap == null)
                return null;

            KeyedHashset<int, string> verToUIDs = new KeyedHashset<int, string>();

            foreach (KeyValuePair<int, HashSet<int>> verttoMTPair in vertToMTMap.Where((KeyValuePair<int, HashSet<int>> kv)=>kv.Value!=null))
            {
                List<string> tempUids = triangle_index_2_uid.SubSet<string>(verttoMTPair.Value);

                if (tempUids != null)
                {
                    foreach (string uid in tempUids)
                    {
                        verToUIDs.Add(verttoMTPair.Key, uid);
                    }
                }
            }

            return verToUIDs;
        }

        /// <summary>
        /// Passes only if every triangle has at least one UID whose point set, taken from the
        /// inverse map, contains all three corners. For example, corners with {A}, {A,B}, {A} pass
        /// through A, while {A}, {B}, {A,B} fail. Stops at the first failing triangle, and null
        /// input gives false.
        /// </summary>
        private static bool validateFieldPointIndexToUIDs(KeyedHashset<int, string> FieldPointIndexToUIDs, IReadOnlyList<IndexTriangle> MeshTriangles)
        {
            KeyedHashset<string, int> UID2Verts = FieldPointIndexToUIDs?.InverseMap();
            if (UID2Verts == null || MeshTriangles == null)
                return false;

            foreach (IndexTriangle mt in MeshTriangles.WhereInstanced())
            {
                HashSet<string> uids = new HashSet<string>();

                IList<int> vs = MeshUtility.Vert.ToVerts(mt);
                foreach (int vi in vs)
                {
                    if (FieldPointIndexToUIDs.TryGetValue(vi, out HashSet<string> vertUIDs))
                    {
                        uids.AddRange(vertUIDs);
                    }
                }

                bool isValidMT = false;
                foreach (string uid in uids)
                {
                    if (UID2Verts.TryGetValue(uid, out HashSet<int> verts) && verts.Intersect(vs).Count() == 3)
                    {
                        isValidMT = true;
                        break;
                    }
                }

                if (!isValidMT)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// NOTE: THIS METHOD IS CPU INTENSIVE -- DO NOT USE IN UNDERLYING EYESHOT UPDATE CLASSES
        /// Description: If a shell is added, the partitioning algorithm no
        /// longer works since it removes the partitions for boundary values
        /// To fix this, AKA to compensate for this, I need use a point inclusion
        /// algorithm for any point that is not on the vertex, use the inclusion algorithm
        /// </summary>
        /// <param name="impr"></param>
        /// <param name="uidsAndMesh"></param>
        /// <param name="triangle_index_2_uid"></param>
        /// <param name="examine3GeomGraph"></param>
        /// <param name="surfaceUID"></param>
        /// <param name="roi"></param>
        /// <param name="offset"></param>
        /// <returns></returns>
        private static bool partitionTriangles(SurfaceImprinter impr, IEnumerable<Tuple<Mesh, string>> uidsAndMesh, out string[] triangle_index_2_uid,
            Examine3ModelGraph examine3GeomGraph, string surfaceUID, Tuple<Mesh, string> roi = null, Point3D offset = null)
        {
            // Early failures leave the label array null.
            triangle_index_2_uid = null;
            if (impr == null)
                return false;

            IList<GeometryNode> volumeLeaves = examine3GeomGraph?.getExternalVolumeLeaves();
            if (volumeLeaves == null)
                return false;

            // With no external volumes, every output triangle belongs to the surface itself.
            if (volumeLeaves.Count == 0 && impr.OMTs != null)
            {
                triangle_index_2_uid = Enumerable.Repeat(surfaceUID, impr.OMTs.Count).ToArray();
            }
            else
            {
                IEnumerable<Tuple<Mesh, string>> uMesh = uidsAndMesh;

                // The part meshes and the ground mesh are translated into the same centred frame
                // as the imprinter's points, by calling Translate on the Mesh objects passed in.
                if (offset != null)
                {
                    Vector3D offset_1 = new Vector3D(offset.X, offset.Y, offset.Z);

                    if (uMesh != null)
                    {
                        foreach (Tuple<Mesh, string> tup in uMesh)
                            tup.Item1?.Translate(offset_1);
                    }
                    roi?.Item1?.Translate(offset_1);
                }
                if (!impr.Partitions(uMesh, surfaceUID, out triangle_index_2_uid))
                    return false;
                
                // The ground region is found separately. Triangles whose centroid lies inside the
                // closed ground mesh by winding number, and that still carry the surface UID, are
                // relabelled with the ground UID.
                if (roi?.Item1 != null && !string.IsNullOrEmpty(roi.Item2))
                {
                    WindingNumberBase wnb;
                    if (!roi.Item1.Convert<CM2Util.Boolean.IsInsideVolumeCheck>(out wnb, WindingNumberBase.Topology.Closed))
                        return false;

                    Point3D[] pts = impr.OPts.ToArray();


                    Point3D[] pointsToQuery = impr.OMTs.Select(
                            (IndexTriangle mt) => MeshUtility.Tri.GetCentre(mt, pts))
                        .WhereInstanced().ToArray();

                    // One centroid per output triangle is required, so that the indices returned
                    // by the winding query line up with triangle indices.
                    if (pointsToQuery == null || pointsToQuery.Length != impr.OMTs.Count)
                        return false;

                    if (!wnb.Run(pointsToQuery))
                        return false;

                    if (!wnb.QueryPointsOf(WindingNumberBase.Side.Inside, out List<int> indicesWithPositiveWinding))
                        return false;

                    foreach (int index in indicesWithPositiveWinding)
                    {
                        // Labels from Partitions other than the surface UID are kept unchanged.
                        if (triangle_index_2_uid.IsValidIndex(index) && triangle_index_2_uid[index] == surfaceUID)
                        {
                            triangle_index_2_uid[index] = roi.Item2;
                        }
                    }
                }
            }

            // Succeeds only when there is exactly one label per output triangle.
            return triangle_index_2_uid != null && triangle_index_2_uid.Length == impr.OMTs.Count;
        }

    }
}

/*
 * Collects result values at mesh nodes on the model's top surface for the current stage. It gets
 * the top-surface faces from SurfaceGeometry and skips geometry whose material at that stage is
 * missing or excavated. Each face is resolved to its mesh triangles and owning element, and each
 * triangle node is matched to a staged ID before the value is read from the results. Each output
 * tuple holds the 1-based element ID, the 1-based staged ID, the node position and the value.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using LORRAVIA;

using System.Collections.Concurrent;
using devDept.Geometry;


namespace RS3
{
    public static class SurfaceData
    {

        /// <summary>
        /// Returns null when no top-surface faces are found. log carries any message from the face
        /// search and otherwise stays empty.
        /// </summary>
        public static IEnumerable<Tuple<int, int, Point3D, double>> getDataOnTopSurface(
            ResultsSolidsForStage resultsSolidsForStage, ResultsSolidsMetaData.SOLID_DATA_TYPES dataType,
            out string log)
        {
            List<Tuple<int, int, Point3D, double>> data = null;
            log = "";

            Stage current_stage = resultsSolidsForStage.OtherMaterialResults.CurrentStage;
            RS3Project project = resultsSolidsForStage.OtherMaterialResults.Cache.Project;

            RS3ModelGraph modelGraph = project.RS3ModelGraph;

            string getFacesLog;
            IEnumerable<Tuple<GeometryNode, int>> tupleOfGeomNodeAndFaceIDs =
                SurfaceGeometry.getFacesOnTopSurface(modelGraph, out getFacesLog);
            if (!String.IsNullOrEmpty(getFacesLog))
            {
                log = getFacesLog;
            }

            if (tupleOfGeomNodeAndFaceIDs != null)
            {
                var msh = modelGraph.FEMeshNode.Msh;
                // The capacity is only an estimate: 6 nodes per quadratic triangle or 3 per linear
                // one, times the number of (node, face) pairs.
                int nodesPerElement = msh.HasMidSideNodes ? 6 : 3;
                data = new List<Tuple<int, int, Point3D, double>>(tupleOfGeomNodeAndFaceIDs.Count() * nodesPerElement);

                foreach (Tuple<GeometryNode, int> tupl in tupleOfGeomNodeAndFaceIDs)
                {
                    PropertyData property = tupl.Item1.AppliedProperties[current_stage];
                    if (property == null || property == project.ExcavatedMaterialOb())
                    {
                        continue;
                    }

                    List<List<int>> faceNodeIDs;

                    bool result_found =
                        msh.FaceID_To_FaceNodeIDs.TryGetValue(new ValueTuple<string, int>(tupl.Item1.UID, tupl.Item2),
                            out faceNodeIDs);
                    if (!result_found) continue;

                    foreach (List<int> faceNodeID in faceNodeIDs)
                    {
                        List<int> nonMeshElements;
                        bool resultfound = msh.FaceNodeIDs_To_AdjElementIDs.TryGetValue(faceNodeID, out nonMeshElements);
                        // Only mesh faces with one or two adjacent elements are used. Faces with
                        // no entry, or with three or more adjacent elements, are skipped.
                        if (!resultfound || nonMeshElements.Count >= 3) continue;

                        int nonMeshTriangleID = -1;
                        // Takes the first adjacent element that belongs to this geometry node. If
                        // none does, the range check below skips the face.
                        foreach (var element in nonMeshElements)
                        {
                            if (msh.GetGeometryNodeUID(element) == tupl.Item1.UID)
                            {
                                nonMeshTriangleID = element;
                                break;
                            }
                        }
                        if (nonMeshTriangleID < 0 || nonMeshTriangleID >= msh.Elements.Count) continue;


                        IReadOnlyList<int> elementIDsAtStage = msh.GetElementAtStage(nonMeshTriangleID, current_stage);

                        for (int i = 0; i < faceNodeID.Count; ++i)
                        {
                            if (faceNodeID[i] >= 0 && msh.Nodes.Count > faceNodeID[i])
                            {
                                int elemIDatStage = -1;
                                // Staged IDs are matched by converting each one to a mesh node:
                                // the ID is passed 1-based and the result is shifted back to
                                // 0-based. For example, staged ID 9 is queried as 10, and a
                                // returned 42 is compared against face node 41.
                                for (int j = 0; j < elementIDsAtStage.Count; j++)
                                {
                                    int nodeIdCached = resultsSolidsForStage.OtherMaterialResults.Cache
                                                           .getMeshNodeIDFromNonMeshNodeID(elementIDsAtStage[j] + 1) - 1;
                                    if (faceNodeID[i] == nodeIdCached)
                                    {
                                        elemIDatStage = elementIDsAtStage[j];
                                        break;
                                    }
                                }

                                // Nodes with no matching staged ID produce no tuple.
                                if (elemIDatStage != -1)
                                {
                                    var node = msh.Nodes[faceNodeID[i]];

                                    bool elasticMaterial = resultsSolidsForStage.OtherMaterialResults.Cache
                                        .getIsExtraElasticMaterial(current_stage, nonMeshTriangleID + 1);
                                    
                                    // The property must be a MaterialData, because the explicit
                                    // cast throws otherwise. The element ID is passed 1-based
                                    // while the staged ID stays 0-based in this call.
                                    double dataVal = resultsSolidsForStage.getDataValue(nonMeshTriangleID + 1,
                                        (ulong) elemIDatStage,
                                        (ulong) dataType,
                                        (MaterialData) property,
                                        elasticMaterial,
                                        null, null);

                                    var newData = Tuple.Create(nonMeshTriangleID + 1, elemIDatStage + 1, node,
                                        dataVal);
                                    data.Add(newData);
                                }
                            }
                        }
                    }
                }
            }

            return data;
        }
    }
}

/*
 * Builds the payloads for geometry repair and triangulation simplification requests.
 * RepairGeometryEventArgs turns a flat list of BadFeature records into one EntityToFix per parent
 * node ID, each holding groups of ItemToFix. Those groups are then handed, with a per-entity
 * vertex-index function, to EntityToFix.collapseAdjacentSets. SimplifyTriangulationEventArgs only
 * copies the entities it is given, and both types carry the settings and the completion handler
 * unchanged.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using devDept.Eyeshot.Entities;

namespace LORRAVIA
{
    public class RepairGeometryEventArgs : EventArgs
    {
        /// <summary>
        /// idToNameRoleAndGeometry is called once per distinct ParentNodeID; its Item1 becomes the
        /// entity Name, while Item3 and Item2 are passed to the EntityToFix constructor.
        /// </summary>
        public RepairGeometryEventArgs(GeometrySettings geomSettings, Func<string, Tuple<string, string, Entity>> idToNameRoleAndGeometry, IList<BadFeature> badFeatures, EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs> complete)
        {
            this.GeomSettings = geomSettings;
            this.OnComplete = complete;
            if (badFeatures != null)
            {
                //convert away from devDept types as soon as possible : integrating with RFC
                var parents = new Dictionary<string, HashSet<HashSet<ItemToFix>>>();
                var grandParents = new Dictionary<string, EntityToFix>();
                foreach (BadFeature bad in badFeatures)
                {
                    EntityToFix eToFix;
                    HashSet<HashSet<ItemToFix>> indices;
                    if (!grandParents.TryGetValue(bad.ParentNodeID, out eToFix))
                    {
                        var eTup = idToNameRoleAndGeometry(bad.ParentNodeID);
                        eToFix = new EntityToFix(eTup.Item3, eTup.Item2);
                        eToFix.ID = bad.ParentNodeID;
                        eToFix.Name = eTup.Item1;
                        grandParents.Add(eToFix.ID, eToFix);

                        indices = new HashSet<HashSet<ItemToFix>>();
                        parents.Add(eToFix.ID, indices);
                    }
                    else
                    {
                        // This parent was seen before, so its group set already exists from the
                        // first feature with that ID.
                        parents.TryGetValue(bad.ParentNodeID, out indices);
                    }

                    var item = new ItemToFix(bad);
                    // Every bad feature starts in a group of its own, and merging is left to
                    // collapseAdjacentSets below. Example: features on parents A, A, B give
                    // parents[A] two singleton groups and parents[B] one.
                    var itemHashes = new HashSet<ItemToFix> { item };
                    indices.Add(itemHashes);
                }

                foreach (var parent in grandParents)
                {
                    Mesh mesh = null;
                    var entity = parent.Value.getOriginalGeometry();
                    if (entity != null && entity is Mesh)
                        mesh = (Mesh)entity;

                    parents.TryGetValue(parent.Key, out var indices);

                    var vertToTriDic = parent.Value.getCurrentVerticesToTrianglesMap();

                    Func<ItemToFix, HashSet<int>> getGeoIndexFromItem = item =>
                    {
                        var addition = new HashSet<int>();
                        foreach (var piece in item.GeometryIn.EntityPieces)
                        {
                            var vertexIndices = piece.getMeshVertexIndices(mesh);
                            addition.UnionWith(vertexIndices);
                        }

                        // Outside NUM_CATEGORIES the item's vertices grow by one ring, with each
                        // vertex pulling in every vertex of the triangles that use it. Example:
                        // vertex 5 with vertToTriDic[5] = {0, 3}, triangle 0 = (5,6,7) and
                        // triangle 3 = (5,8,9) gives {5,6,7,8,9}.
                        if (item.GeometryIn.Category != DirtynessCategory.NUM_CATEGORIES)
                        {
                            var vInds = new HashSet<int>();
                            foreach (int index in addition)
                            {
                                HashSet<int> triInds;
                                if (vertToTriDic.TryGetValue(index, out triInds))
                                {
                                    foreach (var ti in triInds)
                                    {
                                        vInds.Add(mesh.Triangles[ti].V1);
                                        vInds.Add(mesh.Triangles[ti].V2);
                                        vInds.Add(mesh.Triangles[ti].V3);
                                    }
                                }
                            }
                            addition.UnionWith(vInds);
                        }

                        return addition;
                    };

                    // indices is passed by ref, so ItemsToFix is built from whatever set the call
                    // leaves in it.
                    EntityToFix.collapseAdjacentSets(ref indices, getGeoIndexFromItem);

                    parent.Value.ItemsToFix = indices.ToList();
                }

                this.TodoList = grandParents.Values.ToList();
            }
        }

        public GeometrySettings GeomSettings { get; set; }
        public List<EntityToFix> TodoList { get; set; }
        public EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs> OnComplete { get; set; }
    }


    public class SimplifyTriangulationEventArgs : EventArgs
    {
        public SimplifyTriangulationEventArgs(GeometrySettings geomSettings, IList<EntityToFix> badEntities, EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs> complete)
        {
            this.GeomSettings = geomSettings;
            this.OnComplete = complete;
            if (badEntities != null)
            {
                this.TodoList = badEntities.ToList();
            }
        }

        public GeometrySettings GeomSettings { get; set; }

        public List<EntityToFix> TodoList { get; set; }
        public EventHandler<System.ComponentModel.RunWorkerCompletedEventArgs> OnComplete { get; set; }
    }
}

/*
 * Holds a selection in three parts: whole geometry nodes, and, for each node, the indices of its
 * selected vertices and of its selected segments. Add, remove and toggle merge another selection
 * into this one part by part, and the query methods read all three parts together. Removing
 * indices can leave a node key mapped to an empty set, so the queries test each set's contents
 * rather than whether the key exists.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class SelectedPieces : ICloneable
    {
        /// <summary>
        /// Nodes selected as a whole, independent of any vertex or segment entries for the same
        /// node.
        /// </summary>
        public HashSet<CAD2DGeometryNode> SelectedNodes;
        /// <summary>
        /// Maps a node to the indices of its selected vertices; a key may map to an empty set.
        /// </summary>
        public Dictionary<CAD2DGeometryNode, HashSet<int>> SelectedVertices;
        /// <summary>
        /// Same shape as SelectedVertices, holding segment indices.
        /// </summary>
        public Dictionary<CAD2DGeometryNode, HashSet<int>> SelectedSegments;

        public SelectedPieces()
        {
            SelectedNodes = new HashSet<CAD2DGeometryNode>();
            SelectedVertices = new Dictionary<CAD2DGeometryNode, HashSet<int>>();
            SelectedSegments = new Dictionary<CAD2DGeometryNode, HashSet<int>>();
        }

        /// <summary>
        /// Copies each inner index set so that edits to the copy do not reach the source; the node
        /// objects themselves are shared.
        /// </summary>
        public SelectedPieces(SelectedPieces other)
        {
            SelectedNodes = new HashSet<CAD2DGeometryNode>(other.SelectedNodes);
            SelectedVertices = new Dictionary<CAD2DGeometryNode, HashSet<int>>();
            foreach (KeyValuePair<CAD2DGeometryNode, HashSet<int>> item in other.SelectedVertices)
            {
                SelectedVertices[item.Key] = new HashSet<int>(item.Value);
            }

            SelectedSegments = new Dictionary<CAD2DGeometryNode, HashSet<int>>();
            foreach (KeyValuePair<CAD2DGeometryNode, HashSet<int>> item in other.SelectedSegments)
            {
                SelectedSegments[item.Key] = new HashSet<int>(item.Value);
            }
        }

        /// <summary>
        /// The result is typed as object to satisfy ICloneable, so it needs a cast back to
        /// SelectedPieces.
        /// </summary>
        public object Clone()
        {
            return new SelectedPieces(this);
        }

        /// <summary>
        /// Removes the nodes and indices found in the given selection; entries absent here are
        /// ignored, and emptied index sets stay in the dictionaries under their keys.
        /// </summary>
        public void RemoveSelections(SelectedPieces selectionsToRemove)
        {
            SelectedNodes.RemoveRange(selectionsToRemove.SelectedNodes);
            foreach (var item in selectionsToRemove.SelectedVertices)
            {
                HashSet<int> underlyingSelections;
                if (SelectedVertices.TryGetValue(item.Key, out underlyingSelections))
                {
                    underlyingSelections.RemoveRange(item.Value);
                }
            }
            
            foreach (var item in selectionsToRemove.SelectedSegments)
            {
                HashSet<int> underlyingSelections;
                if (SelectedSegments.TryGetValue(item.Key, out underlyingSelections))
                {
                    underlyingSelections.RemoveRange(item.Value);
                }
            }
        }

        /// <summary>
        /// Unions the given selection into this one; new node keys get their own copy of the
        /// incoming index set, not a reference to it.
        /// </summary>
        public void AddSelections(SelectedPieces selectionsToAdd)
        {
            SelectedNodes.AddRange(selectionsToAdd.SelectedNodes);
            foreach (var item in selectionsToAdd.SelectedVertices)
            {
                if (SelectedVertices.TryGetValue(item.Key, out HashSet<int> existingValues))
                {
                    existingValues.AddRange(item.Value);
                }
                else
                {
                    SelectedVertices[item.Key] = new HashSet<int>(item.Value);
                }
            }
            
            foreach (KeyValuePair<CAD2DGeometryNode, HashSet<int>> item in selectionsToAdd.SelectedSegments)
            {
                if (SelectedSegments.TryGetValue(item.Key, out HashSet<int> existingValues))
                {
                    existingValues.AddRange(item.Value);
                }
                else
                {
                    SelectedSegments[item.Key] = new HashSet<int>(item.Value);
                }
            }
        }

        /// <summary>
        /// Flips each given item: present items are removed and absent ones added, per node for
        /// vertices and segments, e.g. vertices {1,2} toggled with {2,3} become {1,3}, and toggling
        /// {2} with {2} leaves an empty set under the key.
        /// </summary>
        public void ToggleSelections(SelectedPieces selectionsToToggle)
        {
            foreach (CAD2DGeometryNode nodeItem in selectionsToToggle.SelectedNodes)
            {
                if (SelectedNodes.Contains(nodeItem))
                {
                    SelectedNodes.Remove(nodeItem);
                }
                else
                {
                    SelectedNodes.Add(nodeItem);
                }
            }

            foreach (var nodeItem in selectionsToToggle.SelectedVertices)
            {
                if (SelectedVertices.TryGetValue(nodeItem.Key, out HashSet<int> existingVerts))
                {
                    foreach (var vtxIdx in nodeItem.Value)
                    {
                        if (existingVerts.Contains(vtxIdx))
                        {
                            existingVerts.Remove(vtxIdx);
                        }
                        else
                        {
                            existingVerts.Add(vtxIdx);
                        }
                    }
                }
                else
                {
                    // A new key stores a copy of the caller's set, so later changes to either
                    // one stay separate.
                    SelectedVertices[nodeItem.Key] = new HashSet<int>(nodeItem.Value);
                }
            }

            foreach (var nodeItem in selectionsToToggle.SelectedSegments)
            {
                if (SelectedSegments.TryGetValue(nodeItem.Key, out HashSet<int> existingSegs))
                {
                    foreach (var vtxIdx in nodeItem.Value)
                    {
                        if (existingSegs.Contains(vtxIdx))
                        {
                            existingSegs.Remove(vtxIdx);
                        }
                        else
                        {
                            existingSegs.Add(vtxIdx);
                        }
                    }
                }
                else
                {
                    SelectedSegments[nodeItem.Key] = new HashSet<int>(nodeItem.Value);
                }
            }
        }

        /// <summary>
        /// Returns the nodes with at least one selected vertex or segment; nodes in SelectedNodes
        /// are not included unless they also have such indices.
        /// </summary>
        public HashSet<CAD2DGeometryNode> GetSubSelectedNodes()
        {
            HashSet<CAD2DGeometryNode> collectiveSelection = new HashSet<CAD2DGeometryNode>();
            foreach (KeyValuePair<CAD2DGeometryNode, HashSet<int>> item in SelectedVertices)
            {
                if (item.Value.Any())
                {
                    collectiveSelection.Add(item.Key);
                }
            }

            foreach (KeyValuePair<CAD2DGeometryNode, HashSet<int>> item in SelectedSegments)
            {
                if (item.Value.Any())
                {
                    collectiveSelection.Add(item.Key);
                }
            }
            return collectiveSelection;
        }

        /// <summary>
        /// Checks whole nodes first, then looks for any non-empty index set, since empty sets may
        /// remain after removing or toggling.
        /// </summary>
        public bool AnythingSelected()
        {
            if (SelectedNodes.Any())
            {
                return true;
            }
            
            foreach (KeyValuePair<CAD2DGeometryNode, HashSet<int>> item in SelectedVertices)
            {
                if (item.Value.Any())
                {
                    return true;
                }
            }
            foreach (KeyValuePair<CAD2DGeometryNode, HashSet<int>> item in SelectedSegments)
            {
                if (item.Value.Any())
                {
                    return true;
                }
            }

            return false;
        }

        /// <summary>
        /// Counts whole nodes plus every vertex and segment index, so a node and one of its
        /// vertices count separately: one whole node, vertices {0,2} on a node and segment {1} on
        /// another node give 4.
        /// </summary>
        public int GetNumSelectedPieces()
        {
            int count = SelectedNodes.Count;
            foreach (KeyValuePair<CAD2DGeometryNode, HashSet<int>> item in SelectedVertices)
            {
                count += item.Value.Count;
            }
            foreach (KeyValuePair<CAD2DGeometryNode, HashSet<int>> item in SelectedSegments)
            {
                count += item.Value.Count;
            }

            return count;
        }
    }
}

/*
 * Moves chosen vertices of one or more polylines as a group, keeping one index set per node taken
 * by reference from the caller. Translate moves those vertices, GenerateNodeClones saves one
 * preview per node, RestoreFromClones copies the saved geometry back, and ClearClonedNodes
 * disconnects and drops the previews. RestoreFromClones and ClearClonedNodes need
 * GenerateNodeClones to run first.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
    public class TranslateableVertices : ITranslateable
    {
        protected TranslateableVertices(){}
        public TranslateableVertices(Dictionary<Polyline2DNode, HashSet<int>> verticesToMove) 
        {
            initializeData(verticesToMove);
        }
        /// <summary>
        /// Changes the caller's sets in place and keeps the dictionary itself. For a polygon with 5
        /// vertices, a set {0, 2, 4} becomes {0, 2}.
        /// </summary>
        protected void initializeData(Dictionary<Polyline2DNode, HashSet<int>> verticesToMove)
        {
            foreach (var vertexEntry in verticesToMove)
            {
                Polyline2D poly = vertexEntry.Key.Polyline;
                if (poly.IsPolygon)
                {
                    int lastIndex = poly.GetNumVertices() - 1;
                    if (vertexEntry.Value.Contains(0) && vertexEntry.Value.Contains(lastIndex))
                    {
                        //Remove last point which is the same as the first point when it is selected to be translated
                        vertexEntry.Value.Remove(lastIndex);
                    }
                }
            }
            _verticesToMove = verticesToMove;
        }
        /// <summary>
        /// Indices for a node already present are merged into its set, and a new node's set is
        /// taken over by reference. The closing-vertex filter in initializeData is applied to the
        /// resulting set.
        /// </summary>
        public void AddVertices(Dictionary<Polyline2DNode, HashSet<int>> verticesToMove)
        {
            foreach (var vertexEntry in verticesToMove)
            {
                if (_verticesToMove.TryGetValue(vertexEntry.Key, out HashSet<int> indexHash))
                {
                    indexHash.AddRange(vertexEntry.Value);
                }
                else
                {
                    _verticesToMove[vertexEntry.Key] = vertexEntry.Value;
                }
            }
            initializeData(_verticesToMove);
        }
        public void Translate(LORRAVIA2DVector offset, bool showingIntersectedVertices)
        {
            foreach (var entry in _verticesToMove)
            {
                // Unless intersected vertices are shown, each node's intersection points are
                // cleared before its vertices move.
                if (!showingIntersectedVertices)
                {
                    if (entry.Key.Polyline is Intersecting2DPolyline intPoly)
                    {
                        intPoly.ClearIntersectedPoints();
                    }
                }
                entry.Key.Polyline.TranslatePoints(entry.Value, offset);
            }
        }
        public IEnumerable<CAD2DGeometryNode> GenerateNodeClones()
        {
            // Rebuilt on each call, so earlier previews are no longer tracked.
            _nodeClones = new Dictionary<Polyline2DNode, Polyline2DNode>(_verticesToMove.Count);
            foreach (var entry in _verticesToMove)
            {
                _nodeClones[entry.Key] = entry.Key.CreateNodeToPreview();
            }
            return _nodeClones.Values;
        }
        public void RestoreFromClones()
        {
            foreach (var entry in _nodeClones)
            {
                entry.Key.Polyline.CopyGeometryFromClone(entry.Value.Polyline);
            }
        }
        public void ClearClonedNodes()
        {
            foreach (var entry in _nodeClones)
            {
                entry.Value.DisconnectListeners();
            }
            _nodeClones = null;
        }
        public LORRAVIA2DPoint GetRoughCenter()
        {
            // Averages the selected vertices: (0,0) and (4,2) give (2,1). Each node's indices
            // count separately.
            int numPlaced = 0;
            LORRAVIA2DPoint cur = new LORRAVIA2DPoint(0, 0);
            foreach (var translateNodeEntry in _verticesToMove)
            {
                foreach (int index in translateNodeEntry.Value)
                {
                    cur += translateNodeEntry.Key.Polyline.GetVertex(index);
                    numPlaced++;
                }
            }
            cur /= numPlaced;
            return cur;
        }
        public IList<CADNode> GetOriginalNodes() 
        {
            // Lists each node once, in dictionary order.
            List<CADNode> list = new List<CADNode>(_verticesToMove.Count);
            foreach(var entry in _verticesToMove)
            {
                list.Add(entry.Key);
            }
            return list;
        }
        public bool IsTranslatingSingleVertex()
        {
            // True only for one node with exactly one index.
            return _verticesToMove.Count == 1 && _verticesToMove.Values.First().Count == 1;
        }
        /// <summary>
        /// Maps each node to its vertex indices; the sets may be the caller's own objects.
        /// </summary>
        private Dictionary<Polyline2DNode, HashSet<int>> _verticesToMove;
        /// <summary>
        /// Maps each original node to its preview clone; it is null until GenerateNodeClones runs
        /// and again after ClearClonedNodes.
        /// </summary>
        private Dictionary<Polyline2DNode, Polyline2DNode> _nodeClones;
    }
}

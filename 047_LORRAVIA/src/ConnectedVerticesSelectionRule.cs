/*
 * Expands a vertex selection along shared connections: each vertex index in the changed selection
 * is looked up in the connection table, and every vertex linked to it is gathered into a fresh
 * selection that holds vertices only.
 */
using System;
using System.Collections.Generic;

namespace LORRAVIA
{
    public class ConnectedVerticesSelectionRule : SelectionRule
    {
        private ConnectedVertices _connections;

        public ConnectedVerticesSelectionRule(ConnectedVertices connections)
        {
            _connections = connections;
        }

        public override SelectedPieces GetLinkedSelections(SelectedPieces changedSelections)
        {
            SelectedPieces newSelections = new SelectedPieces();
            foreach (KeyValuePair<CAD2DGeometryNode, HashSet<int>> item in changedSelections.SelectedVertices)
            {
                // Keys must be Polyline2DNode instances; any other node type makes this cast throw
                // InvalidCastException.
                var node = (Polyline2DNode) item.Key;
                foreach (var vtxIdx in item.Value)
                {
                    HashSet<Tuple<Polyline2DNode, int>> connections = _connections.GetConnectionsForVertex(node, vtxIdx);
                    // A vertex with no connections yields null, which is skipped.
                    if (connections != null)
                    {
                        foreach (Tuple<Polyline2DNode, int> connection in connections)
                        {
                            newSelections.SelectedVertices.AddValue(connection.Item1, connection.Item2);
                        }
                    }
                }
            }
            
            return newSelections;
        }
    }
}

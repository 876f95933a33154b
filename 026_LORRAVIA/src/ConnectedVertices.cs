using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
	/// <summary>
	/// Records which polyline vertices touch one another, as node, then vertex index, then the set
	/// of connected node and vertex pairs.
	/// </summary>
	public class ConnectedVertices
	{
		/// <summary>
		/// Data structure for finding mapped vertices. We have to use a Tuple<Polyline2DNode, int> to map to a
		/// set of Tuple<Polyline2DNode, int> which could be one or more vertices for that given polyline node.
		/// 
		/// Up to three object dereferences to get a set of the vertices the given vertex/node is connected to.
		/// </summary>
		private Dictionary<Polyline2DNode, Dictionary<int, HashSet<Tuple<Polyline2DNode, int>>>> _connections;

		public ConnectedVertices()
		{
			_connections = new Dictionary<Polyline2DNode, Dictionary<int, HashSet<Tuple<Polyline2DNode, int>>>>();
		}

		public void ClearConnections()
		{
			_connections.Clear();
		}

		/// <summary>
		/// Translates an intersection mapper to a connected vertices dictionary.
		/// </summary>
		/// <param name="intersectionMapper"></param>
		public void AddVertexConnections(VertexIntersectionMapper intersectionMapper)
		{
			var mapping = intersectionMapper.GetFullVertexMap();
			foreach (KeyValuePair<Polyline2DNode, Dictionary<int, HashSet<Tuple<Polyline2DNode, int>>>> nodeMapping in mapping)
			{
				Dictionary<int, HashSet<Tuple<Polyline2DNode, int>>> existingMapping = null;
				if (_connections.TryGetValue(nodeMapping.Key, out existingMapping))
				{
					foreach (KeyValuePair<int, HashSet<Tuple<Polyline2DNode, int>>> vertexMapping in nodeMapping.Value)
					{
						HashSet<Tuple<Polyline2DNode, int>> existingSet = null;
						if(existingMapping.TryGetValue(vertexMapping.Key, out existingSet))
						{
							// New links are merged into an existing set.
							existingSet.AddRange(vertexMapping.Value);
						}
						else
						{
							// The mapper's own set is stored as is, not copied, so the two share
							// it.
							existingMapping[vertexMapping.Key] = vertexMapping.Value;
						}
					}
				}
				else
				{
					_connections[nodeMapping.Key] = nodeMapping.Value;
				}
			}
		}

		/// <summary>
		/// Gets the connections for a vertex on a given node.
		/// </summary>
		/// <param name="node"></param>
		/// <param name="vertex"></param>
		/// <returns>Returns null if no vertices are connected</returns>
		public HashSet<Tuple<Polyline2DNode, int>> GetConnectionsForVertex(Polyline2DNode node, int vertex)
		{
			Dictionary<int, HashSet<Tuple<Polyline2DNode, int>>> nodeConnections;
			HashSet<Tuple<Polyline2DNode, int>> vertexConnections;
			if(_connections.TryGetValue(node, out nodeConnections) && nodeConnections.TryGetValue(vertex, out vertexConnections))
			{
				return vertexConnections;
			}
			return null;
		}

		/// <summary>
		/// Returns true if the two vertices provided are known to be connected, otherwise returns false
		/// </summary>
		/// <param name="node1"></param>
		/// <param name="vertex1"></param>
		/// <param name="node2"></param>
		/// <param name="vertex2"></param>
		/// <returns></returns>
		public bool AreVerticesConnected(Polyline2DNode node1, int vertex1, Polyline2DNode node2, int vertex2)
		{
            //map the closing vertex of a polygon arbitrarily to the first vertex
            if (node1.Polyline.IsPolygon && vertex1 == node1.Polyline.GetNumVertices() - 1)
            {
                // A polygon's closing vertex is the first vertex repeated, so it is looked up as
                // vertex 0.
                vertex1 = 0;
            }
            if (node2.Polyline.IsPolygon && vertex2 == node2.Polyline.GetNumVertices() - 1)
            {
                vertex2 = 0;
            }

            // A vertex always counts as connected to itself, even without a recorded link.
            if(node1 == node2 && vertex1 == vertex2)
			{
				return true;
			}
			var connectedVertices = GetConnectionsForVertex(node1, vertex1);
			if(connectedVertices != null && connectedVertices.Contains(Tuple.Create(node2, vertex2)))
			{
				return true;
			}
			return false;
		}

		public bool AreVerticesConnected(Tuple<Polyline2DNode, int> vertex1, Tuple<Polyline2DNode, int> vertex2)
		{
			return AreVerticesConnected(vertex1.Item1, vertex1.Item2, vertex2.Item1, vertex2.Item2);
		}

		/// <summary>
		/// After we perform some events to the Polyline2DNodes, we create child ones and delete the parents
		/// this function changes the data structure to reflect the change.
		/// </summary>
		/// <param name="oldNodeVertex"></param>
		/// <param name="newNodeVertex"></param>
		public void UpdateVertexConnections(Tuple<Polyline2DNode, int> oldNodeVertex, Tuple<Polyline2DNode, int> newNodeVertex)
		{
			Dictionary<int, HashSet<Tuple<Polyline2DNode, int>>> nodeConnections;
			HashSet<Tuple<Polyline2DNode, int>> vertexConnections;
			if (_connections.TryGetValue(oldNodeVertex.Item1, out nodeConnections) 
				&& nodeConnections.TryGetValue(oldNodeVertex.Item2, out vertexConnections))
			{
				//move old information to new node
				if(!_connections.ContainsKey(newNodeVertex.Item1))
				{
					_connections[newNodeVertex.Item1] = new Dictionary<int, HashSet<Tuple<Polyline2DNode, int>>>();
				}
				// The new vertex gets a copy of the old connections, so changes to either set do
				// not affect the other.
				_connections[newNodeVertex.Item1][newNodeVertex.Item2] = new HashSet<Tuple<Polyline2DNode, int>>(vertexConnections);

				//update all nodes that mapped to the old node to be mapped to the new node
				foreach(Tuple<Polyline2DNode, int> vertex in vertexConnections)
				{
					// This assumes every link is recorded both ways; a one-way link makes the
					// lookup throw.
					_connections[vertex.Item1][vertex.Item2].Remove(oldNodeVertex);
					_connections[vertex.Item1][vertex.Item2].Add(newNodeVertex);
				}

				//delete old node information
				nodeConnections.Remove(oldNodeVertex.Item2);
			}
		}

		public void RemoveConnectionsForNode(Polyline2DNode nodeToRemove)
		{
			//remove the node as a key			
			_connections.Remove(nodeToRemove);

			//for all nodes that map to this node, remove that mapping
			foreach (var nodeMappings in _connections)
			{
				foreach (var vertexMapping in nodeMappings.Value)
				{
					HashSet<Tuple<Polyline2DNode, int>> mappingsToNode = new HashSet<Tuple<Polyline2DNode, int>>();
					foreach (var mapping in vertexMapping.Value)
					{
						if (mapping.Item1 == nodeToRemove)
						{
							mappingsToNode.Add(mapping);
						}
					}
					// Matches are gathered first and removed afterwards, because a HashSet cannot
					// change while it is being enumerated.
					vertexMapping.Value.RemoveRange(mappingsToNode);
				}
			}
		}
	}
}

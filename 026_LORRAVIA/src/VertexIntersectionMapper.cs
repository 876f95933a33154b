using LORRAVIA;
using System;
using System.Collections.Generic;
using System.Linq;

namespace LORRAVIA
{
	/// <summary>
	/// Used in intersection rules to map vertices that meet at an intersection to each other.
	/// </summary>
	public class VertexIntersectionMapper
	{
		/// <summary>
		/// Mapping from uid to uids it should be mapped to as point to node/endpoint index
		/// </summary>
		protected Dictionary<string, List<string>> _uidMappings = new Dictionary<string, List<string>>();

		/// <summary>
		/// Ad-hoc dictionary to create final mapping from vertex/node to comprehensive list of moved stuff
		/// </summary>
		protected Dictionary<string, Tuple<Polyline2DNode, int>> _uidToVertex = new Dictionary<string, Tuple<Polyline2DNode, int>>();

		/// <summary>
		/// The mapping goes both ways; a uid is never linked to itself.
		/// </summary>
		public void AddNewMapping(string uid1, string uid2)
		{
			if(uid1.Equals(uid2))
			{
				return;
			}
			CollectionUtil.AddValue(_uidMappings, uid1, uid2);
			CollectionUtil.AddValue(_uidMappings, uid2, uid1);
		}

		/// <summary>
		/// resolves unique id to a vertex
		/// </summary>
		/// <param name="uid"></param>
		/// <param name="node"></param>
		/// <param name="vertexID"></param>
		public void ResolveUID(string uid, Polyline2DNode node, int vertexID)
		{
			// A vertex is recorded only for uids that already appear in a mapping, so add mappings
			// before resolving.
			if(_uidMappings.ContainsKey(uid))
			{
				_uidToVertex[uid] = Tuple.Create(node, vertexID);
			}			
		}

		/// <summary>
		/// Returns the full mapping in the form of
		/// OriginalNode -> OriginalVertex -> MappedToNodes and MappedVertexs
		/// </summary>
		/// <returns></returns>
		public Dictionary<Polyline2DNode, Dictionary<int, HashSet<Tuple<Polyline2DNode, int>>>> GetFullVertexMap()
		{
			Dictionary<Polyline2DNode, Dictionary<int, HashSet<Tuple<Polyline2DNode, int>>>> retVal 
				= new Dictionary<Polyline2DNode, Dictionary<int, HashSet<Tuple<Polyline2DNode, int>>>>();
			foreach (KeyValuePair<string, List<string>> pair in _uidMappings)
			{
				// Every mapped uid must have been resolved first, or the dictionary lookup throws.
				var IDToVertex = _uidToVertex[pair.Key];
				Dictionary<int, HashSet<Tuple<Polyline2DNode, int>>> vertexMapping = null;
				if (!retVal.TryGetValue(IDToVertex.Item1, out vertexMapping))
				{
					vertexMapping = new Dictionary<int, HashSet<Tuple<Polyline2DNode, int>>>();
					retVal[IDToVertex.Item1] = vertexMapping;
				}

				HashSet<Tuple<Polyline2DNode, int>> mappedVertices = null;
				if (!vertexMapping.TryGetValue(IDToVertex.Item2, out mappedVertices))
				{
					mappedVertices = new HashSet<Tuple<Polyline2DNode, int>>();
					vertexMapping[IDToVertex.Item2] = mappedVertices;
				}

				foreach (string uid in pair.Value)
				{
					// Because the set holds Tuples, which compare by value, the same node and
					// vertex reached through different uids is stored once.
					mappedVertices.Add(_uidToVertex[uid]);
				}
			}

			return retVal;
		}
	}
}

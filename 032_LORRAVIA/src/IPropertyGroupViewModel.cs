using System.Collections.Generic;

namespace LORRAVIA
{
	public interface IPropertyGroupViewModel
	{
		/// <summary>
		/// Organize all the nodes by their data node type.
		/// </summary>
		void BuildPropertyViewModel(IEnumerable<GeometryNode> nodes,out Dictionary<string,IList<GeometryNode>> d);
		/// <summary>
		/// Get the group (string) for the given node. Returns null if node is not
		/// of a valid type.
		/// </summary>
		string GetPropertyGroup(GeometryNode n);

		/// <summary>
		/// Icon source for the node's property group.
		/// </summary>
		string GetPropertyIconSource(GeometryNode n);

		/// <summary>
		/// Groups that have no applicable property of their own.
		/// </summary>
		HashSet<string> GroupsWithNoApplicableProperty{get;}

		/// <summary>
		/// Maps a node role to the property used in its place.
		/// </summary>
		Dictionary<string,string> GeometryNodeRoleToSubstituteProperty{get;}
	}
}

/*
 * Checks that a set of geometry nodes forms one connected body without holes and turns the outcome
 * into a user message. Check unions the nodes conformally and requires exactly one resulting mesh,
 * then exactly one disjoint part of that mesh. stat carries the count shown in the message.
 */
using System.Collections.Generic;
using System.Linq;
using devDept.Geometry;
using devDept.Eyeshot.Entities;
using CM2Util;
using EntityOperators;
using Mesh3DInterop;

namespace LORRAVIA
{
	/// <summary>
	/// Class to validate what comes out of the External
	/// </summary>
	public class ExternalValidation
	{
		public enum Error
        {
			EmptyModel,
			DisjointParts,
			HasHoles,
			Unknown
        }

		public static bool Check(IEnumerable<GeometryNode> gns, out Error err, out int stat)
		{
			err = Error.Unknown; stat = -1;
			if (gns == null || !gns.Any()) { err = Error.EmptyModel; return false; }
			// A failed union leaves err as Unknown and stat as -1.
			if (!ConformalUnionNode.Union(gns, out _, out List<ColouredMesh> mats)) return false;
			// For example, three resulting meshes give DisjointParts with stat 3.
			if (mats.Count != 1) { err = Error.DisjointParts; stat = mats.Count; return false; }
			var parts = mats.First().FindDisjoint();
			if (parts == null) return false;
			// stat counts the extra parts, so a mesh with two disjoint parts reports one hole.
			if (parts.Count != 1) { err = Error.HasHoles; stat = parts.Count - 1; return false; }
			return true;
		}
		public static string Interpret(Error err, int stat)
		{
			string msg = "";
			// Unknown falls to the default message, and stat is not shown for it.
			switch (err)
			{
				case Error.EmptyModel:
					msg = "The entire model is either non-existent or all assigned a Construction Role";
					break;
				case Error.DisjointParts:
					msg = "The external pieces assigned Construction Role or previously discarded pieces split the entire model in " + stat + " disjoint parts";
					break;
				case Error.HasHoles:
					msg = "The external pieces assigned Construction Role or previously discarded pieces would leave " + stat + " holes in the model";
					break;
				default:
					msg = "Cannot validate the external pieces";
					break;
			}
			return msg;
		}
	}
}

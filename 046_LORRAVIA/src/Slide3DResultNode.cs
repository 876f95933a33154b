/*
 * Defines a primitive geometry node for Slide3D results that appends Slide3DRes to its node type
 * and sets its own file label. The shorter constructor forwards to the longer one with a null
 * label, and the longer one passes fixed flags to the base.
 */
using System;
using devDept.Eyeshot.Entities;
using devDept.Geometry;
using EntityOperators.Map;
using EyeshotExtensions;

namespace LORRAVIA {
	//--Beginning of Slide3DResultNode class
	public class Slide3DResultNode : PrimitiveGeomNode {
		public Slide3DResultNode(String uid, String name, Entity origEnt, Entity cleanEnt, CAD3DGraph graph, bool requiresSubEntities, bool initializeLater) : this(uid, name, origEnt, cleanEnt, null, graph, false, false) { }

		public Slide3DResultNode(String uid, String name, Entity origEnt, Entity cleanEnt, LabelModel label, CAD3DGraph graph, bool requiresSubEntities, bool initializeLater) : base(uid,name,origEnt,cleanEnt,label,graph,false,true,null,null,null) {
			NodeType += "Slide3DRes";
			FileLabel = "Slide3DResultNode";
		}
	}
	//--End of Slide3DResultNode class
}

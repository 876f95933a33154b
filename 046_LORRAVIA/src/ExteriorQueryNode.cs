/*
 * Decides which material interfaces an exterior query keeps. A missing side counts the same as
 * excavated material, so the query finds the boundary between solid material and empty or removed
 * space.
 */
using System.Collections.Generic;

using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

namespace LORRAVIA
{
	public class ExteriorQueryNode : MaterialChangeQueryNode
	{
		public ExteriorQueryNode(string uid, string name, CAD3DGraph graph, bool initializeLater) 
            : this(uid, name, (List<LabelModel>)null, graph, initializeLater)
		{

        }

		public ExteriorQueryNode(string uid, string name, LabelModel label, CAD3DGraph graph, bool initializeLater) 
            : this(uid, name, new List<LabelModel>() {label}, graph, initializeLater)
		{

        }

		public ExteriorQueryNode(string uid, string name, List<LabelModel> labels, CAD3DGraph graph, bool initializeLater) :
            base(uid, name, labels, graph, initializeLater)
		{
            FileLabel = "ExteriorQueryNode";
        }

		public override bool includeInterface(bool mat0Present, PropertyData mat0, bool mat1Present, PropertyData mat1)
		{
            // Unlike the excavation query, absence marks a side as excavated. For example,
            // mat0Present false with mat1 rock gives true against false and keeps the interface,
            // while two missing sides give true against true and drop it.
            var mat0IsExcavation = (mat0 == null || mat0 == GeomGraph.StagedProject.ExcavatedMaterialOb() || !mat0Present);
            var mat1IsExcavation = (mat1 == null || mat1 == GeomGraph.StagedProject.ExcavatedMaterialOb() || !mat1Present);
                  
            return mat0IsExcavation != mat1IsExcavation;
		}
	}
}

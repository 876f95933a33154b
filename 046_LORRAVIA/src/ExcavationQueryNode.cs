/*
 * Decides which material interfaces an excavation query keeps: those with excavated material on
 * exactly one side. All three constructors lead to the list form, which passes the labels to the
 * material-change base and sets the file label.
 */
using System.Collections.Generic;

using devDept.Eyeshot.Entities;
using devDept.Geometry;
using devDept.Graphics;

namespace LORRAVIA
{
	public class ExcavationQueryNode : MaterialChangeQueryNode
	{
        public ExcavationQueryNode(string uid, string name, CAD3DGraph graph, bool initializeLater)
            : this(uid, name, (List<LabelModel>)null, graph, initializeLater)
        {

        }

        public ExcavationQueryNode(string uid, string name, LabelModel label, CAD3DGraph graph, bool initializeLater)
            : this(uid, name, new List<LabelModel>() { label }, graph, initializeLater)
        {

        }

        public ExcavationQueryNode(string uid, string name, List<LabelModel> labels, CAD3DGraph graph, bool initializeLater) :
            base(uid, name, labels, graph, initializeLater)
        {
            FileLabel = "ExcavationQueryNode";
        }

        public override bool includeInterface(bool mat0Present, PropertyData mat0, bool mat1Present, PropertyData mat1)
		{
            // Both sides must be present. An interface that touches a missing side is never kept
            // here.
            if (!mat0Present || !mat1Present)
                return false;

            // A side counts as excavated when it has no material or holds the project's excavated
            // material. For example, mat0 null and mat1 a rock material give true and false, so
            // the interface is kept.
            var mat0IsExcavation = (mat0 == null || mat0 == GeomGraph.StagedProject.ExcavatedMaterialOb());
            var mat1IsExcavation = (mat1 == null || mat1 == GeomGraph.StagedProject.ExcavatedMaterialOb());

            return mat0IsExcavation != mat1IsExcavation;
		}
	}
}

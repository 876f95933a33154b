/*
 * Builds a label anchored at a 3D target point that keeps a reference to the discharge section
 * query operation it belongs to.
 */
using System.Windows;
using System.Windows.Controls;
using EntityOperators;
using LORRAVIA;
using devDept.Eyeshot.Entities;
using devDept.Geometry;

namespace RS3
{
    public partial class DischargeSectionLabelModel : LabelModel
    {
        public DischargeSectionLabelModel(string id, Point3D target, DischargeSectionQueryOperationNode queryOpNode) : base(id, target) {
            QueryOpNode = queryOpNode;
        }
    }
}

/*
 * Label placed at one vertex of a contour path; it adds nothing to LineQueryLabelModel.
 */
using LORRAVIA;
using devDept.Geometry;

namespace RS3 {

    public class BFPContourLabelModel : LineQueryLabelModel {

        public BFPContourLabelModel(string id, Point3D target, BFPContourGeometryNode bfpNode, int index) :
            base(id, target, bfpNode, index) {

        }
    }
}

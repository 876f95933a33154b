/*
 * Settings contract for model symmetry: an on/off flag and two Point3D values.
 */
using devDept.Geometry;
namespace LORRAVIA{
    //Symmetric user control settings
    public interface ISymmetrySettings
    {
		bool is_symmetric_model { get; set; }
		Point3D symmetry_point1 { get; set; }
		Point3D symmetry_point2 { get; set; }
    }
}

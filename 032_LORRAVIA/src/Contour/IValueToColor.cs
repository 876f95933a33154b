/*
 * Delegate signatures for pluggable callbacks: one runs a base render step on Eyeshot render
 * parameters, and three compute a Vector3D from points, triangle or element data.
 */
namespace LORRAVIA.Contour
{
    public delegate void BaseRenderFunction(devDept.Eyeshot.RenderParams data);
    public delegate devDept.Geometry.Vector3D MeshCentroidTriangleNormalCalculateFunc(devDept.Geometry.Point3D[] points,devDept.Geometry.Point3D mesh_centroid);
    public delegate devDept.Geometry.Vector3D ElementNormalCalculateFunc(devDept.Geometry.Point3D[] vertexLocations,int triangleIndex, int elementID);
    public delegate devDept.Geometry.Vector3D OffsetCalculateFunc(devDept.Geometry.Vector3D normal,int element_id);
}
